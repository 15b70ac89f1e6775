// Plays the game's part for the mod: loads the mod folder (the repo root's Defs and the built
// assembly), constructs the mod, runs its startup classes, starts a game with one map and one
// colonist psycaster, casts the named ability at the given cell, ticks, and prints what happened.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using RimWorld;
using RimWorld.Planet;
using UnityEngine;
using VEF.Abilities;
using Verse;

// Stands in for the game when running the mod. It walks up from the build output to the mod folder
// and loads its defs and assembly through LoadedModManager.LoadMod. It then either prints each
// mod's settings-window rows or casts one ability. For a cast it starts a new game, spawns one
// player colonist that holds every ability at full psyfocus, casts the named ability at the given
// cell and runs 120 ticks. It then prints the things added and removed, changed terrain, the
// caster's hediffs and psyfocus. Exit code 0 means success, 1 a missing mod folder and 2 bad
// input.
var root = AppContext.BaseDirectory;
while (root != null && !File.Exists(Path.Combine(root, "About", "About.xml"))) root = Path.GetDirectoryName(root);
if (root == null) { Console.Error.WriteLine("Mod folder (About/About.xml) not found."); return 1; }

var mods = LoadedModManager.LoadMod(root, Assembly.Load("UtilityPsycasts"));

if (args.Length == 1 && args[0] == "settings")
{
    foreach (var mod in mods)
    {
        Console.WriteLine($"== {mod.SettingsCategory()} ==");
        mod.DoSettingsWindowContents(new Rect(0f, 0f, 600f, 800f));
        Widgets.Rows.ForEach(Console.WriteLine);
    }
    return 0;
}
// The cast mode needs exactly three arguments, and both coordinates must parse as integers;
// anything else falls through to the usage text.
if (args.Length != 3 || !int.TryParse(args[1], out int x) || !int.TryParse(args[2], out int z))
{
    Console.Error.WriteLine("usage: <AbilityDefName> <x> <z>   |   settings");
    return 2;
}
var abilityDef = DefDatabase<AbilityDef>.GetNamedSilentFail(args[0]);
if (abilityDef == null)
{
    Console.Error.WriteLine($"No ability {args[0]}. Abilities: {string.Join(", ", DefDatabase<AbilityDef>.AllDefs.Select(d => d.defName))}");
    return 2;
}

var game = new Game();
game.InitNewGame(40);
var map = game.maps[0];
var caster = PawnGenerator.GeneratePawn(DefDatabase<PawnKindDef>.GetNamed("Colonist"), Faction.OfPlayer);
caster.Name = "Mira";
// Every loaded ability is given, so the First lookup below always finds abilityDef.
foreach (var def in DefDatabase<AbilityDef>.AllDefs) caster.GetComp<CompAbilities>().GiveAbility(def);
caster.psychicEntropy.SetInitialPsyfocusLevel(1f);
GenSpawn.Spawn(caster, new IntVec3(20, 0, 20), map);

var cell = new IntVec3(x, 0, z);
if (!cell.InBounds(map)) { Console.Error.WriteLine($"Cell {cell} is outside the 40x40 map."); return 2; }
// These snapshots are copies taken before the cast, so the later comparisons print only what the
// cast and the ticks changed.
var before = map.listerThings.ToList();
var terrainBefore = map.AllCells.ToDictionary(c => c, c => map.terrainGrid.TerrainAt(c));
// A pawn on the cell wins over any other thing there: a colonist standing on an item is targeted
// as the pawn. An empty cell is targeted by position and map.
var thing = cell.GetThingList(map).OrderBy(t => t is Pawn ? 0 : 1).FirstOrDefault();
var target = thing != null ? new GlobalTargetInfo(thing) : new GlobalTargetInfo(cell, map);
var ability = caster.GetComp<CompAbilities>().LearnedAbilities.First(a => a.def == abilityDef);

Console.WriteLine($"{caster.LabelShortCap} casts {abilityDef.label} at {cell}{(thing != null ? " on " + thing.LabelShort : "")}; psyfocus {caster.psychicEntropy.CurrentPsyfocus:P0}.");
ability.Cast(target);
// Effects that happen in Tick, such as traps, only show after ticks are run.
game.tickManager.DoTicks(120);

foreach (var t in map.listerThings.Except(before)) Console.WriteLine($"+ {t.LabelShort} at {t.Position}{(t.stackCount > 1 ? " x" + t.stackCount : "")}");
foreach (var t in before.Except(map.listerThings)) Console.WriteLine($"- {t.LabelShort} from {t.Position}");
foreach (var kv in terrainBefore.Where(kv => map.terrainGrid.TerrainAt(kv.Key) != kv.Value))
    Console.WriteLine($"~ {kv.Key}: {kv.Value.label} -> {map.terrainGrid.TerrainAt(kv.Key).label}");
foreach (var h in caster.health.hediffSet.hediffs) Console.WriteLine($"{caster.LabelShortCap} has {h.LabelCap}");
Console.WriteLine($"{caster.LabelShortCap}'s psyfocus is now {caster.psychicEntropy.CurrentPsyfocus:P0}.");
return 0;
