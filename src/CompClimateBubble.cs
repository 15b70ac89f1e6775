/*
 * Building comp that, every 60 ticks, moves the temperature of each room within its radius toward
 * a target by a capped step, and gives its building a button that destroys it.
 */
using System.Collections.Generic;
using UnityEngine;
using Verse;

namespace UtilityPsycasts {
    public class CompProperties_ClimateBubble : CompProperties {
        public float targetTemp = 21f;
        public float tempPushPerTick = 0.01f;
        public float radius = 5.9f;
        public CompProperties_ClimateBubble() { compClass = typeof(CompClimateBubble); }
    }

    public class CompClimateBubble : ThingComp {
        public CompProperties_ClimateBubble Props => (CompProperties_ClimateBubble)props;
        private readonly HashSet<Room> _seen = new HashSet<Room>();

        public override void CompTick() {
            base.CompTick();
            if (parent.IsHashIntervalTick(60)) PushTemperature();
        }

        private void PushTemperature() {
            var map = parent.Map;
            if (map == null) return;
            _seen.Clear();
            foreach (var cell in GenRadial.RadialCellsAround(parent.Position, Props.radius, true)) {
                if (!cell.InBounds(map)) continue;
                var room = cell.GetRoom(map);
                // Many cells share one room; the set is cleared each pass and lets each non-null
                // room through once, so every room is adjusted a single time per pass.
                if (room == null || !_seen.Add(room)) continue;
                float diff = Props.targetTemp - room.Temperature;
                if (Mathf.Abs(diff) < 0.5f) continue;
                // The cap is the per-tick rate times 60. With defaults, a room at 30 with a target
                // of 21 gives diff -9, which is clamped to -0.6 and leaves the room at 29.4; a
                // room within 0.5 of the target is skipped.
                float push = Mathf.Clamp(diff, -Props.tempPushPerTick * 60f, Props.tempPushPerTick * 60f);
                // A room touching the map edge is not set directly; instead, a tenth of the step
                // is pushed as heat at the current cell.
                if (!room.TouchesMapEdge) room.Temperature += push;
                else GenTemperature.PushHeat(cell, map, push * 0.1f);
            }
        }

        private void DismissDome() { parent.Destroy(); }

        public override IEnumerable<Gizmo> CompGetGizmosExtra() {
            yield return new Command_Action {
                defaultLabel = "Dismiss ice dome",
                defaultDesc = "Remove the ice dome and restore normal temperature.",
                icon = SolidColorMaterials.SimpleSolidColorTexture(new Color(0.7f, 0.9f, 1f)),
                action = DismissDome
            };
        }
    }
}
