/*
 * Pairs portal buildings and moves player pawns between them. CompRootPortal stores the saved
 * reference to the paired building. Link sets only this side, so each portal needs its own call
 * for two-way travel. Every 30 ticks, Building_RootPortal moves any moving player pawn on its cell
 * whose destination is closer to the paired portal than to this one.
 */
using RimWorld;
using Verse;

namespace UtilityPsycasts
{
    public class CompProperties_RootPortal : CompProperties
    {
        public CompProperties_RootPortal()
        {
            compClass = typeof(CompRootPortal);
        }
    }

    public class CompRootPortal : ThingComp
    {
        public Building PairedPortal;

        public void Link(Building other)
        {
            PairedPortal = other;
        }

        public override void PostExposeData()
        {
            // Scribe_References saves the pairing as a reference to the other building rather than
            // a copy of it.
            Scribe_References.Look(ref PairedPortal, "pairedPortal");
        }
    }

    public class Building_RootPortal : Building
    {
        private int _tick;
        private CompRootPortal _portalComp;

        public override void SpawnSetup(Map map, bool respawningAfterLoad)
        {
            base.SpawnSetup(map, respawningAfterLoad);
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
            for (int i = things.Count - 1; i >= 0; i--)
            {
                if (!(things[i] is Pawn pawn)) continue;
                if (pawn.Faction != Faction.OfPlayer) continue;
                if (!pawn.pather.Moving) continue;

                var dest = pawn.pather.Destination.Cell;
                // Only a strictly closer destination teleports. With this portal at (0,0), the
                // pair at (50,0) and a destination of (45,0), 5 < 45, so the pawn moves; equal
                // distances stay.
                if (dest.DistanceTo(linked.Position) >= dest.DistanceTo(Position)) continue;

                pawn.Position = linked.Position;
                pawn.pather.ResetToCurrentPosition();
                pawn.Notify_Teleported(false, true);
                if (pawn.Map != null)
                    MoteMaker.ThrowText(linked.Position.ToVector3Shifted(), pawn.Map, "↯", 3f);
            }
        }

        public override void ExposeData()
        {
            base.ExposeData();
            Scribe_Values.Look(ref _tick, "_tick");
        }
    }
}
