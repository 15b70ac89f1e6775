/*
 * Holds the shared healing steps for vital renewal. FullRestore removes injuries, missing parts
 * and bad chronic conditions. PartialRestore heals injuries from a budget sized by psyfocus, and
 * ApplyHealingBuff adds the healing hediff once. TryFirePassive combines these steps: it heals,
 * spends psyfocus, adds exhaustion and records the pawn's ID in _cancelNextKillPawnIds.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using RimWorld;
using UnityEngine;
using VEF.Abilities;
using Verse;

namespace UtilityPsycasts
{
    public static class VitalRenewalUtility
    {
        internal static readonly HashSet<int> _cancelNextKillPawnIds = new HashSet<int>();

        private const float PassivePsyfocusCost = 0.8f;

        public static void TryUndown(Pawn pawn)
        {
            if (pawn?.health == null || !pawn.Downed) return;
            // ShouldBeDowned and downed are non-public members reached through Harmony's Traverse.
            // A pawn that still meets the downed conditions is left unchanged.
            if (Traverse.Create(pawn.health).Method("ShouldBeDowned").GetValue<bool>()) return;
            Traverse.Create(pawn.health).Field("downed").SetValue(false);
            pawn.jobs?.StopAll();
        }

        public static void ApplyHealingBuff(Pawn pawn)
        {
            var healingDef = DefDatabase<HediffDef>.GetNamedSilentFail("UP_VitalRenewalHealing");
            if (healingDef == null) return;
            if (!pawn.health.hediffSet.HasHediff(healingDef))
                pawn.health.AddHediff(healingDef);
        }

        public static void FullRestore(Pawn pawn)
        {
            // ToList snapshots the matches because RemoveHediff changes the live list.
            foreach (var hediff in pawn.health.hediffSet.hediffs
                .Where(h => h is Hediff_Injury || h is Hediff_MissingPart || (h.def.isBad && h.def.chronic))
                .ToList())
            {
                // Skips a hediff that has already left the live list by the time it is reached.
                if (pawn.health.hediffSet.hediffs.Contains(hediff))
                    pawn.health.RemoveHediff(hediff);
            }
        }

        public static void PartialRestore(Pawn pawn, float psyfocus)
        {
            // Each 0.01 psyfocus buys one point of severity. Psyfocus 0.3 gives 30, which against
            // injuries of 20, 15 and 5 heals the first fully, 10 of the second and none of the
            // third.
            float severityBudget = psyfocus / 0.01f;
            foreach (var injury in pawn.health.hediffSet.hediffs
                .OfType<Hediff_Injury>()
                .OrderByDescending(h => h.Severity)
                .ToList())
            {
                if (severityBudget <= 0f) break;
                float heal = Mathf.Min(injury.Severity, severityBudget);
                severityBudget -= heal;
                injury.Heal(heal);
            }
        }

        public static bool TryFirePassive(Pawn pawn)
        {
            if (pawn?.psychicEntropy == null) return false;

            var abilities = pawn.GetComp<CompAbilities>();
            // Only pawns that have learned UP_VitalRenewal can fire the passive.
            if (abilities == null || abilities.LearnedAbilities?.Any(a => a.def.defName == "UP_VitalRenewal") != true)
                return false;

            float psyfocus = pawn.psychicEntropy.CurrentPsyfocus;
            if (psyfocus < UtilityPsycastsMod.Settings.vitalRenewalMinPsyfocus) return false;

            var exhausted = DefDatabase<HediffDef>.GetNamedSilentFail("UP_VitalRenewalExhausted");
            // A missing def is logged and the exhaustion gate is skipped, so the passive is not
            // blocked.
            if (exhausted == null) Log.Error("[UtilityPsycasts] UP_VitalRenewalExhausted HediffDef not found.");
            else if (pawn.health.hediffSet.HasHediff(exhausted)) return false;

            if (psyfocus >= UtilityPsycastsMod.Settings.vitalRenewalFullThreshold)
                FullRestore(pawn);
            else
                PartialRestore(pawn, psyfocus);

            // Spends 0.8 psyfocus, or all of it when less remains, so 0.5 drops to 0.
            pawn.psychicEntropy.OffsetPsyfocusDirectly(-Mathf.Min(PassivePsyfocusCost, psyfocus));

            if (exhausted != null)
                pawn.health.AddHediff(exhausted);

            ApplyHealingBuff(pawn);

            Messages.Message(
                pawn.LabelShortCap + " blazed back from death's door.",
                pawn, MessageTypeDefOf.PositiveEvent, true);

            _cancelNextKillPawnIds.Add(pawn.thingIDNumber);
            return true;
        }
    }
}
