/*
 * Scans every in-bounds cell within the ability radius around the target for resources and marks
 * each hit with a long-lived diamond mote. It then reports the counts for each kind in one
 * message. A cell counts at most once: first from a mineable building on it whose yield is not a
 * chunk, otherwise from the deep-drill base resource under it. Counts are keyed by the yielded
 * thing's label, or its defName when it has no label.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RimWorld;
using RimWorld.Planet;
using VEF.Abilities;
using Verse;

namespace UtilityPsycasts
{
    public class Ability_StoneSpeak : Ability
    {
        public override void Cast(params GlobalTargetInfo[] targets)
        {
            base.Cast(targets);

            var map = pawn.Map;
            if (map == null) return;

            var center = targets[0].Cell;
            float radius = GetRadiusForPawn();
            // A radius of zero or less from GetRadiusForPawn falls back to 15.9 cells.
            if (radius <= 0f) radius = 15.9f;

            var found = new Dictionary<string, int>();
            int total = 0;

            foreach (var cell in GenRadial.RadialCellsAround(center, radius, true))
            {
                if (!cell.InBounds(map)) continue;

                // done marks a cell already counted from a building, so the deep-drill lookup
                // below is skipped for that cell.
                bool done = false;

                foreach (Thing t in cell.GetThingList(map))
                {
                    if (t.def.building?.mineableThing == null) continue;

                    var mt = t.def.building.mineableThing;
                    // Yields in the Chunks or StoneChunks categories are skipped, so only
                    // non-chunk resources count.
                    if (mt.thingCategories?.Any(c => c.defName == "Chunks" || c.defName == "StoneChunks") == true)
                        continue;

                    MoteMaker.ThrowText(cell.ToVector3Shifted(), map, "◆", 120f);

                    string key = mt.label ?? mt.defName;
                    // Increments the count for this label, starting at 1 for a new label; a label
                    // seen on three cells ends at 3.
                    found[key] = found.TryGetValue(key, out int n) ? n + 1 : 1;
                    total++;
                    done = true;
                    break;
                }

                if (!done)
                {
                    var baseRes = DeepDrillUtility.GetBaseResource(map, cell);
                    if (baseRes != null && baseRes.thingCategories?.Any(c =>
                            c.defName == "Chunks" || c.defName == "StoneChunks") != true)
                    {
                        MoteMaker.ThrowText(cell.ToVector3Shifted(), map, "◆", 120f);

                        string key = baseRes.label ?? baseRes.defName;
                        found[key] = found.TryGetValue(key, out int n) ? n + 1 : 1;
                        total++;
                    }
                }
            }

            if (total == 0)
            {
                Messages.Message("No ore deposits found in range.", MessageTypeDefOf.NeutralEvent, false);
                return;
            }

            // Builds text such as "Ore revealed (3 deposits): 2× A, 1× B", using the singular
            // "deposit" when total is 1.
            var sb = new StringBuilder($"Ore revealed ({total} deposit{(total == 1 ? "" : "s")}): ");
            bool first = true;
            foreach (var kv in found)
            {
                if (!first) sb.Append(", ");
                sb.Append($"{kv.Value}× {kv.Key}");
                first = false;
            }
            Messages.Message(sb.ToString(), MessageTypeDefOf.NeutralEvent, false);
        }
    }
}
