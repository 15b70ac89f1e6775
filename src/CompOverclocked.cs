/*
 * Marks a thing as overclocked until a saved game tick; with the default of 0 it is never active.
 */
using Verse;

namespace UtilityPsycasts {
    public class CompOverclocked : ThingComp {
        public int ExpiryTick = 0;
        public bool IsActive => Find.TickManager != null && Find.TickManager.TicksGame < ExpiryTick;
        public override void PostExposeData() { Scribe_Values.Look(ref ExpiryTick, "expiryTick", 0); }
    }
}
