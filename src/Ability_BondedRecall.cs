/*
 * Teleports an animal back next to its caster, but only when that animal is on the map and bonded
 * to that caster. Every check runs before base.Cast, so a rejected cast shows a message and has no
 * other effect. The destination is a random standable, unfogged cell within three cells of the
 * caster, and the caster's own cell is used when none is found.
 */
using RimWorld;
using RimWorld.Planet;
using Verse;
using VEF.Abilities;

namespace UtilityPsycasts;

/// <summary>
/// Teleports a bonded animal to a cell next to the caster.
/// The animal must be bonded to the caster specifically — recalling someone else's
/// animal is not permitted.
/// </summary>
public class Ability_BondedRecall : Ability
{
    public override void Cast(params GlobalTargetInfo[] targets)
    {
        // The target must be a pawn and a caster must be present. Otherwise the cast does nothing
        // at all.
        if (targets[0].Thing is not Pawn animal || pawn == null)
            return;

        // Must be on the map, not in a caravan or already missing.
        if (!animal.Spawned)
        {
            Messages.Message(
                $"{animal.LabelShortCap} cannot be recalled — not currently on the map.",
                MessageTypeDefOf.RejectInput, false);
            return;
        }

        // Verify this animal is bonded to the caster specifically.
        bool bonded = false;
        // Scans the animal's direct relations for a Bond whose other pawn is this caster. A bond
        // to any other colonist fails the check.
        if (animal.relations?.DirectRelations != null)
        {
            foreach (var rel in animal.relations.DirectRelations)
            {
                if (rel.def == PawnRelationDefOf.Bond && rel.otherPawn == pawn)
                {
                    bonded = true;
                    break;
                }
            }
        }

        if (!bonded)
        {
            Messages.Message(
                $"{animal.LabelShortCap} is not bonded to {pawn.LabelShortCap}.",
                MessageTypeDefOf.RejectInput, false);
            return;
        }

        // Reached only after both checks pass, so the base cast's effects happen only on a valid
        // recall.
        base.Cast(targets);

        var casterCell = pawn.Position;
        var map = pawn.Map;

        // The predicate rules out walls and unexplored cells. When no such cell is found within
        // radius 3, the animal lands on the caster's cell.
        var destCell = CellFinder.TryFindRandomCellNear(
            casterCell, map, 3,
            c => c.Standable(map) && !c.Fogged(map),
            out var found) ? found : casterCell;

        // The animal is despawned and then spawned again, which moves it across the map in one
        // step. The Vanish wipe mode makes room at the destination.
        animal.DeSpawn(DestroyMode.Vanish);
        GenSpawn.Spawn(animal, destCell, map, WipeMode.Vanish);
        MoteMaker.ThrowText(animal.DrawPos, map, "Recalled", 5f);
    }
}
