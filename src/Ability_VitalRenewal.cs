/*
 * Restores whatever pawn or corpse is on the target cell. A living pawn is fully healed. A corpse
 * younger than MaxReviveTicks is resurrected, fully restored and given the exhausted hediff. Both
 * paths add the healing buff through VitalRenewalUtility and announce the result. The base cast
 * runs only once a target is found and, for a corpse, its age check has passed.
 */
using System.Linq;
using RimWorld;
using RimWorld.Planet;
using UnityEngine;
using VEF.Abilities;
using Verse;

namespace UtilityPsycasts
{
    public class Ability_VitalRenewal : Ability
    {
        /// <summary>
        /// 15000 ticks is six in-game hours at 2500 ticks per hour.
        /// </summary>
        private static readonly int MaxReviveTicks = 15000;

        public override void Cast(params GlobalTargetInfo[] targets)
        {
            // Falls back to the caster's map when the target carries none.
            var map = targets[0].Map ?? pawn.Map;
            if (map == null) return;

            Pawn targetPawn = null;
            Corpse corpse = null;

            // Takes the first living pawn or corpse in the cell's thing list. A corpse supplies
            // its inner pawn, so targetPawn.Dead below selects the corpse path.
            foreach (var thing in targets[0].Cell.GetThingList(map))
            {
                if (thing is Pawn p && !p.Dead) { targetPawn = p; break; }
                if (thing is Corpse c) { corpse = c; targetPawn = c.InnerPawn; break; }
            }

            if (targetPawn == null) return;

            if (targetPawn.Dead && corpse != null)
            {
                // Corpse.Age counts ticks since death, so a body dead for 20000 ticks is refused.
                if (corpse.Age > MaxReviveTicks)
                {
                    Messages.Message($"{targetPawn.LabelShortCap} has been dead too long — vital renewal cannot restore the departed.", MessageTypeDefOf.RejectInput, false);
                    return;
                }

                base.Cast(targets);

                if (ResurrectionUtility.TryResurrect(targetPawn))
                {
                    VitalRenewalUtility.FullRestore(targetPawn);
                    VitalRenewalUtility.ApplyHealingBuff(targetPawn);
                    // This is the same exhausted hediff that TryFirePassive checks, so a revived
                    // pawn cannot fire the passive while it lasts.
                    var exhausted = DefDatabase<HediffDef>.GetNamedSilentFail("UP_VitalRenewalExhausted");
                    if (exhausted != null)
                        targetPawn.health.AddHediff(exhausted);
                    if (targetPawn.Map != null)
                        MoteMaker.ThrowText(targetPawn.DrawPos, targetPawn.Map, "Revived!", 5f);
                    Messages.Message("The earth yields " + targetPawn.LabelShortCap + " back to the living.",
                        targetPawn, MessageTypeDefOf.PositiveEvent, true);
                }
                else
                {
                    Messages.Message($"{targetPawn.LabelShortCap} could not be revived.", MessageTypeDefOf.NegativeEvent, false);
                }
            }
            else
            {
                base.Cast(targets);

                // Checked before FullRestore removes missing parts, so the message can say that
                // lost parts were regrown.
                bool restoredParts = targetPawn.health.hediffSet.hediffs
                    .Any(h => h is Hediff_MissingPart);

                VitalRenewalUtility.FullRestore(targetPawn);
                VitalRenewalUtility.ApplyHealingBuff(targetPawn);

                string msg = restoredParts
                    ? "Every wound undone — " + targetPawn.LabelShortCap + " made whole. Lost parts regrown."
                    : "Every wound undone — " + targetPawn.LabelShortCap + " made whole.";

                if (targetPawn.Map != null)
                    MoteMaker.ThrowText(targetPawn.DrawPos, targetPawn.Map, "Made whole", 5f);
                Messages.Message(msg, targetPawn, MessageTypeDefOf.PositiveEvent, true);
            }
        }
    }
}
