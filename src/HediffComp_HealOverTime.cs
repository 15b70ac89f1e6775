/*
 * Hediff comp that heals the pawn's least severe injury by a fixed amount once per interval, and
 * saves its countdown.
 */
using RimWorld;
using Verse;
using System.Linq;

namespace UtilityPsycasts {
    public class HediffCompProperties_HealOverTime : HediffCompProperties {
        public float healPerInterval = 2f;
        public int intervalTicks = 1250;
        public HediffCompProperties_HealOverTime() { compClass = typeof(HediffComp_HealOverTime); }
    }

    public class HediffComp_HealOverTime : HediffComp {
        private int _ticksUntilHeal;
        private HediffCompProperties_HealOverTime Props => (HediffCompProperties_HealOverTime)props;

        public override void CompPostTick(ref float severityAdjustment) {
            // The countdown starts at 0, so the first heal happens on the first tick; with
            // defaults it then repeats every 1250 ticks, healing 2 each time.
            if (--_ticksUntilHeal > 0) return;
            _ticksUntilHeal = Props.intervalTicks;
            var injury = parent.pawn.health.hediffSet.hediffs
                .OfType<Hediff_Injury>()
                .OrderBy(h => h.Severity)
                .FirstOrDefault();
            // With no injuries, the interval still resets and nothing is healed.
            injury?.Heal(Props.healPerInterval);
        }

        public override void CompExposeData() {
            Scribe_Values.Look(ref _ticksUntilHeal, "ticksUntilHeal", 0);
        }
    }
}
