// Stand-in for the game's things (Verse): Thing, ThingWithComps and comps, buildings, plants,
// ThingMaker, GenSpawn, damage and its results.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using RimWorld;
using UnityEngine;

namespace Verse
{
    public class CompProperties
    {
        public Type compClass = typeof(ThingComp);
    }

    public class ThingComp
    {
        public ThingWithComps parent;
        public CompProperties props;
        public virtual void Initialize(CompProperties props) { this.props = props; }
        public virtual void CompTick() { }
        public virtual void PostSpawnSetup(bool respawningAfterLoad) { }
        public virtual void PostExposeData() { }
        public virtual IEnumerable<Gizmo> CompGetGizmosExtra() { yield break; }
    }

    public class Thing : IExposable, ILoadReferenceable
    {
        public ThingDef def;
        public int thingIDNumber = -1;
        public int stackCount = 1;
        private IntVec3 positionInt = IntVec3.Invalid;
        private Map mapInt;
        private Faction factionInt;
        private ThingDef stuffInt;
        private int hitPointsInt;
        private bool destroyed;
        public Rot4 Rotation;

        public IntVec3 Position
        {
            get => positionInt;
            set
            {
                if (value == positionInt) return;
                if (Spawned) { mapInt.Notify_ThingRemoved(this); positionInt = value; mapInt.Notify_ThingAdded(this); }
                else positionInt = value;
            }
        }
        public Map Map => mapInt;
        public bool Spawned => mapInt != null;
        public bool Destroyed => destroyed;
        public Faction Faction => factionInt;
        public ThingDef Stuff => stuffInt;
        public int HitPoints { get => hitPointsInt; set => hitPointsInt = value; }
        public int MaxHitPoints => def.maxHitPoints;
        public Vector3 DrawPos => positionInt.ToVector3Shifted();
        public virtual string LabelShort => def.label ?? def.defName;
        public string LabelShortCap => LabelShort.Length == 0 ? LabelShort : char.ToUpper(LabelShort[0]) + LabelShort.Substring(1);

        public void SetStuffDirect(ThingDef stuff) => stuffInt = stuff;
        public virtual void SetFaction(Faction newFaction, Pawn recruiter = null) => factionInt = newFaction;
        public virtual void PostMake() { if (def.useHitPoints) hitPointsInt = MaxHitPoints; }
        public bool IsHashIntervalTick(int interval) => (Find.TickManager.TicksGame + thingIDNumber) % interval == 0;
        public T TryGetComp<T>() where T : ThingComp => (this as ThingWithComps)?.GetComp<T>();
        public string GetUniqueLoadID() => "Thing_" + def.defName + thingIDNumber;

        public virtual void SpawnSetup(Map map, bool respawningAfterLoad)
        {
            mapInt = map;
            map.Notify_ThingAdded(this);
        }

        public virtual void DeSpawn(DestroyMode mode = DestroyMode.Vanish)
        {
            if (!Spawned) return;
            mapInt.Notify_ThingRemoved(this);
            mapInt = null;
        }

        public virtual void Destroy(DestroyMode mode = DestroyMode.Vanish)
        {
            // A thing that is already destroyed is skipped without any message here, whereas
            // RimWorld logs an error when asked to destroy a thing twice.
            if (destroyed) return;
            if (Spawned) DeSpawn(mode);
            destroyed = true;
        }

        /// <summary>The in-bounds cells under the thing: a size of (w, h) reaches from -(w-1)/2 to +w/2 on
        /// each axis around its position.</summary>
        internal IEnumerable<IntVec3> OccupiedCells(Map map)
        {
            for (int dz = -(def.size.z - 1) / 2; dz <= def.size.z / 2; dz++)
                for (int dx = -(def.size.x - 1) / 2; dx <= def.size.x / 2; dx++)
                {
                    var c = positionInt + new IntVec3(dx, 0, dz);
                    if (c.InBounds(map)) yield return c;
                }
        }

        public void DoTick() => Tick();
        protected virtual void Tick() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DamageWorker.DamageResult TakeDamage(DamageInfo dinfo)
        {
            if (destroyed || dinfo.Amount <= 0f) return new DamageWorker.DamageResult();
            return dinfo.Def.Worker.Apply(dinfo, this);
        }

        public virtual void ExposeData()
        {
            Scribe_Defs.Look(ref def, "def");
            Scribe_Values.Look(ref thingIDNumber, "id", -1);
            Scribe_Values.Look(ref positionInt, "pos", IntVec3.Invalid);
            Scribe_Values.Look(ref stackCount, "stackCount", 1);
            Scribe_Values.Look(ref hitPointsInt, "health", -1);
            Scribe_Defs.Look(ref stuffInt, "stuff");
            Scribe_References.Look(ref factionInt, "faction");
            if (Scribe.mode == LoadSaveMode.LoadingVars) ThingIDMaker.Notify_Loaded(thingIDNumber);
        }

        public override string ToString() => def.defName + thingIDNumber;
    }

    public class ThingWithComps : Thing
    {
        private List<ThingComp> comps;
        public List<ThingComp> AllComps => comps ??= new List<ThingComp>();

        public T GetComp<T>() where T : ThingComp
        {
            if (comps != null) foreach (var c in comps) if (c is T t) return t;
            return null;
        }

        public void InitializeComps()
        {
            comps = new List<ThingComp>();
            foreach (var p in def.comps ?? new List<CompProperties>())
            {
                var c = (ThingComp)Activator.CreateInstance(p.compClass);
                c.parent = this;
                comps.Add(c);
                c.Initialize(p);
            }
        }

        public override void PostMake() { base.PostMake(); InitializeComps(); }

        public override void SpawnSetup(Map map, bool respawningAfterLoad)
        {
            base.SpawnSetup(map, respawningAfterLoad);
            foreach (var c in AllComps.ToList()) c.PostSpawnSetup(respawningAfterLoad);
        }

        protected override void Tick()
        {
            foreach (var c in AllComps.ToList()) { if (Destroyed) return; c.CompTick(); }
        }

        public IEnumerable<Gizmo> GetGizmos() => AllComps.SelectMany(c => c.CompGetGizmosExtra());

        public override void ExposeData()
        {
            base.ExposeData();
            if (Scribe.mode == LoadSaveMode.LoadingVars) InitializeComps();
            foreach (var c in AllComps) c.PostExposeData();
        }
    }

    public class Building : ThingWithComps { }

    public class Plant : ThingWithComps
    {
        private float growthInt = 0.15f;
        public virtual float Growth { get => growthInt; set => growthInt = Mathf.Clamp(value, 0f, 1f); }
        public override void ExposeData() { base.ExposeData(); Scribe_Values.Look(ref growthInt, "growth"); }
    }

    public static class ThingIDMaker
    {
        private static int next = 1;
        public static int NextID() => next++;
        internal static void Notify_Loaded(int id) { if (id >= next) next = id + 1; }
    }

    public static class ThingMaker
    {
        public static Thing MakeThing(ThingDef def, ThingDef stuff = null)
        {
            var t = (Thing)Activator.CreateInstance(def.thingClass);
            t.def = def;
            t.SetStuffDirect(stuff);
            t.thingIDNumber = ThingIDMaker.NextID();
            t.PostMake();
            return t;
        }
    }

    public static class GenStuff
    {
        public static ThingDef DefaultStuffFor(BuildableDef bd) =>
            bd is ThingDef td && td.MadeFromStuff
                ? DefDatabase<ThingDef>.AllDefs.FirstOrDefault(d => d.stuffCategory != null && td.stuffCategories.Contains(d.stuffCategory))
                : null;
    }

    public static class GenSpawn
    {
        public static Thing Spawn(Thing newThing, IntVec3 loc, Map map, WipeMode wipeMode = WipeMode.Vanish) =>
            Spawn(newThing, loc, map, Rot4.North, wipeMode);

        /// <summary>Spawns at loc; a building wipes the buildings, blueprints, frames and plants already there.</summary>
        public static Thing Spawn(Thing newThing, IntVec3 loc, Map map, Rot4 rot, WipeMode wipeMode = WipeMode.Vanish, bool respawningAfterLoad = false)
        {
            if (!loc.InBounds(map)) { Log.Error($"Tried to spawn {newThing} out of bounds at {loc}."); return null; }
            if (newThing.Spawned) newThing.DeSpawn();
            if (!respawningAfterLoad && IsBuildingLike(newThing))
                foreach (var old in loc.GetThingList(map).Where(t => t != newThing && (IsBuildingLike(t) || t is Plant)).ToList())
                    old.Destroy(wipeMode == WipeMode.FullRefund ? DestroyMode.Refund : DestroyMode.Vanish);
            newThing.Rotation = rot;
            newThing.Position = loc;
            newThing.SpawnSetup(map, respawningAfterLoad);
            return newThing;
        }

        private static bool IsBuildingLike(Thing t) => t.def.building != null || t.def.entityDefToBuild != null;
    }

    public struct DamageInfo
    {
        public DamageDef Def { get; }
        public float Amount { get; }
        public Thing Instigator { get; }
        public DamageInfo(DamageDef def, float amount, float armorPenetration = 0f, float angle = -1f, Thing instigator = null)
        {
            Def = def; Amount = amount; Instigator = instigator;
        }
    }

    public class DamageWorker
    {
        public class DamageResult
        {
            public float totalDamageDealt;
            public List<Hediff> hediffs = new List<Hediff>();
        }

        /// <summary>A pawn gets an injury of the damage's hediff and may be downed or killed; another
        /// thing loses hit points and is destroyed at zero.</summary>
        public virtual DamageResult Apply(DamageInfo dinfo, Thing victim)
        {
            var result = new DamageResult { totalDamageDealt = dinfo.Amount };
            if (victim is Pawn pawn)
            {
                if (pawn.Dead) return new DamageResult();
                // The injury gets no body part and takes the full damage amount as its severity,
                // whereas RimWorld's injury worker picks a body part for it.
                var injury = HediffMaker.MakeHediff(dinfo.Def.hediff, pawn);
                injury.Severity = dinfo.Amount;
                result.hediffs.Add(injury);
                pawn.health.AddHediff(injury, null, dinfo);
            }
            else if (victim.def.useHitPoints)
            {
                victim.HitPoints -= Mathf.RoundToInt(dinfo.Amount);
                if (victim.HitPoints <= 0) victim.Destroy(DestroyMode.KillFinalize);
            }
            return result;
        }
    }
}
