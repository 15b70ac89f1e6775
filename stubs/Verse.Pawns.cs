// Stand-in for the game's pawns (Verse): health with hediffs and their comps, injuries, downing and
// death, needs, mental states, inspirations, relations, jobs, pather, corpses.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using RimWorld;
using Verse.AI;
using VEF.Abilities;

namespace Verse
{
    public class Pawn : ThingWithComps
    {
        public PawnKindDef kindDef;
        public string Name;
        public Pawn_HealthTracker health;
        public Pawn_NeedsTracker needs;
        public Pawn_MindState mindState;
        public Pawn_JobTracker jobs;
        public Pawn_PathFollower pather;
        public Pawn_RelationsTracker relations;
        public Pawn_PsychicEntropyTracker psychicEntropy;
        public Corpse Corpse;

        public RaceProperties RaceProps => def.race;
        public bool Dead => health.Dead;
        public bool Downed => health.Downed;
        public bool IsColonist => Faction != null && Faction == Faction.OfPlayer && RaceProps.Humanlike;
        public MentalState MentalState => mindState?.mentalStateHandler.CurState;
        public bool InMentalState => MentalState != null;
        public MentalStateDef MentalStateDef => MentalState?.def;
        public override string LabelShort => Name ?? kindDef?.label ?? base.LabelShort;

        public void InitTrackers()
        {
            health = new Pawn_HealthTracker(this);
            needs = new Pawn_NeedsTracker(this);
            mindState = new Pawn_MindState(this);
            jobs = new Pawn_JobTracker();
            pather = new Pawn_PathFollower(this);
            relations = new Pawn_RelationsTracker(this);
            if (RaceProps.Humanlike) psychicEntropy = new Pawn_PsychicEntropyTracker();
        }

        public bool HostileTo(Faction fac) => Faction != null && fac != null && Faction.HostileTo(fac);

        public void Notify_Teleported(bool endCurrentJob = true, bool resetTweenedPos = true)
        {
            if (endCurrentJob) jobs?.StopAll();
            pather?.ResetToCurrentPosition();
        }

        protected override void Tick()
        {
            base.Tick();
            if (Dead) return;
            needs?.NeedsTrackerTick();
            health.HealthTick();
        }

        /// <summary>Dies: a spawned pawn leaves a corpse on its cell that remembers the time of death.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Kill(DamageInfo? dinfo, Hediff exactCulprit = null)
        {
            if (Dead) { Log.Error($"Tried to kill already-dead pawn {this}."); return; }
            health.SetDead();
            jobs?.StopAll();
            mindState?.mentalStateHandler.Reset();
            Verse.AI.Group.LordUtility.GetLord(this)?.Notify_PawnLost(this, Verse.AI.Group.PawnLostCondition.Killed);
            if (!Spawned) return;
            var map = Map;
            var pos = Position;
            DeSpawn();
            Corpse = (Corpse)ThingMaker.MakeThing(DefDatabase<ThingDef>.GetNamed("Corpse"));
            Corpse.InnerPawn = this;
            Corpse.timeOfDeath = Find.TickManager.TicksGame;
            GenSpawn.Spawn(Corpse, pos, map);
        }

        /// <summary>
        /// Needs, mental state, inspiration, relations, jobs and the corpse link are not saved and
        /// start fresh after loading; the game saves these trackers.
        /// </summary>
        public override void ExposeData()
        {
            base.ExposeData();
            Scribe_Defs.Look(ref kindDef, "kindDef");
            Scribe_Values.Look(ref Name, "name");
            if (Scribe.mode == LoadSaveMode.LoadingVars) InitTrackers();
            health.ExposeData();
            if (psychicEntropy != null) Scribe_Values.Look(ref psychicEntropy.currentPsyfocus, "psyfocus");
        }
    }

    public class Corpse : ThingWithComps
    {
        public Pawn InnerPawn;
        public int timeOfDeath;
        public int Age { get => Find.TickManager.TicksGame - timeOfDeath; set => timeOfDeath = Find.TickManager.TicksGame - value; }
        public override string LabelShort => "corpse of " + InnerPawn?.LabelShort;
    }

    public static class ResurrectionUtility
    {
        public static bool TryResurrect(Pawn pawn)
        {
            if (!pawn.Dead) return false;
            pawn.health.Notify_Resurrected();
            var corpse = pawn.Corpse;
            pawn.Corpse = null;
            if (corpse != null && corpse.Spawned)
            {
                var map = corpse.Map;
                var pos = corpse.Position;
                corpse.Destroy();
                GenSpawn.Spawn(pawn, pos, map);
            }
            return true;
        }
    }

    public class BodyPartRecord
    {
        public string label;
    }

    public class Pawn_HealthTracker
    {
        private readonly Pawn pawn;
        public HediffSet hediffSet;
        private bool downed;
        private bool dead;
        public bool Downed => downed;
        public bool Dead => dead;

        public Pawn_HealthTracker(Pawn pawn) { this.pawn = pawn; hediffSet = new HediffSet(pawn); }

        private float InjurySeverity => hediffSet.hediffs.OfType<Hediff_Injury>().Sum(h => h.Severity);
        /// <summary>The lowest cap that a hediff's stage sets on Consciousness; 1 when none is set.</summary>
        private float ConsciousnessMax => hediffSet.hediffs.SelectMany(h => h.CurStage?.capMods ?? new List<PawnCapacityModifier>())
            .Where(m => m.capacity?.defName == "Consciousness").Select(m => m.setMax).DefaultIfEmpty(1f).Min();
        /// <summary>Downed by wounds, or when Consciousness is capped below the line where a pawn can stay awake.</summary>
        private bool ShouldBeDowned() => !dead && (InjurySeverity >= 50f * pawn.RaceProps.baseHealthScale || ConsciousnessMax < 0.3f);
        /// <summary>
        /// Death comes from summed injury severity alone; the game instead kills through lost vital
        /// parts, blood loss or failing vital capacities.
        /// </summary>
        private bool ShouldBeDead() => InjurySeverity >= 100f * pawn.RaceProps.baseHealthScale;

        public Hediff AddHediff(HediffDef def, BodyPartRecord part = null, DamageInfo? dinfo = null)
        {
            var h = HediffMaker.MakeHediff(def, pawn, part);
            AddHediff(h, part, dinfo);
            return h;
        }

        public void AddHediff(Hediff hediff, BodyPartRecord part, DamageInfo? dinfo)
        {
            if (part != null) hediff.Part = part;
            hediffSet.hediffs.Add(hediff);
            CheckForStateChange(dinfo, hediff);
        }

        public void RemoveHediff(Hediff hediff)
        {
            if (!hediffSet.hediffs.Remove(hediff)) return;
            Notify_HediffChanged(hediff);
        }

        /// <summary>Healing can only lift the downed state; it never downs or kills.</summary>
        public void Notify_HediffChanged(Hediff hediff)
        {
            if (downed && !dead && !ShouldBeDowned()) downed = false;
        }

        public void CheckForStateChange(DamageInfo? dinfo, Hediff hediff)
        {
            if (dead) return;
            if (ShouldBeDead()) { pawn.Kill(dinfo, hediff); return; }
            if (!downed && ShouldBeDowned()) MakeDowned(dinfo, hediff);
            else if (downed && !ShouldBeDowned()) downed = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void MakeDowned(DamageInfo? dinfo, Hediff hediff)
        {
            if (downed) return;
            downed = true;
            pawn.jobs?.StopAll();
            pawn.pather?.StopDead();
        }

        internal void SetDead() { dead = true; downed = false; }
        internal void Notify_Resurrected() { dead = false; downed = false; }

        public void HealthTick()
        {
            foreach (var h in hediffSet.hediffs.ToList())
            {
                if (dead || !hediffSet.hediffs.Contains(h)) continue;
                h.Tick();
                if (h.ShouldRemove) RemoveHediff(h);
            }
        }

        public void ExposeData()
        {
            Scribe_Values.Look(ref downed, "downed");
            Scribe_Values.Look(ref dead, "dead");
            Scribe_Collections.Look(ref hediffSet.hediffs, "hediffs", LookMode.Deep);
            if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                hediffSet.hediffs ??= new List<Hediff>();
                foreach (var h in hediffSet.hediffs) h.pawn = pawn;
            }
        }
    }

    public class HediffSet
    {
        public Pawn pawn;
        public List<Hediff> hediffs = new List<Hediff>();
        private readonly BodyPartRecord brain = new BodyPartRecord { label = "brain" };
        public HediffSet(Pawn pawn) { this.pawn = pawn; }
        public bool HasHediff(HediffDef def) => hediffs.Any(h => h.def == def);
        public Hediff GetFirstHediffOfDef(HediffDef def) => hediffs.FirstOrDefault(h => h.def == def);
        public BodyPartRecord GetBrain() => brain;
    }

    public static class HediffMaker
    {
        public static Hediff MakeHediff(HediffDef def, Pawn pawn, BodyPartRecord part = null)
        {
            var h = (Hediff)Activator.CreateInstance(def.hediffClass);
            h.def = def;
            h.pawn = pawn;
            h.Part = part;
            h.Severity = def.initialSeverity;
            h.PostMake();
            return h;
        }
    }

    public class Hediff : IExposable
    {
        public HediffDef def;
        public Pawn pawn;
        public BodyPartRecord Part;
        public int ageTicks;
        protected float severityInt;

        /// <summary>
        /// Clamped only at zero here; the game clamps severity between the def's minimum and
        /// maximum severity.
        /// </summary>
        public virtual float Severity { get => severityInt; set => severityInt = Math.Max(0f, value); }
        public virtual bool Visible => true;
        public string LabelCap => def.LabelCap;
        /// <summary>The stand-in's stages have no severity thresholds, so the first one always applies.</summary>
        public HediffStage CurStage => def.stages?.FirstOrDefault();
        public virtual float BleedRate => 0f;
        public bool Bleeding => BleedRate > 1E-05f;
        public virtual bool ShouldRemove => Severity <= 0f;
        public T TryGetComp<T>() where T : HediffComp => (this as HediffWithComps)?.comps.OfType<T>().FirstOrDefault();
        public bool IsPermanent() => TryGetComp<HediffComp_GetsPermanent>()?.isPermanent == true;
        public bool IsTended() => TryGetComp<HediffComp_TendDuration>()?.IsTended == true;

        public virtual void PostMake() { }
        public virtual void Tick() { ageTicks++; }

        public virtual void ExposeData()
        {
            Scribe_Defs.Look(ref def, "def");
            Scribe_Values.Look(ref severityInt, "severity");
            Scribe_Values.Look(ref ageTicks, "ageTicks");
        }
    }

    public class HediffWithComps : Hediff
    {
        public List<HediffComp> comps = new List<HediffComp>();

        public override bool Visible => comps.All(c => !c.CompDisallowVisible());
        public override bool ShouldRemove => comps.Any(c => c.CompShouldRemove) || base.ShouldRemove;

        private void InitializeComps()
        {
            comps = new List<HediffComp>();
            foreach (var p in def.comps ?? new List<HediffCompProperties>())
            {
                var c = (HediffComp)Activator.CreateInstance(p.compClass);
                c.props = p;
                c.parent = this;
                comps.Add(c);
            }
        }

        public override void PostMake()
        {
            InitializeComps();
            foreach (var c in comps) c.CompPostMake();
        }

        public override void Tick()
        {
            base.Tick();
            float severityAdjustment = 0f;
            foreach (var c in comps) c.CompPostTick(ref severityAdjustment);
            if (severityAdjustment != 0f) Severity += severityAdjustment;
        }

        public override void ExposeData()
        {
            base.ExposeData();
            if (Scribe.mode == LoadSaveMode.LoadingVars) InitializeComps();
            foreach (var c in comps) c.CompExposeData();
        }
    }

    public class Hediff_Injury : HediffWithComps
    {
        public override float BleedRate => IsTended() || IsPermanent() ? 0f : Severity * def.bleedRate;
        public void Heal(float amount)
        {
            Severity -= amount;
            pawn?.health.Notify_HediffChanged(this);
        }
    }

    public class Hediff_MissingPart : HediffWithComps
    {
        public override bool ShouldRemove => false;
    }

    public class HediffCompProperties
    {
        public Type compClass = typeof(HediffComp);
    }

    public class HediffComp
    {
        public HediffWithComps parent;
        public HediffCompProperties props;
        public Pawn Pawn => parent.pawn;
        public virtual bool CompShouldRemove => false;
        public virtual void CompPostMake() { }
        public virtual void CompPostTick(ref float severityAdjustment) { }
        public virtual void CompExposeData() { }
        public virtual bool CompDisallowVisible() => false;
    }

    public class HediffComp_TendDuration : HediffComp
    {
        private bool tended;
        public float tendQuality;
        public bool IsTended => tended;

        /// <summary>
        /// Once tended, a hediff stays tended for good here; in the game the tending wears off
        /// after its tend duration.
        /// </summary>
        public void CompTended(float quality, float maxQuality, int batchPosition = 0)
        {
            tended = true;
            tendQuality = Math.Min(quality, maxQuality);
        }

        public override void CompExposeData()
        {
            Scribe_Values.Look(ref tended, "tended");
            Scribe_Values.Look(ref tendQuality, "tendQuality");
        }
    }

    public class HediffComp_GetsPermanent : HediffComp
    {
        public bool isPermanent;
        public override void CompExposeData() => Scribe_Values.Look(ref isPermanent, "isPermanent");
    }

    public class HediffCompProperties_Disappears : HediffCompProperties
    {
        public int disappearsAfterTicks;
        public HediffCompProperties_Disappears() { compClass = typeof(HediffComp_Disappears); }
    }

    public class HediffComp_Disappears : HediffComp
    {
        public int ticksToDisappear;
        public override bool CompShouldRemove => ticksToDisappear <= 0;
        /// <summary>
        /// A fixed tick count here; the game draws it at random from a range.
        /// </summary>
        public override void CompPostMake() => ticksToDisappear = ((HediffCompProperties_Disappears)props).disappearsAfterTicks;
        public override void CompPostTick(ref float severityAdjustment) => ticksToDisappear--;
        public override void CompExposeData() => Scribe_Values.Look(ref ticksToDisappear, "ticksToDisappear");
    }

    public class Need
    {
        public NeedDef def;
        protected Pawn pawn;
        private float curLevel = 1f;
        public virtual float CurLevel { get => curLevel; set => curLevel = Math.Max(0f, Math.Min(1f, value)); }
        public virtual void NeedInterval() => CurLevel -= def.fallPerInterval;
        internal void Init(NeedDef def, Pawn pawn) { this.def = def; this.pawn = pawn; }
    }

    public class Need_Rest : Need { }

    public class Need_Mood : Need
    {
        public ThoughtHandler thoughts = new ThoughtHandler();
    }

    public class ThoughtHandler
    {
        public MemoryThoughtHandler memories = new MemoryThoughtHandler();
    }

    public class Thought_Memory
    {
        public ThoughtDef def;
        public int age;
        /// <summary>
        /// Always the first stage's mood effect; the game uses the memory's current stage.
        /// </summary>
        public float MoodOffset => def.stages?.FirstOrDefault()?.baseMoodEffect ?? 0f;
    }

    public class MemoryThoughtHandler
    {
        public readonly List<Thought_Memory> Memories = new List<Thought_Memory>();
        /// <summary>
        /// otherPawn is ignored and every call adds a new memory, while the game merges or limits
        /// repeated memories by the def's stack limit.
        /// </summary>
        public void TryGainMemory(ThoughtDef def, Pawn otherPawn = null) => Memories.Add(new Thought_Memory { def = def });
        public void MemoryInterval(int ticks)
        {
            foreach (var m in Memories) m.age += ticks;
            Memories.RemoveAll(m => m.age >= m.def.durationDays * 60000f);
        }
    }

    public class Pawn_NeedsTracker
    {
        private readonly Pawn pawn;
        public readonly List<Need> AllNeeds = new List<Need>();
        public Need_Rest rest;
        public Need_Mood mood;

        public Pawn_NeedsTracker(Pawn pawn)
        {
            this.pawn = pawn;
            foreach (var nd in DefDatabase<NeedDef>.AllDefs)
            {
                if (nd.defName == "Mood" && !pawn.RaceProps.Humanlike) continue;
                var need = (Need)Activator.CreateInstance(nd.needClass);
                need.Init(nd, pawn);
                AllNeeds.Add(need);
            }
            rest = AllNeeds.OfType<Need_Rest>().FirstOrDefault();
            mood = AllNeeds.OfType<Need_Mood>().FirstOrDefault();
        }

        public void NeedsTrackerTick()
        {
            if (!pawn.IsHashIntervalTick(150)) return;
            foreach (var n in AllNeeds) n.NeedInterval();
            mood?.thoughts.memories.MemoryInterval(150);
        }
    }

    public class MentalState
    {
        public MentalStateDef def;
        public Pawn pawn;
        public void RecoverFromState() => pawn.mindState.mentalStateHandler.Reset();
    }

    public class MentalStateHandler
    {
        private readonly Pawn pawn;
        public MentalState CurState { get; private set; }
        public MentalStateHandler(Pawn pawn) { this.pawn = pawn; }
        public bool TryStartMentalState(MentalStateDef def)
        {
            if (pawn.Dead || CurState != null) return false;
            CurState = new MentalState { def = def, pawn = pawn };
            return true;
        }
        public void Reset() => CurState = null;
    }

    public class Pawn_MindState
    {
        public MentalStateHandler mentalStateHandler;
        public InspirationHandler inspirationHandler;
        public Thing enemyTarget;
        public Pawn_MindState(Pawn pawn)
        {
            mentalStateHandler = new MentalStateHandler(pawn);
            if (pawn.RaceProps.Humanlike) inspirationHandler = new InspirationHandler(pawn);
        }
    }

    public class Pawn_RelationsTracker
    {
        private readonly Pawn pawn;
        public readonly List<DirectPawnRelation> DirectRelations = new List<DirectPawnRelation>();
        public Pawn_RelationsTracker(Pawn pawn) { this.pawn = pawn; }
        /// <summary>
        /// The relation is mirrored onto the other pawn for every def; in the game only reflexive
        /// relation defs add the reverse relation.
        /// </summary>
        public void AddDirectRelation(PawnRelationDef def, Pawn otherPawn)
        {
            DirectRelations.Add(new DirectPawnRelation { def = def, otherPawn = otherPawn });
            otherPawn.relations?.DirectRelations.Add(new DirectPawnRelation { def = def, otherPawn = pawn });
        }
    }

    public class DirectPawnRelation
    {
        public PawnRelationDef def;
        public Pawn otherPawn;
    }
}

namespace Verse.AI
{
    public class Job
    {
        public LocalTargetInfo targetA;
    }

    public class Pawn_JobTracker
    {
        public Job curJob;
        public void StartJob(Job job) => curJob = job;
        /// <summary>
        /// Only clears the job; the game also ends the running job properly and clears the job
        /// queue.
        /// </summary>
        public void StopAll(bool ifLayingKeepLaying = false, bool canReturnToPool = true) => curJob = null;
    }

    public struct LocalTargetInfo
    {
        private readonly IntVec3 cell;
        public Thing Thing { get; }
        public IntVec3 Cell => Thing?.Position ?? cell;
        public LocalTargetInfo(IntVec3 cell) { this.cell = cell; Thing = null; }
        public LocalTargetInfo(Thing thing) { cell = IntVec3.Invalid; Thing = thing; }
        public static implicit operator LocalTargetInfo(IntVec3 c) => new LocalTargetInfo(c);
    }

    /// <summary>Holds where a pawn is heading; walking itself is not simulated.</summary>
    public class Pawn_PathFollower
    {
        private readonly Pawn pawn;
        private bool moving;
        public IntVec3 nextCell;
        public LocalTargetInfo Destination { get; private set; }
        public bool Moving => moving;
        public Pawn_PathFollower(Pawn pawn) { this.pawn = pawn; }
        public void StartPath(LocalTargetInfo dest) { Destination = dest; moving = true; nextCell = pawn.Position; }
        public void StopDead() { moving = false; }
        public void ResetToCurrentPosition() => nextCell = pawn.Position;
    }
}
