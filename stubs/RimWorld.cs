// Stand-in for the game's content types (RimWorld, RimWorld.Planet, Verse.AI.Group): factions, DefOfs,
// stats, traps, blueprints and frames, psyfocus, inspirations, world pawns and caravans, lords.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using RimWorld.Planet;
using Verse;
using Verse.AI.Group;

namespace RimWorld
{
    [AttributeUsage(AttributeTargets.Class)]
    public class DefOf : Attribute { }

    public class MessageTypeDef : Def { }
    public class PawnRelationDef : Def { }
    public class FleshTypeDef : Def { }
    public class InspirationDef : Def { }

    /// <summary>
    /// A ThoughtStage here holds only a label and a mood effect. The game's stages carry many more
    /// fields.
    /// </summary>
    public class ThoughtStage
    {
        public string label;
        public float baseMoodEffect;
    }

    public class ThoughtDef : Def
    {
        public float durationDays = 1f;
        public List<ThoughtStage> stages;
    }

    [DefOf] public static class MessageTypeDefOf { public static MessageTypeDef RejectInput, PositiveEvent, NeutralEvent, NegativeEvent; }
    [DefOf] public static class PawnRelationDefOf { public static PawnRelationDef Bond; }
    [DefOf] public static class MentalStateDefOf { public static MentalStateDef Manhunter, Berserk; }
    [DefOf] public static class DamageDefOf { public static DamageDef Cut, Stab; }
    [DefOf] public static class FleshTypeDefOf { public static FleshTypeDef Normal, Insectoid; }

    public static class GenDate
    {
        public const int TicksPerDay = 60000;
    }

    public class Faction : ILoadReferenceable, IExposable
    {
        public string name;
        public bool isPlayer;
        public int loadID;
        private List<Faction> hostileTo = new List<Faction>();

        public static Faction OfPlayer => Find.FactionManager?.OfPlayer;
        public bool HostileTo(Faction other) => other != null && other != this && (hostileTo.Contains(other) || other.hostileTo.Contains(this));
        public void SetHostileTo(Faction other) { if (!hostileTo.Contains(other)) hostileTo.Add(other); }
        public string GetUniqueLoadID() => "Faction_" + loadID;

        public void ExposeData()
        {
            Scribe_Values.Look(ref name, "name");
            Scribe_Values.Look(ref isPlayer, "isPlayer");
            Scribe_Values.Look(ref loadID, "loadID");
            Scribe_Collections.Look(ref hostileTo, "hostileTo", LookMode.Reference);
            hostileTo ??= new List<Faction>();
        }
    }

    public class FactionManager
    {
        public List<Faction> AllFactions = new List<Faction>();
        public Faction OfPlayer => AllFactions.FirstOrDefault(f => f.isPlayer);
        public Faction Add(Faction f) { f.loadID = AllFactions.Count; AllFactions.Add(f); return f; }
    }

    public class Pawn_PsychicEntropyTracker
    {
        internal float currentPsyfocus;
        public float CurrentPsyfocus => currentPsyfocus;
        public void OffsetPsyfocusDirectly(float offset) => currentPsyfocus = Math.Max(0f, Math.Min(1f, currentPsyfocus + offset));
        public void SetInitialPsyfocusLevel(float level) => currentPsyfocus = Math.Max(0f, Math.Min(1f, level));
    }

    public class InspirationHandler
    {
        private readonly Pawn pawn;
        public InspirationDef CurStateDef { get; private set; }
        public bool Inspired => CurStateDef != null;
        public InspirationHandler(Pawn pawn) { this.pawn = pawn; }

        /// <summary>Fails when already inspired, or when the pawn is dead, downed or in a mental state.</summary>
        public bool TryStartInspiration(InspirationDef def, string reason = null, bool sendLetter = true)
        {
            // reason and sendLetter are ignored here, and no letter is ever sent. The game also
            // asks the inspiration def's worker whether the inspiration can occur.
            if (Inspired || pawn.Dead || pawn.Downed || pawn.InMentalState) return false;
            CurStateDef = def;
            return true;
        }
    }

    public class HediffComp_Discoverable : HediffComp
    {
        private bool discovered;
        public override bool CompDisallowVisible() => !discovered;
        public override void CompExposeData() => Scribe_Values.Look(ref discovered, "discovered");
    }

    public class StatDef : Def
    {
        public float defaultBaseValue = 1f;
        private StatWorker worker;
        public StatWorker Worker
        {
            get
            {
                if (worker == null) { worker = new StatWorker(); worker.InitSetStat(this); }
                return worker;
            }
        }
    }

    public struct StatRequest
    {
        public Thing Thing { get; private set; }
        public static StatRequest For(Thing thing) => new StatRequest { Thing = thing };
    }

    public class StatWorker
    {
        protected StatDef stat;
        public void InitSetStat(StatDef newStat) => stat = newStat;
        /// <summary>
        /// Every thing gets the stat's defaultBaseValue here, whatever the request. The game reads
        /// the thing's stat bases and applies stat parts, offsets and clamping.
        /// </summary>
        public float GetValue(StatRequest req, bool applyPostProcess = true) => GetValueUnfinalized(req, applyPostProcess);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual float GetValueUnfinalized(StatRequest req, bool applyPostProcess = true) => stat.defaultBaseValue;
    }

    public static class StatExtension
    {
        public static float GetStatValue(this Thing thing, StatDef stat, bool applyPostProcess = true) =>
            stat.Worker.GetValue(StatRequest.For(thing), applyPostProcess);
    }

    /// <summary>A trap springs on each pawn that steps onto it and doesn't know of it.</summary>
    public abstract class Building_Trap : Building
    {
        private List<Pawn> touchingPawns = new List<Pawn>();

        protected override void Tick()
        {
            base.Tick();
            if (!Spawned) return;
            var here = Position.GetThingList(Map).OfType<Pawn>().ToList();
            foreach (var p in here.Where(p => !touchingPawns.Contains(p)).ToList())
            {
                touchingPawns.Add(p);
                // The trap springs on every pawn that does not know of it. The game instead rolls
                // a spring chance for the pawn.
                if (!p.Dead && !KnowsOfTrap(p)) Spring(p);
            }
            touchingPawns.RemoveAll(p => !here.Contains(p));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual bool KnowsOfTrap(Pawn p) => p != null && p.Faction != null && p.Faction == Faction;

        public void Spring(Pawn p) => SpringSub(p);
        protected abstract void SpringSub(Pawn p);
    }

    public class Blueprint : ThingWithComps { }
    public class Blueprint_Build : Blueprint { }
    public class Frame : Building { }

    public static class GenConstruct
    {
        public static Blueprint_Build PlaceBlueprintForBuild(BuildableDef sourceDef, IntVec3 center, Map map, Rot4 rotation, Faction faction, ThingDef stuff)
        {
            var bp = (Blueprint_Build)ThingMaker.MakeThing(sourceDef.blueprintDef, stuff);
            bp.SetFaction(faction);
            return (Blueprint_Build)GenSpawn.Spawn(bp, center, map, rotation);
        }
    }

    public static class DeepDrillUtility
    {
        public static ThingDef GetBaseResource(Map map, IntVec3 cell) => map.deepResourceGrid.ThingDefAt(cell);
    }

    public static class PawnGenerator
    {
        public static Pawn GeneratePawn(PawnKindDef kindDef, Faction faction = null)
        {
            // Only the race thing is made, with its kind, trackers and faction set. The game also
            // generates a name, age, health, backstory and gear.
            var pawn = (Pawn)ThingMaker.MakeThing(kindDef.race);
            pawn.kindDef = kindDef;
            pawn.InitTrackers();
            pawn.SetFaction(faction);
            return pawn;
        }
    }
}

namespace RimWorld.Planet
{
    public struct GlobalTargetInfo
    {
        private readonly IntVec3 cell;
        private readonly Map map;
        public Thing Thing { get; }
        public IntVec3 Cell => Thing?.Position ?? cell;
        public Map Map => Thing?.Map ?? map;
        public bool HasThing => Thing != null;
        public GlobalTargetInfo(Thing thing) { Thing = thing; cell = IntVec3.Invalid; map = null; }
        public GlobalTargetInfo(IntVec3 cell, Map map) { Thing = null; this.cell = cell; this.map = map; }
        public static implicit operator GlobalTargetInfo(Thing t) => new GlobalTargetInfo(t);
    }

    public class World
    {
        public FactionManager factionManager = new FactionManager();
        public WorldPawns worldPawns = new WorldPawns();
        public WorldObjectsHolder worldObjects = new WorldObjectsHolder();
    }

    public class WorldPawns
    {
        public readonly List<Pawn> pawns = new List<Pawn>();
        public IEnumerable<Pawn> AllPawnsAlive => pawns.Where(p => !p.Dead);
    }

    public class Caravan
    {
        public Faction faction;
        public readonly List<Pawn> pawns = new List<Pawn>();
        public bool IsPlayerControlled => faction != null && faction == Faction.OfPlayer;
        public List<Pawn> PawnsListForReading => pawns;
    }

    public class WorldObjectsHolder
    {
        public readonly List<Caravan> Caravans = new List<Caravan>();
    }
}

namespace Verse.AI.Group
{
    public enum PawnLostCondition { Undefined, Killed, LeftVoluntarily }

    public class Lord
    {
        public readonly List<Pawn> ownedPawns = new List<Pawn>();
        public void AddPawn(Pawn p) => ownedPawns.Add(p);
        /// <summary>
        /// The condition is ignored, and the pawn is only removed from the list. The game also
        /// notifies the lord's toils and triggers.
        /// </summary>
        public void Notify_PawnLost(Pawn pawn, PawnLostCondition cond) => ownedPawns.Remove(pawn);
    }

    public class LordManager
    {
        public readonly List<Lord> lords = new List<Lord>();
    }

    public static class LordUtility
    {
        public static Lord GetLord(this Pawn p) => p.Map?.lordManager.lords.FirstOrDefault(l => l.ownedPawns.Contains(p));
    }
}
