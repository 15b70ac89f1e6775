/*
 * Calms every spawned animal within a settings radius that the player does not own. It ends any
 * mental state, clears its enemy target, stops its jobs, takes it out of its lord, and adds the
 * UP_WildTruce hediff if absent. The hediff def is required, and the cast logs an error without
 * it.
 */
using System.Linq;
using RimWorld;
using RimWorld.Planet;
using Verse;
using Verse.AI.Group;
using VEF.Abilities;

namespace UtilityPsycasts;

/// <summary>
/// Instantly removes hostility from all non-player animals in range.
/// Drops mental breaks, clears targets, stops jobs and removes animals from their lords,
/// then applies the UP_WildTruce hediff.
/// </summary>
public class Ability_PackPassive : Ability
{
    public override void Cast(params GlobalTargetInfo[] targets)
    {
        base.Cast(targets);

        var map = pawn.Map;
        if (map == null) return;

        var center = targets[0].Cell;
        float radius = UtilityPsycastsMod.Settings.packPassiveRadius;

        var truceDef = DefDatabase<HediffDef>.GetNamedSilentFail("UP_WildTruce");
        if (truceDef == null)
        {
            Log.Error("[UtilityPsycasts] UP_WildTruce HediffDef not found.");
            return;
        }

        // The filter keeps wild animals with no faction and animals of any non-player faction. The
        // list is built before the loop, so changes made to the animals do not alter the
        // enumeration.
        var animals = map.mapPawns.AllPawnsSpawned
            .Where(p => p.RaceProps.Animal &&
                        (p.Faction == null || p.Faction != Faction.OfPlayer))
            .ToList();

        int affected = 0;
        foreach (var animal in animals)
        {
            // Distance is measured horizontally from the targeted cell, not from the caster.
            if (!animal.Position.InHorDistOf(center, radius))
                continue;

            // Ending the mental state stops states such as manhunter.
            animal.mindState?.mentalStateHandler?.CurState?.RecoverFromState();

            if (animal.mindState != null)
                animal.mindState.enemyTarget = null;

            // Jobs are stopped after the enemy target is cleared so an attack job is not restarted
            // against the old target.
            animal.jobs?.StopAll(false, true);

            var lord = animal.GetLord();
            // Leaving the lord takes the animal out of any group plan, such as a raid it joined.
            lord?.Notify_PawnLost(animal, PawnLostCondition.LeftVoluntarily);

            if (!animal.health.hediffSet.HasHediff(truceDef))
                animal.health.AddHediff(truceDef);

            // Every animal in range is counted, even those that were already peaceful.
            affected++;
        }

        Messages.Message(
            affected > 0
                ? $"{affected} animal{(affected == 1 ? "" : "s")} calmed."
                : "No wild animals in range.",
            MessageTypeDefOf.NeutralEvent, false);
    }
}
