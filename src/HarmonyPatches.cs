/*
 * Applies every Harmony patch in the assembly at startup, declares the overclock and reinforce comps
 * on every def of a thing with comps, and adds the two game components when a game finishes
 * initializing. The patches layer mastery onto VEF ability casting, radius and
 * description, and multiply work-table and research speed for overclocked things. They also block
 * all damage to reinforced things, keep non-player pawns from knowing vine traps, and let
 * VitalRenewalUtility intercept downing and killing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using RimWorld;
using RimWorld.Planet;
using Verse;
using VEF.Abilities;
using Ability = VEF.Abilities.Ability;

namespace UtilityPsycasts {

    [StaticConstructorOnStartup]
    public static class UtilityPsycastsStartup {
        static UtilityPsycastsStartup() {
            new Harmony("Galvifen.UtilityPsycasts").PatchAll();
            // Every def of a thing with comps declares the overclock and reinforce comps, so a load
            // rebuilds them from the def and reads their saved expiry ticks back.
            foreach (var def in DefDatabase<ThingDef>.AllDefs.Where(d => typeof(ThingWithComps).IsAssignableFrom(d.thingClass))) {
                def.comps.Add(new CompProperties { compClass = typeof(CompOverclocked) });
                def.comps.Add(new CompProperties { compClass = typeof(CompReinforced) });
            }
        }
    }

    [HarmonyPatch(typeof(Game), "FinalizeInit")]
    public static class Patch_Game_FinalizeInit {
        /// <summary>
        /// The components are added only when missing, so a game without them gets new ones, while
        /// one that already has them keeps its instances and loaded data.
        /// </summary>
        public static void Postfix(Game __instance) {
            if (!__instance.components.Any(c => c is GameComponent_WoundKnitPassive))
                __instance.components.Add(new GameComponent_WoundKnitPassive());
            if (!__instance.components.Any(c => c is GameComponent_PsycastMastery))
                __instance.components.Add(new GameComponent_PsycastMastery(__instance));
        }
    }

    // ── Psycast Mastery ───────────────────────────────────────────────────────

    /// <summary>
    /// Applies a psyfocus cost reduction to Utility Psycasts on cast, based on
    /// how often the pawn has used that ability. Reduction is refunded after
    /// the cast has deducted its cost.
    /// </summary>
    [HarmonyPatch(typeof(Ability), "Cast",
        new[] { typeof(GlobalTargetInfo[]) })]
    public static class Patch_PsycastMasteryCast {
        // A stack pairs each Prefix with its Postfix, so a cast that triggers another cast inside
        // it still pops its own reading.
        private static readonly Stack<float> _prePsyfocus = new Stack<float>();

        [HarmonyPrefix]
        public static void Prefix(Ability __instance) {
            // The value -1 marks a caster without psychic entropy; the Postfix pops it and stops.
            _prePsyfocus.Push(__instance.pawn?.psychicEntropy?.CurrentPsyfocus ?? -1f);
        }

        [HarmonyPostfix]
        public static void Postfix(Ability __instance) {
            if (_prePsyfocus.Count == 0) return;
            float before = _prePsyfocus.Pop();
            Pawn pawn = __instance.pawn;
            if (pawn?.psychicEntropy == null || before < 0f) return;
            float consumed = before - pawn.psychicEntropy.CurrentPsyfocus;
            // Only casts that lowered psyfocus by more than 0.001 are counted or refunded.
            if (consumed <= 0.001f) return;
            string defName = __instance.def.defName;
            var comp = Verse.Current.Game?.GetComponent<GameComponent_PsycastMastery>();
            if (comp == null) return;
            // The cast is recorded before the reduction is read, so the 10th cast itself already
            // gets 10% back. For example, 0.3 psyfocus spent at tier 2 refunds 0.06.
            comp.RecordCast(pawn, defName);
            float reduction = comp.GetCostReduction(pawn, defName);
            if (reduction <= 0f) return;
            pawn.psychicEntropy.OffsetPsyfocusDirectly(consumed * reduction);
        }
    }

    [HarmonyPatch(typeof(Ability), "GetRadiusForPawn")]
    public static class Patch_PsycastMasteryRadius {
        [HarmonyPostfix]
        public static void Postfix(Ability __instance, ref float __result) {
            // A radius of 0 or less is left alone; at tier 2 a positive radius gains a flat 1
            // cell.
            if (__result <= 0f) return;
            Pawn pawn = __instance.pawn;
            if (pawn == null) return;
            var comp = Verse.Current.Game?.GetComponent<GameComponent_PsycastMastery>();
            if (comp?.GetMasteryTier(pawn, __instance.def.defName) >= 2)
                __result += 1f;
        }
    }

    [HarmonyPatch(typeof(Ability), "GetDescriptionForPawn")]
    public static class Patch_PsycastMasteryTooltip {
        [HarmonyPostfix]
        public static void Postfix(Ability __instance, ref string __result) {
            Pawn pawn = __instance.pawn;
            if (pawn == null) return;
            var mastery = Verse.Current.Game?.GetComponent<GameComponent_PsycastMastery>();
            if (mastery == null) return;
            int tier = mastery.GetMasteryTier(pawn, __instance.def.defName);
            string label = GameComponent_PsycastMastery.GetTierLabel(tier);
            if (label != null) __result += $"\n[{label}]";
        }
    }

    [HarmonyPatch(typeof(StatWorker), "GetValueUnfinalized")]
    public static class Patch_Overclock_WorkSpeed {
        /// <summary>
        /// The StatDef being computed is read by reflection from StatWorker's stat field.
        /// </summary>
        private static readonly FieldInfo _statField =
            AccessTools.Field(typeof(StatWorker), "stat");
        private static StatDef _workTableSpeed;
        private static StatDef _researchSpeedFactor;

        public static void Postfix(StatWorker __instance, StatRequest req, ref float __result) {
            if (req.Thing == null) return;
            var comp = (req.Thing as ThingWithComps)?.TryGetComp<CompOverclocked>();
            if (comp == null || !comp.IsActive) return;
            // The stat defs are looked up by name on first use and cached in statics; if a name is
            // not found, the lookup repeats on later calls.
            if (_workTableSpeed == null)
                _workTableSpeed = DefDatabase<StatDef>.GetNamedSilentFail("WorkTableWorkSpeedFactor");
            if (_researchSpeedFactor == null)
                _researchSpeedFactor = DefDatabase<StatDef>.GetNamedSilentFail("ResearchSpeedFactor");
            var stat = (StatDef)_statField.GetValue(__instance);
            // Only these two speed stats are multiplied, by the overclock factor from settings;
            // the thing's other stats are unchanged.
            if (stat == _workTableSpeed || stat == _researchSpeedFactor)
                __result *= UtilityPsycastsMod.Settings.overclockSpeedFactor;
        }
    }

    [HarmonyPatch(typeof(Thing), nameof(Thing.TakeDamage))]
    public static class Patch_StructuralReinforce_TakeDamage {
        public static bool Prefix(Thing __instance, ref DamageWorker.DamageResult __result) {
            var comp = __instance.TryGetComp<CompReinforced>();
            // Returning false skips the original TakeDamage, so no damage reaches a reinforced
            // thing while it is active, and the caller gets an empty DamageResult.
            if (comp == null || !comp.IsActive) return true;
            __result = new DamageWorker.DamageResult();
            if (__instance.Map != null)
                MoteMaker.ThrowText(__instance.DrawPos, __instance.Map, "Blocked!", 3f);
            return false;
        }
    }

    [HarmonyPatch(typeof(Building_Trap), "KnowsOfTrap")]
    public static class Patch_VineTrap_KnowsOfTrap {
        public static bool Prefix(Building_Trap __instance, Pawn __0, ref bool __result) {
            if (__instance is Building_VineTrap) {
                // Any pawn not of the player faction, including a null one, is reported as unaware
                // of a vine trap; player pawns and other traps fall through to the original
                // method.
                if (__0?.Faction != Faction.OfPlayer) {
                    __result = false;
                    return false;
                }
            }
            return true;
        }
    }

    [HarmonyPatch(typeof(Pawn_HealthTracker), "MakeDowned")]
    public static class Patch_VitalRenewal_MakeDowned {
        private static readonly FieldInfo _pawnField =
            AccessTools.Field(typeof(Pawn_HealthTracker), "pawn");

        public static bool Prefix(Pawn_HealthTracker __instance) {
            var pawn = (Pawn)_pawnField.GetValue(__instance);
            if (pawn == null) return true;
            // If the passive fires and ShouldBeDowned then reports false, the original MakeDowned
            // is skipped; otherwise downing goes ahead.
            if (VitalRenewalUtility.TryFirePassive(pawn)) {
                if (!Traverse.Create(__instance).Method("ShouldBeDowned").GetValue<bool>())
                    return false;
            }
            return true;
        }
    }

    [HarmonyPatch(typeof(Pawn), nameof(Pawn.Kill))]
    public static class Patch_VitalRenewal_Kill {
        public static bool Prefix(Pawn __instance) {
            if (__instance.Dead) return true;
            // Kill on an already dead pawn runs unchanged. Removing the id both checks and
            // consumes a pending cancellation, so it cancels one Kill call for that pawn, which is
            // undowned instead.
            if (VitalRenewalUtility._cancelNextKillPawnIds.Remove(__instance.thingIDNumber)) {
                VitalRenewalUtility.TryUndown(__instance);
                return false;
            }
            if (!VitalRenewalUtility.TryFirePassive(__instance)) return true;
            // Passive absorbs the fatal blow.
            VitalRenewalUtility.TryUndown(__instance);
            return false;
        }
    }
}
