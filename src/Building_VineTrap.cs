/*
 * Trap whose spring step ignores player-faction pawns; any other pawn takes cut damage set in the
 * mod settings and, if it survives, gets the UP_VineTrapped hediff when that def exists, plus
 * floating text.
 */
using RimWorld;
using Verse;

namespace UtilityPsycasts {
    public class Building_VineTrap : Building_Trap {
        protected override void SpringSub(Pawn p) {
            if (p.Faction == Faction.OfPlayer) return;
            p.TakeDamage(new DamageInfo(
                DamageDefOf.Cut,
                UtilityPsycastsMod.Settings.vineTrapDamage,
                0f, -1f, this
            ));
            if (!p.Dead) {
                var def = DefDatabase<HediffDef>.GetNamedSilentFail("UP_VineTrapped");
                if (def != null) p.health.AddHediff(def);
                if (p.Map != null) MoteMaker.ThrowText(p.DrawPos, p.Map, "Vine trapped!", 4f);
            }
        }
    }
}
