/*
 * Places a UP_NetworkTrap on the caster's cell and a UP_NetworkTrapExit on the targeted cell, then
 * links the trap to the exit. The cast stops when the two cells are the same or when either cell
 * holds a player-owned building. It also stops when a def is missing or a spawn fails, and the
 * trap is removed again if the exit cannot be placed.
 */
using RimWorld;
using RimWorld.Planet;
using Verse;
using VEF.Abilities;

namespace UtilityPsycasts;

/// <summary>
/// Places a UP_NetworkTrap at the caster's position and links it to a
/// UP_NetworkTrapExit placed at the targeted cell.
/// </summary>
public class Ability_NetworkTrap : Ability
{
    public override void Cast(params GlobalTargetInfo[] targets)
    {
        // The base cast runs before any of the checks below, so a refused placement still goes
        // through the base cast.
        base.Cast(targets);

        var map = pawn.Map;
        if (map == null) return;

        var casterCell = pawn.Position;
        var exitCell   = targets[0].Cell;

        // Casting on your own cell would put both ends in one place, so nothing is placed.
        if (casterCell == exitCell) return;

        // Check neither cell has a player structure that would be destroyed
        if (HasPlayerBuilding(casterCell, map))
        {
            Messages.Message("Cannot place network trap entrance — would destroy a player structure.",
                MessageTypeDefOf.RejectInput, false);
            return;
        }
        if (HasPlayerBuilding(exitCell, map))
        {
            Messages.Message("Cannot place network trap exit — would destroy a player structure.",
                MessageTypeDefOf.RejectInput, false);
            return;
        }

        var trapDef = DefDatabase<ThingDef>.GetNamedSilentFail("UP_NetworkTrap");
        var exitDef = DefDatabase<ThingDef>.GetNamedSilentFail("UP_NetworkTrapExit");

        if (trapDef == null || exitDef == null)
            return;

        // The cast result must be a Building. A null result ends the cast with nothing placed.
        var trap = GenSpawn.Spawn(ThingMaker.MakeThing(trapDef), casterCell, map, WipeMode.Vanish) as Building;
        if (trap == null) return;

        var exit = GenSpawn.Spawn(ThingMaker.MakeThing(exitDef), exitCell, map, WipeMode.Vanish) as Building;
        if (exit == null)
        {
            // The trap is removed so no entrance is left behind without its exit.
            trap.Destroy(DestroyMode.Vanish);
            return;
        }

        // The link is made only from the trap to the exit, in one direction.
        trap.GetComp<CompRootPortal>().Link(exit);

        Messages.Message("Network trap laid.", MessageTypeDefOf.NeutralEvent, false);
    }

    /// <summary>
    /// Returns true if the cell contains a player building that should not be overwritten.
    /// </summary>
    private static bool HasPlayerBuilding(IntVec3 cell, Map map)
    {
        // Only buildings owned by the player block placement. Items, pawns and other factions'
        // buildings would be wiped.
        foreach (var thing in cell.GetThingList(map))
        {
            if (thing is Building building && building.Faction == Faction.OfPlayer)
                return true;
        }
        return false;
    }
}
