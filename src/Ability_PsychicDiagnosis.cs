/*
 * Makes a pawn's hidden conditions visible and reports the result in a message attached to that
 * pawn. For each hidden hediff that has a HediffComp_Discoverable, it sets the comp's non-public
 * "discovered" field by reflection. It keeps a label only when the hediff is visible afterwards.
 * The message lists newly found conditions and a count of all visible ones.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using RimWorld;
using RimWorld.Planet;
using Verse;
using VEF.Abilities;

namespace UtilityPsycasts;

/// <summary>
/// Lists all conditions on the target pawn and forces any discoverable
/// (previously hidden) hediffs to become visible.
/// </summary>
public class Ability_PsychicDiagnosis : Ability
{
    /// <summary>
    /// Resolved once by reflection. When the field cannot be found this is null, and the discovery
    /// step then does nothing.
    /// </summary>
    private static readonly FieldInfo? DiscoveredField =
        typeof(HediffComp_Discoverable).GetField("discovered",
            BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

    public override void Cast(params GlobalTargetInfo[] targets)
    {
        base.Cast(targets);

        if (targets[0].Thing is not Pawn target)
            return;

        var discovered = new List<string>();

        foreach (var hediff in target.health.hediffSet.hediffs)
        {
            // Only hidden hediffs are considered. Conditions already visible are not touched or
            // listed.
            if (hediff.Visible)
                continue;

            var comp = hediff.TryGetComp<HediffComp_Discoverable>();
            if (comp == null)
                continue;

            // The null-conditional skips the write when the field lookup failed.
            DiscoveredField?.SetValue(comp, true);

            if (hediff.Visible) // recheck — condition may have qualified for display
                discovered.Add(hediff.LabelCap);
        }

        var sb = new StringBuilder();
        sb.AppendLine($"Psychic diagnosis of {target.LabelShortCap}:");

        if (discovered.Count > 0)
        {
            sb.AppendLine("Newly discovered:");
            foreach (var d in discovered)
                sb.AppendLine($"  - {d}");
        }
        else
        {
            sb.AppendLine("No hidden conditions found.");
        }

        // This counts visible conditions after discovery, so it includes the ones just revealed.
        int visibleCount = 0;
        foreach (var hediff in target.health.hediffSet.hediffs)
            if (hediff.Visible) visibleCount++;
        sb.AppendLine($"Total visible conditions: {visibleCount}");

        // Passing the target pawn attaches the message to it. TrimEnd drops the last line break
        // added by AppendLine.
        Messages.Message(
            sb.ToString().TrimEnd(),
            target,
            discovered.Count > 0
                ? MessageTypeDefOf.PositiveEvent
                : MessageTypeDefOf.NeutralEvent,
            historical: false);
    }
}
