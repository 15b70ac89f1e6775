/*
 * Sets every damaged thing on the target cell and its eight neighbours back to its maximum hit
 * points. The centre is the targeted thing's position when a thing was targeted, and otherwise the
 * targeted cell. The map falls back to the caster's map.
 */
using RimWorld;
using RimWorld.Planet;
using Verse;
using VEF.Abilities;

namespace UtilityPsycasts;

/// <summary>
/// Restores every thing with hit points on and around the target cell to full hit points.
/// </summary>
public class Ability_PsychicRepair : Ability
{
    public override void Cast(params GlobalTargetInfo[] targets)
    {
        base.Cast(targets);

        // Prefer the thing under the cursor; GlobalTargetInfo.Thing can be null,
        // so fall back to the targeted cell.
        Thing? directTarget = targets[0].Thing;
        // A thing's position is used over the raw cell so the repair centres on the object that
        // was clicked.
        IntVec3 center      = directTarget?.Position ?? targets[0].Cell;

        var mapRef = targets[0].Map ?? pawn.Map;

        if (mapRef == null)
            return;

        // A 1.5f radius covers the centre cell and its immediate neighbours.
        foreach (var cell in GenRadial.RadialCellsAround(center, 1.5f, true))
        {
            if (!cell.InBounds(mapRef))
                continue;

            var things = mapRef.thingGrid.ThingsListAt(cell);
            for (int i = 0; i < things.Count; i++)
            {
                var t = things[i];
                // Only things whose def uses hit points are changed, and only when they are below
                // their maximum.
                if (t.def.useHitPoints && t.HitPoints < t.MaxHitPoints)
                    t.HitPoints = t.MaxHitPoints;
            }
        }

        if (directTarget != null)
            MoteMaker.ThrowText(directTarget.DrawPos, mapRef, "Repaired", 5f);
        else
            MoteMaker.ThrowText(center.ToVector3Shifted(), mapRef, "Repaired", 5f);
    }
}
