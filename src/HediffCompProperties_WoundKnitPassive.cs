/*
 * Settings for the passive wound-knit hediff comp: the heal amount and disease reduction applied
 * per interval, and the interval in ticks.
 */
using Verse;

namespace UtilityPsycasts {
    public class HediffCompProperties_WoundKnitPassive : HediffCompProperties {
        public float healPerInterval = 1f;
        public float diseaseReductionPerInterval = 0.005f;
        public int intervalTicks = 2500;
        public HediffCompProperties_WoundKnitPassive() {
            compClass = typeof(HediffComp_WoundKnitPassive);
        }
    }
}
