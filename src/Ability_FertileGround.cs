/*
 * Turns plain soil and mossy ground within a settings-driven radius of the target cell into rich
 * soil. It matches terrain by exact defName against a fixed set. It then reports how many tiles
 * changed, or that none could be converted.
 */
using System.Collections.Generic;
using RimWorld;
using RimWorld.Planet;
using Verse;
using VEF.Abilities;

namespace UtilityPsycasts;

/// <summary>
/// Converts soil and mossy terrain in range to SoilRich.
/// Does not affect terrain that is stone, sand, marsh, water, or any
/// constructed/player terrain — only converts genuinely natural soft ground.
/// </summary>
public class Ability_FertileGround : Ability
{
    /// <summary>
    /// The match is exact on defName, so any terrain not listed here, including other soft ground,
    /// is left unchanged.
    /// </summary>
    private static readonly HashSet<string> _convertible = new HashSet<string>
    {
        "Soil",
        "MossyTerrain",
    };

    public override void Cast(params GlobalTargetInfo[] targets)
    {
        base.Cast(targets);

        var map = pawn.Map;
        if (map == null) return;

        // Targeted area centre
        var centre = targets[0].Cell;
        var enrichedDef = DefDatabase<TerrainDef>.GetNamed("SoilRich");
        int converted   = 0;

        // useCenter includes the targeted cell itself in the area.
        foreach (var cell in GenRadial.RadialCellsAround(centre, UtilityPsycastsMod.Settings.fertileGroundRadius, useCenter: true))
        {
            if (!cell.InBounds(map)) continue;
            var terrain = map.terrainGrid.TerrainAt(cell);
            // Rich soil is not in the set, so casting again over the same ground converts nothing
            // new.
            if (!_convertible.Contains(terrain.defName)) continue;
            map.terrainGrid.SetTerrain(cell, enrichedDef);
            converted++;
        }

        // Singular and plural are handled, for example "1 tile enriched." or "7 tiles enriched."
        Messages.Message(
            converted > 0
                ? $"{converted} tile{(converted == 1 ? "" : "s")} enriched."
                : "No convertible terrain in range.",
            MessageTypeDefOf.PositiveEvent, false);
    }
}
