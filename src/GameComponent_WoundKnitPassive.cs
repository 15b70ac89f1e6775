/*
 * Game component that, every 2500 ticks, walks the free colonists on every map and the colonists
 * in player caravans. For each one it adds or removes the UP_WoundKnitPassive hediff so that the
 * pawn has it exactly when it has learned the UP_WoundKnit ability.
 */
using Verse;
using VEF.Abilities;
using System.Linq;
using RimWorld.Planet;

namespace UtilityPsycasts {
    public class GameComponent_WoundKnitPassive : GameComponent {
        private static HediffDef _passiveDef;
        private static AbilityDef _woundKnitDef;

        public GameComponent_WoundKnitPassive() { }
        public GameComponent_WoundKnitPassive(Game game) { }

        public override void GameComponentTick() {
            // Runs only on ticks that are multiples of 2500, which is one in-game hour.
            if (Find.TickManager.TicksGame % 2500 != 0) return;
            foreach (var map in Find.Maps)
                foreach (var pawn in map.mapPawns.FreeColonists)
                    Sync(pawn);
            foreach (var caravan in Find.WorldObjects.Caravans)
                if (caravan.IsPlayerControlled)
                    foreach (var pawn in caravan.PawnsListForReading)
                        if (pawn.IsColonist) Sync(pawn);
        }

        private static void Sync(Pawn pawn) {
            if (pawn?.health == null || pawn.Dead) return;
            // Re-resolve def lazily: a static ctor caching here would run before
            // VEF has finished registering AbilityDefs.
            if (_passiveDef == null)
                _passiveDef = DefDatabase<HediffDef>.GetNamedSilentFail("UP_WoundKnitPassive");
            // Without the hediff def there is nothing to add or remove, so the pawn is left
            // untouched.
            if (_passiveDef == null) return;
            if (_woundKnitDef == null)
                _woundKnitDef = DefDatabase<AbilityDef>.GetNamedSilentFail("UP_WoundKnit");
            var comp = pawn.GetComp<CompAbilities>();
            // If the ability def or CompAbilities is missing, the pawn counts as not knowing the
            // ability, so a hediff it carries is removed.
            bool hasAbility = _woundKnitDef != null && comp != null &&
                         comp.LearnedAbilities?.Any(a => a.def == _woundKnitDef) == true;
            bool hasHediff = pawn.health.hediffSet.HasHediff(_passiveDef);
            if (hasAbility && !hasHediff) {
                pawn.health.AddHediff(_passiveDef);
                return;
            }
            if (!hasAbility && hasHediff) {
                pawn.health.RemoveHediff(pawn.health.hediffSet.GetFirstHediffOfDef(_passiveDef));
            }
        }
    }
}
