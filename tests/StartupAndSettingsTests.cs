/*
 * Tests that the mod's defs, patches, game components and settings fit together inside a host
 * game. Each test starts from Host, with either a new game or a new mod instance, and checks the
 * results through the def database, Harmony, the stubbed settings widgets and the settings file on
 * disk. The settings tests share the static UtilityPsycastsMod.Settings and one file path. Each of
 * them therefore deletes the file it writes, so the next test does not load it.
 */
using System.IO;
using System.Linq;
using HarmonyLib;
using RimWorld;
using UnityEngine;
using UtilityPsycasts;
using VEF.Abilities;
using Verse;

public class StartupAndSettingsTests
{
    [Fact]
    public void EveryDefNameTheCodeAsksForResolves()
    {
        Host.NewGame();
        var abilities = DefDatabase<AbilityDef>.AllDefs.Where(d => d.defName.StartsWith("UP_")).ToList();
        Assert.Equal(26, abilities.Count);
        var caster = Host.Caster(Find.CurrentMap);
        foreach (var def in abilities)
        {
            // A def named "UP_X" must be backed by the class UtilityPsycasts.Ability_X.
            // Substring(3) strips the three-character "UP_" prefix.
            Assert.Equal("UtilityPsycasts.Ability_" + def.defName.Substring(3), def.abilityClass.FullName);
            Assert.IsType(def.abilityClass, Host.Ability(caster, def.defName));
            Assert.True(def.psyfocusCost > 0f);
        }
        foreach (var h in new[] { "UP_WoundKnitPassive", "UP_VitalRenewalHealing", "UP_VitalRenewalExhausted", "UP_MechanicalAptitude", "UP_MassCalm", "UP_WildTruce", "UP_VineTrapped", "UP_SporeSleep" })
            Assert.NotEmpty(((HediffWithComps)caster.health.AddHediff(Host.Hd(h))).comps);
        Assert.NotNull(DefDatabase<ThoughtDef>.GetNamedSilentFail("UP_SoulLift"));
        Assert.NotNull(DefDatabase<ThoughtDef>.GetNamedSilentFail("UP_PsychicCalm"));
        Assert.IsType<Building_VineTrap>(ThingMaker.MakeThing(DefDatabase<ThingDef>.GetNamed("UP_VineTrap")));
        Assert.NotNull(((ThingWithComps)ThingMaker.MakeThing(DefDatabase<ThingDef>.GetNamed("UP_ThornWall"))).GetComp<CompVerdantWall>());
        Assert.NotNull(((ThingWithComps)ThingMaker.MakeThing(DefDatabase<ThingDef>.GetNamed("UP_RootPortal"))).GetComp<CompRootPortal>());
        Assert.NotNull(((ThingWithComps)ThingMaker.MakeThing(DefDatabase<ThingDef>.GetNamed("UP_NetworkTrap"))).GetComp<CompRootPortal>());
        Assert.NotNull(DefDatabase<ThingDef>.GetNamedSilentFail("UP_NetworkTrapExit"));
        Assert.NotNull(((ThingWithComps)ThingMaker.MakeThing(DefDatabase<ThingDef>.GetNamed("UP_IceDome"))).GetComp<CompClimateBubble>());
        // Def resolution problems show up only in the log, so any line starting with "[Error]"
        // fails the test.
        Assert.DoesNotContain(Log.Lines, l => l.StartsWith("[Error]"));
    }

    [Fact]
    public void StartupAppliesEveryPatchAndANewGameGetsEachComponentOnce()
    {
        Host.NewGame();
        var game = Current.Game;
        Assert.Equal(9, Harmony.GetAllPatchedMethods().Count());
        // FinalizeInit runs after NewGame, and exactly one of each component is expected
        // afterwards. This checks that finalizing does not add a second copy.
        game.FinalizeInit();
        Assert.Single(game.components.OfType<GameComponent_WoundKnitPassive>());
        Assert.Single(game.components.OfType<GameComponent_PsycastMastery>());
    }

    [Fact]
    public void PanelEditsAreTruncatedRepairedSavedAndReloaded()
    {
        var mod = new UtilityPsycastsMod(Host.Mod.Content);
        Assert.Equal("Utility Psycasts", mod.SettingsCategory());
        // SliderInput is keyed by slider index in draw order. The next draw returns these values
        // from those sliders.
        Widgets.SliderInput[0] = 55.5f;   // wound knit heal pool
        Widgets.SliderInput[8] = 7.9f;    // wild summon max count (int)
        Widgets.SliderInput[14] = 60f;    // steel min
        // The max is dragged to 40, below the min of 60. The asserts below expect the draw to
        // repair this to min 40 and max 40.
        Widgets.SliderInput[15] = 40f;    // steel max, dragged below min
        mod.DoSettingsWindowContents(new Rect(0f, 0f, 600f, 800f));
        Widgets.SliderInput.Clear();
        // The row still reads the default 20 HP. This shows the labels are built from the value
        // before this draw's slider input was applied.
        Assert.Contains("Wound Knit — heal pool: 20 HP", Widgets.Rows);
        Assert.Contains("[button Reset to Defaults]", Widgets.Rows);
        mod.WriteSettings();

        // A second instance reloads the file written by WriteSettings. That is how the asserts see
        // the saved values: 7.9 truncated to 7, and the range repaired to 40–40.
        var again = new UtilityPsycastsMod(Host.Mod.Content);
        var s = UtilityPsycastsMod.Settings;
        Assert.Equal(55.5f, s.woundKnitHealPool);
        Assert.Equal(7, s.wildSummonMaxCount);
        Assert.Equal(40, s.fabricateSteelMin);
        Assert.Equal(40, s.fabricateSteelMax);

        Widgets.ClickedButtons.Add("Reset to Defaults");
        again.DoSettingsWindowContents(new Rect(0f, 0f, 600f, 800f));
        Widgets.ClickedButtons.Clear();
        Assert.Equal(20f, s.woundKnitHealPool);
        Assert.Equal(35, s.fabricateSteelMin);
        // The file is removed so later tests start from defaults.
        File.Delete(LoadedModManager.SettingsFilePath(Host.Mod.Content, nameof(UtilityPsycastsSettings)));
    }

    [Fact]
    public void ASettingsFileMissingKeysLoadsTheirDefaults()
    {
        var path = LoadedModManager.SettingsFilePath(Host.Mod.Content, nameof(UtilityPsycastsSettings));
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        // Only vineTrapDamage is present, so every other field must fall back to its default on
        // load.
        File.WriteAllText(path, "<SettingsBlock><ModSettings Class=\"UtilityPsycasts.UtilityPsycastsSettings\"><vineTrapDamage>42</vineTrapDamage></ModSettings></SettingsBlock>");
        new UtilityPsycastsMod(Host.Mod.Content);
        // The file is deleted before asserting, so a failing assert leaves nothing behind.
        File.Delete(path);
        Assert.Equal(42f, UtilityPsycastsMod.Settings.vineTrapDamage);
        Assert.Equal(20f, UtilityPsycastsMod.Settings.woundKnitHealPool);
        Assert.Equal(3, UtilityPsycastsMod.Settings.fabricateCountMax);
    }
}
