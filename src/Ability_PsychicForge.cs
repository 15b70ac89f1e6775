/*
 * Tries to start an Inspired_Creativity inspiration on the target pawn. It shows "Inspired!" on
 * success and "Already inspired" when the inspiration handler returns false. The InspirationDef
 * must exist, or the cast logs an error after base.Cast has run.
 */
using RimWorld;
using RimWorld.Planet;
using Verse;
using VEF.Abilities;

namespace UtilityPsycasts;

/// <summary>
/// Starts an Inspired_Creativity inspiration on the target pawn for free.
/// The inspiration then runs its normal game course.
/// </summary>
public class Ability_PsychicForge : Ability
{
    public override void Cast(params GlobalTargetInfo[] targets)
    {
        base.Cast(targets);

        if (targets[0].Thing is not Pawn target)
            return;

        var inspirationDef = DefDatabase<InspirationDef>.GetNamedSilentFail("Inspired_Creativity");
        if (inspirationDef == null)
        {
            Log.Error("[UtilityPsycasts] Inspired_Creativity InspirationDef not found.");
            return;
        }

        // Pawns without a mind state or inspiration handler get no inspiration and no text.
        if (target.mindState?.inspirationHandler != null)
        {
            // A false return from TryStartInspiration always shows the "Already inspired" text.
            if (target.mindState.inspirationHandler.TryStartInspiration(inspirationDef, reason: null))
                MoteMaker.ThrowText(target.DrawPos, target.Map, "Inspired!", 5f);
            else
                MoteMaker.ThrowText(target.DrawPos, target.Map, "Already inspired", 5f);
        }
    }
}
