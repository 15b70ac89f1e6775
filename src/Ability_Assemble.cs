/*
 * Completes a whole connected group of construction blueprints or frames at once, then charges
 * psyfocus for the group's size. Cast checks that the target cell holds a blueprint or frame, and
 * FloodFill then collects its group by walking to cardinal neighbours. SpawnDirectly swaps each
 * collected item for its finished terrain or building. The cost is group size times a
 * per-blueprint setting, and it is capped at the caster's current psyfocus.
 */
using System.Collections.Generic;
using RimWorld;
using RimWorld.Planet;
using UnityEngine;
using Verse;
using VEF.Abilities;

namespace UtilityPsycasts;

/// <summary>
/// Instantly completes a blueprint or frame and the entire connected group around it.
/// Only one group is consumed even if multiple are adjacent.
/// </summary>
public class Ability_Assemble : Ability
{
    /// <summary>
    /// Caps how many things FloodFill collects. Each dequeued cell adds at most one thing, so the
    /// result never goes past this number.
    /// </summary>
    private const int MaxBlueprints = 200;

    public override void Cast(params GlobalTargetInfo[] targets)
    {
        // The base cast runs before any check, so its normal effects still apply when the target
        // has nothing to assemble.
        base.Cast(targets);
        var cell = targets[0].Cell;
        var map = targets[0].Map;
        if (map == null)
            return;

        if (FindBlueprintOrFrame(cell, map) == null)
        {
            Messages.Message("No blueprint or frame found at target.", MessageTypeDefOf.RejectInput, false);
            return;
        }

        var group = FloodFill(cell, map);
        if (group.Count == 0)
            return;

        foreach (var thing in group)
            SpawnDirectly(thing, map);

        // Worked example: 12 blueprints at a setting of 0.01 cost 0.12 psyfocus.
        var cost = group.Count * UtilityPsycastsMod.Settings.assemblePsyfocusPerBlueprint;
        var tracker = pawn?.psychicEntropy;
        // The deduction is clamped to the psyfocus the caster has. With 0.05 left and a cost of
        // 0.12, only 0.05 is taken, so psyfocus ends at zero and not below.
        tracker?.OffsetPsyfocusDirectly(-Mathf.Min(cost, tracker.CurrentPsyfocus));

        MoteMaker.ThrowText(cell.ToVector3Shifted(), map, $"Assembled {group.Count}!", 5f);
    }

    /// <summary>
    /// Spawns the finished item directly, bypassing the normal construction path entirely.
    /// No materials deducted, no workers needed, no job created.
    /// The <c>Stuff</c> is read from the blueprint/frame instance; only when it is
    /// missing for a stuff-made thing is the default stuff used.
    /// </summary>
    private static void SpawnDirectly(Thing t, Map map)
    {
        var cell = t.Position;
        var rotation = t.Rotation;
        var buildDef = t.def.entityDefToBuild;

        // Floor blueprints build terrain, not a Thing. The blueprint is removed and the terrain is
        // written straight into the grid.
        if (buildDef is TerrainDef terrainDef)
        {
            if (!t.Destroyed)
                t.Destroy(DestroyMode.Vanish);
            map.terrainGrid.SetTerrain(cell, terrainDef);
            return;
        }

        if (buildDef is not ThingDef thingDef)
            return;

        // The stuff is read from the blueprint or frame, so something planned in, for example,
        // granite stays granite.
        ThingDef? stuff = null;
        if (t is Frame frame) stuff = frame.Stuff;
        else if (t is Blueprint_Build blueprint) stuff = blueprint.Stuff;

        // For stuff-made things, ensure a valid stuff is set
        if (thingDef.MadeFromStuff && stuff == null)
            stuff = GenStuff.DefaultStuffFor(thingDef);

        // The blueprint or frame is removed before the finished thing spawns so it does not sit in
        // the footprint. FullRefund then clears anything else in the way with a refund.
        if (!t.Destroyed)
            t.Destroy(DestroyMode.Vanish);

        var building = ThingMaker.MakeThing(thingDef, stuff);
        // The finished thing keeps the blueprint's cell and rotation.
        GenSpawn.Spawn(building, cell, map, rotation, WipeMode.FullRefund);
    }

    private static Thing? FindBlueprintOrFrame(IntVec3 cell, Map map)
    {
        // Returns the first blueprint or frame in the cell, or null when the cell has none.
        foreach (var thing in cell.GetThingList(map))
            if (thing is Blueprint_Build or Frame)
                return thing;
        return null;
    }

    /// <summary>
    /// Returns all blueprints/frames in the contiguous group containing <paramref name="origin"/>.
    /// Starts at the specific origin cell and expands only to cardinal neighbours that also
    /// have a blueprint or frame. Two separate groups never merge.
    /// </summary>
    private static List<Thing> FloodFill(IntVec3 origin, Map map)
    {
        // The origin is marked visited at the start so a neighbour can never enqueue it a second
        // time.
        var visited = new HashSet<IntVec3> { origin };
        var queue = new Queue<IntVec3>();
        var result = new List<Thing>();
        queue.Enqueue(origin);

        // Breadth-first search. A cell with no blueprint or frame adds nothing and queues no
        // neighbours, so the search stops at gaps and never crosses into a separate group.
        while (queue.Count > 0 && result.Count < MaxBlueprints)
        {
            var cell = queue.Dequeue();

            foreach (var thing in cell.GetThingList(map))
            {
                if (thing is not (Blueprint_Build or Frame))
                    continue;

                // A blueprint or frame that covers several cells is met in each of them but taken once.
                if (!result.Contains(thing))
                    result.Add(thing);
                // Neighbours are queued only from cells that matched, and only once each through
                // the visited set. Out-of-bounds cells are skipped before they are marked.
                foreach (var adjacent in GenAdjFast.AdjacentCellsCardinal(cell))
                {
                    if (!adjacent.InBounds(map)) continue;
                    if (visited.Add(adjacent))
                        queue.Enqueue(adjacent);
                }
                // Only the first matching thing in a cell is taken, so each cell adds at most one
                // entry.
                break;
            }
        }

        return result;
    }
}
