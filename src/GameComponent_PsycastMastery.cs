/*
 * Counts uses of each ability per pawn, turns the counts into a tier and a refund fraction, and
 * saves them as a list of PawnRecord objects. The Cast postfix in the Harmony patches calls
 * RecordCast and then GetCostReduction, while the radius and tooltip postfixes call
 * GetMasteryTier. A tick that runs at most once a day drops the counts of pawns that can no longer
 * be found.
 */
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse;

namespace UtilityPsycasts {
    /// <summary>
    /// Tracks psycast usage per pawn. Provides mastery tiers and psyfocus cost
    /// reductions for frequently-used psycasts.
    ///
    /// Mastery tiers (per pawn, per ability def):
    ///   0 — Rookie (0 casts)        : no bonus
    ///   1 — Practiced (10 casts)    : 10% psyfocus cost reduction
    ///   2 — Mastered  (25 casts)    : 20% cost reduction + 1 cell effect-radius bonus
    ///
    /// Data is keyed by Pawn.thingIDNumber so it survives pawn reloads.
    /// Stale entries for destroyed pawns are pruned every day.
    /// </summary>
    public class GameComponent_PsycastMastery : GameComponent {
        /// <summary>
        /// The outer key is thingIDNumber, the inner key is an ability defName, and the value is
        /// the all-time count; entries are created only by RecordCast or by loading.
        /// </summary>
        private Dictionary<int, Dictionary<string, int>> _castCounts
            = new Dictionary<int, Dictionary<string, int>>();

        private int _nextPruneTick;

        public GameComponent_PsycastMastery() { }
        public GameComponent_PsycastMastery(Game game) { }

        // ── tick ─────────────────────────────────────────────────────────────
        public override void GameComponentTick() {
            int now = Find.TickManager.TicksGame;
            // This field is not saved, so it is 0 after load and the first tick prunes; after
            // that, pruning runs at most once per game day.
            if (now < _nextPruneTick) return;
            _nextPruneTick = now + GenDate.TicksPerDay;

            // An id stays only if a pawn on some map or an alive world pawn carries it; every
            // other id loses all its counts.
            var livePawnIds = new HashSet<int>(
                Find.Maps.SelectMany(m => m.mapPawns.AllPawns)
                    .Concat(Find.WorldPawns.AllPawnsAlive)
                    .Select(p => p.thingIDNumber));

            // The keys are copied with ToList because removing from a dictionary while enumerating
            // it throws.
            foreach (var id in _castCounts.Keys.Where(id => !livePawnIds.Contains(id)).ToList())
                _castCounts.Remove(id);
        }

        // ── public API ───────────────────────────────────────────────────────

        /// <summary>Record one cast of the given ability def for a pawn.</summary>
        public void RecordCast(Pawn pawn, string abilityDefName) {
            if (pawn == null) return;
            int id = pawn.thingIDNumber;
            if (!_castCounts.TryGetValue(id, out var pawnData))
                _castCounts[id] = pawnData = new Dictionary<string, int>();
            // For an ability not yet cast, TryGetValue leaves current at 0, so the first cast
            // stores 1.
            pawnData.TryGetValue(abilityDefName, out int current);
            pawnData[abilityDefName] = current + 1;
        }

        /// <summary>How many times has this pawn cast this ability (all time)?</summary>
        public int GetCastCount(Pawn pawn, string abilityDefName) {
            if (pawn == null) return 0;
            return _castCounts.TryGetValue(pawn.thingIDNumber, out var d)
                && d.TryGetValue(abilityDefName, out int c) ? c : 0;
        }

        /// <summary>0 = Rookie, 1 = Practiced, 2 = Mastered.</summary>
        public int GetMasteryTier(Pawn pawn, string abilityDefName) {
            int n = GetCastCount(pawn, abilityDefName);
            // With these >= thresholds, 9 casts is tier 0, the 10th cast reaches tier 1 and the
            // 25th reaches tier 2.
            return n >= 25 ? 2 : n >= 10 ? 1 : 0;
        }

        /// <summary>
        /// Returns the psyfocus cost reduction fraction (0...1) for this pawn
        /// with this ability. Applied as refund in the Cast postfix.
        /// </summary>
        public float GetCostReduction(Pawn pawn, string abilityDefName) {
            switch (GetMasteryTier(pawn, abilityDefName)) {
                case 1: return 0.10f;
                case 2: return 0.20f;
                default: return 0f;
            }
        }

        /// <summary>
        /// Tier 0 and unknown values give null, which the tooltip postfix reads as nothing to
        /// append.
        /// </summary>
        public static string GetTierLabel(int tier) {
            switch (tier) {
                case 1: return "Practiced";
                case 2: return "Mastered";
                default: return null;
            }
        }

        // ── save / load ───────────────────────────────────────────────────────
        public override void ExposeData() {
            base.ExposeData();
            // On save, each pawn's dictionary becomes one PawnRecord with parallel key and value
            // lists; in other modes, records stays null until loading fills it.
            List<PawnRecord> records = null;
            if (Scribe.mode == LoadSaveMode.Saving) {
                records = _castCounts.Select(kvp => {
                    var rec = new PawnRecord { pawnId = kvp.Key };
                    foreach (var kv in kvp.Value) {
                        rec.keys.Add(kv.Key);
                        rec.values.Add(kv.Value);
                    }
                    return rec;
                }).ToList();
            }
            Scribe_Collections.Look(ref records, "pawnRecords", LookMode.Deep);
            // The dictionary is rebuilt only in LoadingVars and only when a list is present, so a
            // save without pawnRecords leaves it untouched.
            if (Scribe.mode == LoadSaveMode.LoadingVars && records != null) {
                _castCounts.Clear();
                foreach (var rec in records) {
                    var d = new Dictionary<string, int>();
                    // Keys and values are paired by index, and entries past the shorter list are
                    // dropped; a repeated pawnId replaces the earlier record.
                    for (int i = 0; i < rec.keys.Count && i < rec.values.Count; i++)
                        d[rec.keys[i]] = rec.values[i];
                    _castCounts[rec.pawnId] = d;
                }
            }
        }

        private class PawnRecord : IExposable {
            public int pawnId;
            public List<string> keys = new List<string>();
            public List<int>    values = new List<int>();
            public void ExposeData() {
                Scribe_Values.Look(ref pawnId, "pawnId", 0);
                Scribe_Collections.Look(ref keys, "keys", LookMode.Value);
                Scribe_Collections.Look(ref values, "values", LookMode.Value);
                // If Scribe yields null for either list, an empty list takes its place, so the
                // loading loop can read Count without a check.
                if (keys   == null) keys   = new List<string>();
                if (values == null) values = new List<int>();
            }
        }
    }
}
