/*
 * Hediff comp that snapshots a pawn's need levels when the hediff is created and writes them back
 * every tick, keeping needs frozen. Untended bleeding injuries also lose a little severity each
 * tick, and the snapshot is saved so a reload restores the same levels.
 */
using RimWorld;
using Verse;
using System.Collections.Generic;
using System.Linq;

namespace UtilityPsycasts {
    public class HediffCompProperties_StasisCocoon : HediffCompProperties {
        public HediffCompProperties_StasisCocoon() { compClass = typeof(HediffComp_StasisCocoon); }
    }

    public class HediffComp_StasisCocoon : HediffComp {
        private Dictionary<string, float> savedNeeds = new Dictionary<string, float>();

        public override void CompPostMake() {
            base.CompPostMake();
            SaveNeeds();
        }

        public override void CompPostTick(ref float severityAdjustment) {
            base.CompPostTick(ref severityAdjustment);
            var pawn = parent.pawn;
            if (pawn?.needs == null) return;
            foreach (var need in pawn.needs.AllNeeds) {
                // Needs are matched by def name; a need gained after the snapshot has no entry and
                // changes freely.
                if (savedNeeds.TryGetValue(need.def.defName, out var val))
                    need.CurLevel = val;
            }
            if (pawn.health?.hediffSet != null) {
                foreach (var hediff in pawn.health.hediffSet.hediffs) {
                    var tend = hediff.TryGetComp<HediffComp_TendDuration>();
                    // Severity drops by 0.001 per tick and stops at 0, so an untended bleeding
                    // wound loses 0.06 over 60 ticks.
                    if (tend != null && !tend.IsTended && hediff.Bleeding) {
                        hediff.Severity = System.Math.Max(hediff.Severity - 0.001f, 0f);
                    }
                }
            }
        }

        private void SaveNeeds() {
            savedNeeds.Clear();
            var pawn = parent.pawn;
            if (pawn?.needs == null) return;
            foreach (var need in pawn.needs.AllNeeds)
                savedNeeds[need.def.defName] = need.CurLevel;
        }

        public override void CompExposeData() {
            base.CompExposeData();
            Scribe_Collections.Look(ref savedNeeds, "savedNeeds", LookMode.Value, LookMode.Value);
            // A null from loading is replaced with an empty dictionary, after which no need is
            // held.
            if (savedNeeds == null) savedNeeds = new Dictionary<string, float>();
        }
    }
}
