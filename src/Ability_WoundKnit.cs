/*
 * Tends and heals the non-permanent injuries of the targeted pawn, or of the caster when the
 * target is not a pawn. Untended injuries are tended at quality 1. A heal pool is then spent on
 * the injuries, smallest first. The base cast runs only after wounds were found.
 */
using System.Linq;
using RimWorld;
using RimWorld.Planet;
using UnityEngine;
using VEF.Abilities;
using Verse;

namespace UtilityPsycasts
{
    public class Ability_WoundKnit : Ability
    {
        public override void Cast(params GlobalTargetInfo[] targets)
        {
            var target = (targets[0].Thing as Pawn) ?? pawn;
            if (target == null) return;

            var injuries = target.health.hediffSet.hediffs
                .OfType<Hediff_Injury>()
                .Where(h => !h.IsPermanent())
                .OrderBy(h => h.Severity)
                .ToList();

            if (injuries.Count == 0)
            {
                Messages.Message($"{target.LabelShortCap} has no fresh wounds to knit.", MessageTypeDefOf.RejectInput, false);
                return;
            }

            int tendCount = 0;
            foreach (var injury in injuries)
            {
                if (injury.IsTended()) continue;
                var quality = injury.TryGetComp<HediffComp_TendDuration>();
                // tendCount++ gives each tended injury the next batch position.
                quality?.CompTended(1f, 1f, tendCount++);
            }

            float pool = UtilityPsycastsMod.Settings.woundKnitHealPool;
            foreach (var injury in injuries)
            {
                if (pool <= 0f) break;
                float heal = Mathf.Min(injury.Severity, pool);
                pool -= heal;
                injury.Heal(heal);
            }

            base.Cast(targets);

            if (target.Map != null)
                MoteMaker.ThrowText(target.DrawPos, target.Map, "Wounds knit", 5f);
        }
    }
}
