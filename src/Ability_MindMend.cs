/*
 * Ends the target pawn's current mental state. The cast is rejected, with a message and without
 * base.Cast, when there is none.
 */
using RimWorld;
using RimWorld.Planet;
using Verse;
using VEF.Abilities;

namespace UtilityPsycasts;

/// <summary>
/// Instantly recovers a pawn from any active mental break (insanity, manhunter, etc.).
/// </summary>
public class Ability_MindMend : Ability
{
    public override void Cast(params GlobalTargetInfo[] targets)
    {
        var target = targets[0].Thing as Pawn;
        // A null target and a target with no mental state both land here.
        if (target?.MentalState == null)
        {
            Messages.Message(
                $"{target?.LabelShortCap ?? "Target"} is not having a mental break.",
                MessageTypeDefOf.RejectInput, false);
            return;
        }

        base.Cast(targets);

        target.MentalState.RecoverFromState();
        MoteMaker.ThrowText(target.DrawPos, target.Map, "Mind mended", 5f);
    }
}
