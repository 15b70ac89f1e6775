/*
 * Gives the target pawn a fresh UP_MechanicalAptitude hediff and sets its expiry from a settings
 * duration in days. The hediff def must be present, or the cast logs an error after base.Cast has
 * already run.
 */
using RimWorld;
using RimWorld.Planet;
using Verse;
using VEF.Abilities;

namespace UtilityPsycasts;

/// <summary>
/// Applies the timed UP_MechanicalAptitude hediff to the target.
/// Its duration is set from settings through HediffComp_Disappears.
/// </summary>
public class Ability_MechanicalAptitude : Ability
{
    public override void Cast(params GlobalTargetInfo[] targets)
    {
        base.Cast(targets);

        // Non-pawn targets end the cast here, after the base cast has already applied its effects.
        if (targets[0].Thing is not Pawn target)
            return;

        var hediffDef = DefDatabase<HediffDef>.GetNamedSilentFail("UP_MechanicalAptitude");
        if (hediffDef == null)
        {
            Log.Error("[UtilityPsycasts] UP_MechanicalAptitude HediffDef not found.");
            return;
        }

        // Remove any existing instance so duration always resets cleanly
        var existing = target.health.hediffSet.GetFirstHediffOfDef(hediffDef);
        if (existing != null)
            target.health.RemoveHediff(existing);

        // The hediff is added with no body part given.
        var hediff = target.health.AddHediff(hediffDef);

        var comp = hediff.TryGetComp<HediffComp_Disappears>();
        if (comp != null)
            comp.ticksToDisappear = (int)(UtilityPsycastsMod.Settings.mechanicalAptitudeDurationDays * GenDate.TicksPerDay);

        MoteMaker.ThrowText(target.DrawPos, target.Map, "Aptitude!", 5f);
    }
}
