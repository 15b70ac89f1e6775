/*
 * Puts a living pawn outside the player faction to sleep by adding the UP_SporeSleep hediff.
 * Colonists, dead pawns and pawns without a health tracker get a rejection message before the base
 * cast is reached.
 */
using RimWorld;
using RimWorld.Planet;
using VEF.Abilities;
using Verse;

namespace UtilityPsycasts
{
    public class Ability_SporeSleep : Ability
    {
        public override void Cast(params GlobalTargetInfo[] targets)
        {
            if (!(targets[0].Thing is Pawn target)) return;

            if (target.Faction == Faction.OfPlayer)
            {
                Messages.Message("Cannot target a colonist.", MessageTypeDefOf.RejectInput, false);
                return;
            }

            if (target.Dead || target.health == null)
            {
                Messages.Message($"{target.LabelShortCap} cannot be affected.", MessageTypeDefOf.RejectInput, false);
                return;
            }

            base.Cast(targets);

            var hediffDef = DefDatabase<HediffDef>.GetNamedSilentFail("UP_SporeSleep");
            // The HasHediff check keeps repeat casts from stacking a second copy. A missing def
            // only skips the hediff; the text mote is still shown.
            if (hediffDef != null && !target.health.hediffSet.HasHediff(hediffDef))
                target.health.AddHediff(hediffDef);

            MoteMaker.ThrowText(target.DrawPos, target.Map, "Spore Sleep", 4f);
        }
    }
}
