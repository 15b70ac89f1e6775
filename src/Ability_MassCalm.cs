/*
 * Calms every living, humanlike pawn in the radius who is not hostile to the caster's faction. It
 * ends any mental state, adds the UP_MassCalm hediff on the brain if it is absent, and gives the
 * UP_PsychicCalm memory. The hediff is required and the cast stops with a logged error without it.
 * The thought is optional.
 */
using RimWorld;
using RimWorld.Planet;
using Verse;
using VEF.Abilities;

namespace UtilityPsycasts;

/// <summary>
/// Applies UP_MassCalm to all non-hostile humanlike pawns in range.
/// Animals are never affected.
/// </summary>
public class Ability_MassCalm : Ability
{
    public override void Cast(params GlobalTargetInfo[] targets)
    {
        base.Cast(targets);

        var map = pawn.Map;
        if (map == null) return;

        var center = targets[0].Cell;
        var radius = GetRadiusForPawn();
        // A non-positive radius from the ability falls back to 7.9 cells.
        if (radius <= 0f) radius = 7.9f;

        var hediffDef = DefDatabase<HediffDef>.GetNamedSilentFail("UP_MassCalm");
        var thoughtDef = DefDatabase<ThoughtDef>.GetNamedSilentFail("UP_PsychicCalm");
        if (hediffDef == null)
        {
            Log.Error("[UtilityPsycasts] UP_MassCalm HediffDef not found.");
            return;
        }

        int calmed = 0;
        foreach (var cell in GenRadial.RadialCellsAround(center, radius, true))
        {
            if (!cell.InBounds(map))
                continue;
            var things = cell.GetThingList(map);
            // Every pawn standing in a cell is checked, not just the first one.
            for (int i = 0; i < things.Count; i++)
            {
                if (things[i] is not Pawn p || p.Dead || !p.RaceProps.Humanlike)
                    continue;
                // Hostility is judged against the caster's faction, so neutral visitors are calmed
                // along with colonists.
                if (p.HostileTo(pawn.Faction))
                    continue;

                if (p.MentalState is { } ms)
                    ms.RecoverFromState();

                // The hediff is added only when absent, so repeat casts do not stack it. The
                // memory is still gained on each cast.
                if (p.health.hediffSet.GetFirstHediffOfDef(hediffDef) == null)
                    p.health.AddHediff(hediffDef, p.health.hediffSet.GetBrain());

                if (thoughtDef != null)
                    p.needs?.mood?.thoughts?.memories?.TryGainMemory(thoughtDef);

                // Every qualifying pawn is counted, including those who had no mental state to
                // end.
                calmed++;
            }
        }

        if (calmed > 0)
            MoteMaker.ThrowText(center.ToVector3Shifted(), map, $"{calmed} calmed", 5f);
    }
}
