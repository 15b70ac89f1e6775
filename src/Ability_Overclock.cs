/*
 * Puts a CompOverclocked on the targeted building with an absolute expiry tick. The expiry is the
 * current game tick plus a settings duration in days. A building that already has the comp gets
 * its expiry moved, so recasting restarts the timer.
 */
using RimWorld;
using RimWorld.Planet;
using Verse;
using VEF.Abilities;

namespace UtilityPsycasts;

/// <summary>
/// Overclocks a single building for the configured number of days.
/// Re-casting on an already-overclocked building resets the timer.
/// </summary>
public class Ability_Overclock : Ability
{
    public override void Cast(params GlobalTargetInfo[] targets)
    {
        base.Cast(targets);

        if (targets[0].Thing is not ThingWithComps target)
            return;

        // Example: 2 days gives TicksGame + 120000, at 60000 ticks per in-game day.
        var expiry = Find.TickManager.TicksGame + (int)(UtilityPsycastsMod.Settings.overclockDurationDays * GenDate.TicksPerDay);

        var comp = target.TryGetComp<CompOverclocked>();
        if (comp != null)
        {
            comp.ExpiryTick = expiry;
        }
        else
        {
            // The comp is created at runtime and its parent is set here. It is attached by adding
            // it straight into the thing's component list.
            target.AllComps.Add(new CompOverclocked { parent = target, ExpiryTick = expiry });
        }

        MoteMaker.ThrowText(target.DrawPos, target.Map, "Overclocked!", 5f);
    }
}
