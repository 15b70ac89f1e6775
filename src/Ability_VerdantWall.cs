/*
 * Spawns a line of UP_ThornWall things centred on the target cell, running perpendicular to the
 * direction from caster to target. Cells that are out of bounds, unwalkable or hold a player-owned
 * building are skipped. The count of spawned segments is reported.
 */
using RimWorld;
using RimWorld.Planet;
using VEF.Abilities;
using Verse;
using UnityEngine;

namespace UtilityPsycasts
{
    public class Ability_VerdantWall : Ability
    {
        public override void Cast(params GlobalTargetInfo[] targets)
        {
            base.Cast(targets);

            var map = pawn.Map;
            if (map == null) return;

            var target = targets[0].Cell;
            var origin = pawn.Position;

            int dx = target.x - origin.x;
            // Negating dz makes the offset (dz, dx) below the caster-to-target vector turned a
            // quarter turn, which is the direction the wall runs along.
            int dz = -(target.z - origin.z);
            float len = Mathf.Sqrt(dx * dx + dz * dz);
            // Targeting the caster's own cell gives no direction, so this fallback makes the wall
            // run along the x axis.
            if (len < 0.5f) { dz = 1; dx = 0; len = 1f; }

            var thornThingDef = DefDatabase<ThingDef>.GetNamedSilentFail("UP_ThornWall");
            if (thornThingDef == null) return;

            // Offsets run from -halfLen to halfLen, so a maximum length of 7 gives halfLen 3 and
            // seven cells.
            int halfLen = UtilityPsycastsMod.Settings.verdantWallMaxLength / 2;
            int placed = 0;
            for (int i = -halfLen; i <= halfLen; i++)
            {
                // Example: caster at (10,10) and target at (10,15) give dx 0, dz -5 and len 5, so
                // x = 10 - i, stepping from 13 down to 7 at z 15.
                var cell = new IntVec3(
                    target.x + Mathf.RoundToInt(dz * i / len),
                    0,
                    target.z + Mathf.RoundToInt(dx * i / len));

                if (!cell.InBounds(map)) continue;

                bool occupied = false;
                foreach (var thing in cell.GetThingList(map))
                {
                    if (thing is Building && thing.Faction == Faction.OfPlayer) { occupied = true; break; }
                }
                if (occupied) continue;
                if (!cell.Walkable(map)) continue;

                var wall = ThingMaker.MakeThing(thornThingDef);
                GenSpawn.Spawn(wall, cell, map);
                placed++;
            }

            if (placed > 0)
                Messages.Message($"{placed} thorn wall segment{(placed == 1 ? "" : "s")} erupted.", MessageTypeDefOf.NeutralEvent, false);
        }
    }
}
