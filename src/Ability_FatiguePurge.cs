/*
 * Sets a pawn's rest need to full. The cast is rejected before base.Cast when the target has no
 * rest need or is already at 99% or more.
 */
using RimWorld;
using RimWorld.Planet;
using Verse;
using VEF.Abilities;

namespace UtilityPsycasts;

/// <summary>
/// Restores rest need to 100% on the target pawn.
/// Useful for long multi-location operations — lets the caster keep going
/// past their sleep threshold without needing to find a bed.
/// </summary>
public class Ability_FatiguePurge : Ability
{
    public override void Cast(params GlobalTargetInfo[] targets)
    {
        var target = targets[0].Thing as Pawn;
        // A pawn with no rest need, or one at 0.99 or above, counts as not fatigued. A non-pawn
        // target also fails here and falls back to the label "Target".
        if (target?.needs?.rest == null || target.needs.rest.CurLevel >= 0.99f)
        {
            Messages.Message(
                $"{target?.LabelShortCap ?? "Target"} is not fatigued.",
                MessageTypeDefOf.RejectInput, false);
            return;
        }

        base.Cast(targets);

        target.needs.rest.CurLevel = 1f;
        MoteMaker.ThrowText(target.DrawPos, target.Map, "Fatigue purged", 5f);
    }
}
