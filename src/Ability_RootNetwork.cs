/*
 * Places two UP_RootPortal buildings, one on the caster's cell and one on the targeted cell, then
 * links each to the other. The cast stops when the cells are the same or the def is missing. It
 * also stops when either spawn fails, and the first portal is removed if the second cannot be
 * placed.
 */
using RimWorld;
using RimWorld.Planet;
using Verse;
using VEF.Abilities;

namespace UtilityPsycasts;

/// <summary>
/// Casts two linked UP_RootPortal buildings.
/// One is placed at the caster's cell, one at the targeted cell.
/// Stepping into either portal transports the pawn to the other.
/// </summary>
public class Ability_RootNetwork : Ability
{
    public override void Cast(params GlobalTargetInfo[] targets)
    {
        base.Cast(targets);

        var map = pawn.Map;
        if (map == null) return;

        // Two portals on one cell would link to themselves, so the cast places nothing.
        if (pawn.Position == targets[0].Cell)
            return;

        var portalDef = DefDatabase<ThingDef>.GetNamedSilentFail("UP_RootPortal");
        if (portalDef == null)
            return;

        // Place first portal at caster's position
        var portalA = GenSpawn.Spawn(ThingMaker.MakeThing(portalDef), pawn.Position, map, WipeMode.Vanish)
                      as Building_RootPortal;
        if (portalA == null)
            return;

        // Place second portal at targeted cell
        var portalB = GenSpawn.Spawn(ThingMaker.MakeThing(portalDef), targets[0].Cell, map, WipeMode.Vanish)
                      as Building_RootPortal;
        if (portalB == null)
        {
            // The first portal is removed so no unlinked portal is left on the map.
            portalA.Destroy(DestroyMode.Vanish);
            return;
        }

        // Link them bidirectionally
        portalA.GetComp<CompRootPortal>().Link(portalB);
        portalB.GetComp<CompRootPortal>().Link(portalA);

        Messages.Message("Root portal network established.", MessageTypeDefOf.PositiveEvent, false);
    }
}
