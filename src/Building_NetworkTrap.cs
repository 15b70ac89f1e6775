/*
 * Every 30 ticks, moves hostile-faction pawns and manhunting animals standing on the trap's cell
 * to the cell of the portal paired through its CompRootPortal. Each moved pawn is notified of the
 * teleport. Nothing happens while there is no paired portal or it is destroyed. The tick counter
 * is saved, so the 30-tick cadence carries across a reload.
 */
using RimWorld;
using Verse;

namespace UtilityPsycasts
{
    public class Building_NetworkTrap : Building
    {
        private int _tick;
        private CompRootPortal _portalComp;

        private static bool IsValidTarget(Pawn p)
        {
            if (p.Faction != null && p.Faction.HostileTo(Faction.OfPlayer))
                return true;
            if (p.RaceProps.Animal && p.InMentalState && p.MentalStateDef == MentalStateDefOf.Manhunter)
                return true;
            return false;
        }

        public override void SpawnSetup(Map map, bool respawningAfterLoad)
        {
            base.SpawnSetup(map, respawningAfterLoad);
            // Cached once at spawn, so Tick does not look up the comp on every call.
            _portalComp = GetComp<CompRootPortal>();
        }

        protected override void Tick()
        {
            base.Tick();
            if (++_tick < 30) return;
            _tick = 0;

            var linked = _portalComp?.PairedPortal;
            if (linked == null || linked.Destroyed) return;

            var things = Position.GetThingList(Map);
            // Walks backwards because setting Position moves the pawn out of this cell's thing
            // list during the loop.
            for (int i = things.Count - 1; i >= 0; i--)
            {
                if (!(things[i] is Pawn pawn) || !IsValidTarget(pawn)) continue;
                pawn.Position = linked.Position;
                pawn.pather.ResetToCurrentPosition();
                pawn.Notify_Teleported(false, true);
                if (pawn.Map != null)
                    MoteMaker.ThrowText(linked.Position.ToVector3Shifted(), pawn.Map, "Trapped!", 4f);
            }
        }

        public override void ExposeData()
        {
            base.ExposeData();
            Scribe_Values.Look(ref _tick, "_tick");
        }
    }
}
