/*
 * Adds a settings-defined amount of growth to every plant in the ability's radius around the
 * target cell. Growth is capped at fully grown, and a floating text shows how many plants were
 * touched.
 */
using RimWorld;
using RimWorld.Planet;
using UnityEngine;
using Verse;
using VEF.Abilities;

namespace UtilityPsycasts;

/// <summary>
/// Boosts growth on every plant in range.
/// </summary>
public class Ability_HarvestBloom : Ability
{
    public override void Cast(params GlobalTargetInfo[] targets)
    {
        base.Cast(targets);

        var map = pawn.Map;
        if (map == null)
            return;

        var center = targets[0].Cell;
        var radius = GetRadiusForPawn();
        // A non-positive radius from the ability falls back to 5.9 cells.
        if (radius <= 0f)
            radius = 5.9f;

        int count = 0;
        foreach (var cell in GenRadial.RadialCellsAround(center, radius, true))
        {
            if (!cell.InBounds(map))
                continue;
            var plant = cell.GetPlant(map);
            // Cells with no plant, or with a thing whose def has no plant properties, are skipped.
            if (plant?.def.plant == null)
                continue;
            // Growth is capped at 1. Example: 0.8 plus a boost of 0.3 gives 1.0, not 1.1. Plants
            // already fully grown are still counted.
            plant.Growth = Mathf.Min(
                plant.Growth + UtilityPsycastsMod.Settings.harvestBloomGrowthBoost, 1f);
            count++;
        }

        if (count > 0)
            MoteMaker.ThrowText(center.ToVector3Shifted(), map, $"{count} plants boosted", 5f);
    }
}
