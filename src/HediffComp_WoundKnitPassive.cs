/*
 * Counts down on every tick and, each time the count runs out, tends the bleeding non-permanent
 * injuries that have a tend-duration comp. It then heals the non-permanent injury with the lowest
 * severity and lowers the severity of the first listed bad, non-chronic condition that is neither
 * an injury nor a missing part. Only the countdown is saved.
 */
using System.Linq;
using RimWorld;
using Verse;

namespace UtilityPsycasts
{
    /// <summary>
    /// Passive effect that periodically tends bleeding injuries, heals the least severe injury
    /// and reduces the severity of one non-chronic illness.
    /// </summary>
    public class HediffComp_WoundKnitPassive : HediffComp
    {
        private int _ticksUntilNext;

        private HediffCompProperties_WoundKnitPassive Props
        {
            get { return (HediffCompProperties_WoundKnitPassive)this.props; }
        }

        public override void CompPostTick(ref float severityAdjustment)
        {
            // The count starts at 0, so the first tick acts at once; after that it acts every
            // intervalTicks ticks, and 0 or 1 means every tick.
            if (--_ticksUntilNext > 0) return;
            _ticksUntilNext = Props.intervalTicks;

            Pawn pawn = this.parent.pawn;

            // ToList copies the matches, so tending cannot disturb the enumeration; injuries
            // without a tend-duration comp are skipped by the null check.
            foreach (Hediff_Injury injury in pawn.health.hediffSet.hediffs
                .OfType<Hediff_Injury>()
                .Where(h => !h.IsPermanent() && h.BleedRate > 0f)
                .ToList())
            {
                var tendComp = injury.TryGetComp<HediffComp_TendDuration>();
                tendComp?.CompTended(1f, 1f);
            }

            Hediff_Injury leastSevere = pawn.health.hediffSet.hediffs
                .OfType<Hediff_Injury>()
                .Where(h => !h.IsPermanent())
                .OrderBy(h => h.Severity)
                .FirstOrDefault();
            // Ascending order plus FirstOrDefault takes the lowest severity; nothing is healed
            // when no such injury exists.
            leastSevere?.Heal(Props.healPerInterval);

            if (Props.diseaseReductionPerInterval > 0f)
            {
                Hediff disease = pawn.health.hediffSet.hediffs
                    .FirstOrDefault(h =>
                        h.def.isBad &&
                        !(h is Hediff_Injury) &&
                        !(h is Hediff_MissingPart) &&
                        !h.def.chronic &&
                        h.Severity > 0f);

                if (disease != null)
                {
                    disease.Severity = UnityEngine.Mathf.Max(
                        0f,
                        disease.Severity - Props.diseaseReductionPerInterval);
                }
            }
        }

        public override void CompExposeData()
        {
            Scribe_Values.Look(ref _ticksUntilNext, "ticksUntilNext", 0);
        }
    }
}
