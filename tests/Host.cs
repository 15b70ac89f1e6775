// Test helpers: load the mod folder through the stand-in host once, and start small games in it.
using System;
using System.IO;
using System.Linq;
using RimWorld;
using RimWorld.Planet;
using UtilityPsycasts;
using VEF.Abilities;
using Verse;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Host
{
    /// <summary>
    /// The mod's root folder: the nearest folder at or above the test binaries that holds
    /// About/About.xml.
    /// </summary>
    public static readonly string Root;
    public static readonly UtilityPsycastsMod Mod;

    static Host()
    {
        var dir = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "About", "About.xml"))) dir = Path.GetDirectoryName(dir);
        Root = dir;
        // Each test run gets its own new temp config folder, so settings written by the mod stay
        // out of any shared config.
        LoadedModManager.ConfigFolder = Path.Combine(Path.GetTempPath(), "up-tests-" + Guid.NewGuid().ToString("N"));
        // Single throws unless loading the root yields exactly one mod.
        Mod = (UtilityPsycastsMod)LoadedModManager.LoadMod(Root, typeof(UtilityPsycastsMod).Assembly).Single();
    }

    public static UtilityPsycastsSettings S => UtilityPsycastsMod.Settings;

    /// <summary>A new game with one map, default settings and cleared output.</summary>
    public static Map NewGame(int size = 30)
    {
        _ = Mod;
        // Fresh settings each game, so changes made by one test do not leak into the next.
        UtilityPsycastsMod.Settings = new UtilityPsycastsSettings();
        Messages.Received.Clear();
        MoteMaker.Thrown.Clear();
        // A fixed seed makes random outcomes repeat from run to run for the same steps.
        Rand.Seed = 7;
        var game = new Game();
        game.InitNewGame(size);
        return game.maps[0];
    }

    /// <summary>
    /// First throws if no faction has this name, so the new game must create one named Pirates (and
    /// Outlanders below).
    /// </summary>
    public static Faction Hostile => Find.FactionManager.AllFactions.First(f => f.name == "Pirates");
    public static Faction Neutral => Find.FactionManager.AllFactions.First(f => f.name == "Outlanders");

    public static Pawn Spawn(string kind, Faction faction, Map map, int x, int z)
    {
        var p = PawnGenerator.GeneratePawn(DefDatabase<PawnKindDef>.GetNamed(kind), faction);
        GenSpawn.Spawn(p, new IntVec3(x, 0, z), map);
        return p;
    }

    /// <summary>A colonist psycaster who knows the given abilities and has the given psyfocus.</summary>
    public static Pawn Caster(Map map, int x = 10, int z = 10, float psyfocus = 1f, params string[] abilities)
    {
        var p = Spawn("Colonist", Faction.OfPlayer, map, x, z);
        p.Name = "Caster";
        // Each named ability is taught before psyfocus is set, and GetNamed requires every name to
        // be a loaded AbilityDef.
        foreach (var a in abilities) p.GetComp<CompAbilities>().GiveAbility(DefDatabase<AbilityDef>.GetNamed(a));
        p.psychicEntropy.SetInitialPsyfocusLevel(psyfocus);
        return p;
    }

    public static Ability Ability(Pawn p, string defName)
    {
        var comp = p.GetComp<CompAbilities>();
        // The ability is given before the lookup, so this also works for a pawn that has not
        // learned it; the first learned ability with that defName is returned.
        comp.GiveAbility(DefDatabase<AbilityDef>.GetNamed(defName));
        return comp.LearnedAbilities.First(a => a.def.defName == defName);
    }

    /// <summary>
    /// Both overloads go through Ability, so casting also teaches the ability if the caster lacked
    /// it.
    /// </summary>
    public static void Cast(Pawn caster, string ability, Thing target) => Ability(caster, ability).Cast(new GlobalTargetInfo(target));
    public static void Cast(Pawn caster, string ability, int x, int z) => Ability(caster, ability).Cast(new GlobalTargetInfo(new IntVec3(x, 0, z), caster.Map));

    public static Thing Make(string def, Map map, int x, int z, string stuff = null) =>
        GenSpawn.Spawn(ThingMaker.MakeThing(Td(def), stuff == null ? null : Td(stuff)), C(x, z), map);

    public static Hediff_Injury Injure(Pawn p, float severity, bool permanent = false)
    {
        var h = (Hediff_Injury)HediffMaker.MakeHediff(Hd("Cut"), p);
        h.Severity = severity;
        // The Cut hediff must carry a HediffComp_GetsPermanent, or TryGetComp gives null here.
        h.TryGetComp<HediffComp_GetsPermanent>().isPermanent = permanent;
        p.health.AddHediff(h, null, null);
        return h;
    }

    /// <summary>Saves the current game to a file and loads it back.</summary>
    public static Game Reload()
    {
        // A unique file name in the temp folder keeps saves from different calls apart.
        var path = Path.Combine(Path.GetTempPath(), "up-save-" + Guid.NewGuid().ToString("N") + ".xml");
        GameDataSaveLoader.SaveGame(path);
        // The save file is deleted whether loading succeeds or throws.
        try { return GameDataSaveLoader.LoadGame(path); } finally { File.Delete(path); }
    }

    public static ThingDef Td(string name) => DefDatabase<ThingDef>.GetNamed(name);
    public static HediffDef Hd(string name) => DefDatabase<HediffDef>.GetNamed(name);
    /// <summary>
    /// Matches any part of any message received since the last NewGame cleared the list; Mote below
    /// needs the exact text.
    /// </summary>
    public static bool Said(string fragment) => Messages.Received.Any(m => m.text.Contains(fragment));
    public static bool Mote(string text) => MoteMaker.Thrown.Any(m => m.text == text);
    public static void Tick(int n) => Find.TickManager.DoTicks(n);
    public static IntVec3 C(int x, int z) => new IntVec3(x, 0, z);
}
