/*
 * Loads the mod's settings at construction and draws the settings panel from them. The constructor
 * stores the loaded object in the static Settings field. DoSettingsWindowContents is then called
 * repeatedly while the window is open; on each pass it draws a label and slider per setting inside
 * a scroll view and writes each slider's result straight back to that same object. Integer
 * settings pass through float sliders and are truncated. Each Min/Max pair is repaired after both
 * its sliders so Min does not exceed Max, and a reset button at the bottom restores the defaults.
 */
using UnityEngine;
using Verse;

namespace UtilityPsycasts
{
    /// <summary>
    /// Initialises the mod and renders the settings panel.
    /// </summary>
    public class UtilityPsycastsMod : Mod
    {
        /// <summary>
        /// Static so that other code can reach the settings without a Mod instance; it stays null
        /// until the game constructs this class.
        /// </summary>
        public static UtilityPsycastsSettings Settings;

        /// <summary>
        /// Scroll offset kept across passes; BeginScrollView reads and updates it by ref.
        /// </summary>
        private Vector2 _scrollPosition;
        /// <summary>
        /// Fixed height of the scrollable content. Rows drawn below 2400 pixels fall outside the
        /// view and cannot be scrolled to, so adding rows may mean raising this value.
        /// </summary>
        private const float SettingsHeight = 2400f;

        public UtilityPsycastsMod(ModContentPack content) : base(content)
        {
            // GetSettings loads the stored values, or builds fresh defaults when none exist, and
            // hands back the object this mod keeps for its settings.
            Settings = GetSettings<UtilityPsycastsSettings>();
        }

        public override string SettingsCategory()
        {
            // Name listed in the game's mod settings menu.
            return "Utility Psycasts";
        }

        public override void DoSettingsWindowContents(Rect inRect)
        {
            // 16 pixels come off the width to leave room for the vertical scrollbar, so the
            // sliders do not sit underneath it.
            Rect viewRect = new Rect(0f, 0f, inRect.width - 16f, SettingsHeight);
            Widgets.BeginScrollView(inRect, ref _scrollPosition, viewRect, true);

            Listing_Standard listing = new Listing_Standard();
            // The listing stacks each Label, Slider and Gap one below another inside viewRect, so
            // the draw order below is also the on-screen order.
            listing.Begin(viewRect);

            // s is the shared Settings object, not a copy, so each slider assignment changes the
            // live values that the game later saves.
            UtilityPsycastsSettings s = Settings;

            // Headers use Unity rich-text colour tags.
            listing.Label("<color=#55AAFF>━━━  Empathy Path  ━━━</color>");
            listing.GapLine();
            // Each label is drawn before its slider, so it shows the value held at the start of
            // this pass; a drag appears in the label on the next pass.
            listing.Label($"Wound Knit — heal pool: {s.woundKnitHealPool:F0} HP");
            s.woundKnitHealPool = listing.Slider(s.woundKnitHealPool, 5f, 100f);
            // P0 renders a fraction as a whole percentage: 0.10 shows as 10%.
            listing.Label($"Vital Renewal — passive min psyfocus: {s.vitalRenewalMinPsyfocus:P0}");
            s.vitalRenewalMinPsyfocus = listing.Slider(s.vitalRenewalMinPsyfocus, 0.01f, 0.50f);
            listing.Label($"Vital Renewal — full restore threshold: {s.vitalRenewalFullThreshold:P0}");
            s.vitalRenewalFullThreshold = listing.Slider(s.vitalRenewalFullThreshold, 0.50f, 1.00f);

            listing.Gap();
            listing.Label("<color=#55AAFF>━━━  Nature Path  ━━━</color>");
            listing.GapLine();
            listing.Label($"Harvest Bloom — growth boost: {s.harvestBloomGrowthBoost:P0}");
            s.harvestBloomGrowthBoost = listing.Slider(s.harvestBloomGrowthBoost, 0.05f, 1.00f);
            listing.Label($"Pack Passive — radius: {s.packPassiveRadius:F1}");
            s.packPassiveRadius = listing.Slider(s.packPassiveRadius, 3f, 20f);
            listing.Label($"Vine Trap — damage: {s.vineTrapDamage:F0}");
            s.vineTrapDamage = listing.Slider(s.vineTrapDamage, 5f, 100f);
            listing.Label($"Wild Summon — max combat power: {s.wildSummonMaxCombatPower:F0}");
            s.wildSummonMaxCombatPower = listing.Slider(s.wildSummonMaxCombatPower, 50f, 500f);
            listing.Label($"Wild Summon — budget: {s.wildSummonBudget:F0}");
            s.wildSummonBudget = listing.Slider(s.wildSummonBudget, 20f, 200f);
            listing.Label($"Wild Summon — max count: {s.wildSummonMaxCount}");
            // Slider works in floats and the cast truncates, so 9.99 stores 9, and the maximum of
            // 10 is reached only at the slider's end.
            s.wildSummonMaxCount = (int)listing.Slider(s.wildSummonMaxCount, 1f, 10f);
            listing.Label($"Fertile Ground — radius: {s.fertileGroundRadius:F1}");
            s.fertileGroundRadius = listing.Slider(s.fertileGroundRadius, 1f, 10f);
            listing.Label($"Verdant Wall — max length: {s.verdantWallMaxLength} segments");
            // Verdant wall length is truncated the same way, on a slider from 3 to 20.
            s.verdantWallMaxLength = (int)listing.Slider(s.verdantWallMaxLength, 3f, 20f);
            listing.Label($"Verdant Wall — duration: {s.verdantWallDurationHours:F0} hours");
            s.verdantWallDurationHours = listing.Slider(s.verdantWallDurationHours, 1f, 48f);

            listing.Gap();
            listing.Label("<color=#55AAFF>━━━  Artificer Path  ━━━</color>");
            listing.GapLine();

            // ── Fabricate multiplier ──────────────────────────────────────────
            listing.Label("Fabricate — materials spawned per cast");
            listing.Label($"  Min: {s.fabricateCountMin}  /  Max: {s.fabricateCountMax}");
            // Both sliders use 1–8. The check after them lowers Min to Max when Min is higher, so
            // Min 6 with Max 3 becomes 3; Max is never raised.
            s.fabricateCountMin = (int)listing.Slider(s.fabricateCountMin, 1f, 8f);
            s.fabricateCountMax = (int)listing.Slider(s.fabricateCountMax, 1f, 8f);
            if (s.fabricateCountMin > s.fabricateCountMax) s.fabricateCountMin = s.fabricateCountMax;

            // ── Fabricate — Steel ─────────────────────────────────────────────
            listing.Label("<color=#AAAAAA>Fabricate — Steel</color>");
            listing.Label($"  Min: {s.fabricateSteelMin}  /  Max: {s.fabricateSteelMax}");
            s.fabricateSteelMin = (int)listing.Slider(s.fabricateSteelMin, 1f, 200f);
            s.fabricateSteelMax = (int)listing.Slider(s.fabricateSteelMax, 1f, 200f);
            // Same repair for each material: dragging Max below Min pulls Min down with it on the
            // same pass.
            if (s.fabricateSteelMin > s.fabricateSteelMax) s.fabricateSteelMin = s.fabricateSteelMax;

            // ── Fabricate — Silver ────────────────────────────────────────────
            listing.Label("<color=#C0C0C0>Fabricate — Silver</color>");
            listing.Label($"  Min: {s.fabricateSilverMin}  /  Max: {s.fabricateSilverMax}");
            s.fabricateSilverMin = (int)listing.Slider(s.fabricateSilverMin, 1f, 150f);
            s.fabricateSilverMax = (int)listing.Slider(s.fabricateSilverMax, 1f, 150f);
            if (s.fabricateSilverMin > s.fabricateSilverMax) s.fabricateSilverMin = s.fabricateSilverMax;

            // ── Fabricate — Gold ──────────────────────────────────────────────
            listing.Label("<color=#FFD700>Fabricate — Gold</color>");
            listing.Label($"  Min: {s.fabricateGoldMin}  /  Max: {s.fabricateGoldMax}");
            s.fabricateGoldMin = (int)listing.Slider(s.fabricateGoldMin, 1f, 100f);
            s.fabricateGoldMax = (int)listing.Slider(s.fabricateGoldMax, 1f, 100f);
            if (s.fabricateGoldMin > s.fabricateGoldMax) s.fabricateGoldMin = s.fabricateGoldMax;

            // ── Fabricate — Plasteel ──────────────────────────────────────────
            listing.Label("<color=#88DDFF>Fabricate — Plasteel</color>");
            listing.Label($"  Min: {s.fabricatePlasteelMin}  /  Max: {s.fabricatePlasteelMax}");
            s.fabricatePlasteelMin = (int)listing.Slider(s.fabricatePlasteelMin, 1f, 100f);
            s.fabricatePlasteelMax = (int)listing.Slider(s.fabricatePlasteelMax, 1f, 100f);
            if (s.fabricatePlasteelMin > s.fabricatePlasteelMax) s.fabricatePlasteelMin = s.fabricatePlasteelMax;

            // ── Fabricate — Uranium ───────────────────────────────────────────
            listing.Label("<color=#AAFFAA>Fabricate — Uranium</color>");
            listing.Label($"  Min: {s.fabricateUraniumMin}  /  Max: {s.fabricateUraniumMax}");
            s.fabricateUraniumMin = (int)listing.Slider(s.fabricateUraniumMin, 1f, 80f);
            s.fabricateUraniumMax = (int)listing.Slider(s.fabricateUraniumMax, 1f, 80f);
            if (s.fabricateUraniumMin > s.fabricateUraniumMax) s.fabricateUraniumMin = s.fabricateUraniumMax;

            // ── Fabricate — Industrial Components ────────────────────────────
            listing.Label("Fabricate — Industrial Components");
            listing.Label($"  Min: {s.fabricateCompMin}  /  Max: {s.fabricateCompMax}");
            s.fabricateCompMin = (int)listing.Slider(s.fabricateCompMin, 1f, 50f);
            s.fabricateCompMax = (int)listing.Slider(s.fabricateCompMax, 1f, 50f);
            if (s.fabricateCompMin > s.fabricateCompMax) s.fabricateCompMin = s.fabricateCompMax;

            // ── Fabricate — Spacer Components ────────────────────────────────
            listing.Label("Fabricate — Spacer Components");
            // Chance is shown as chance × 100 with no decimals, so 0.25 reads 25%. The chance
            // slider is drawn after the Min/Max repair and is independent of it.
            listing.Label($"  Min: {s.fabricateSpacerMin}  /  Max: {s.fabricateSpacerMax}  |  Spawn chance: {s.fabricateSpacerChance * 100f:F0}%");
            s.fabricateSpacerMin    = (int)listing.Slider(s.fabricateSpacerMin, 1f, 20f);
            s.fabricateSpacerMax    = (int)listing.Slider(s.fabricateSpacerMax, 1f, 20f);
            if (s.fabricateSpacerMin > s.fabricateSpacerMax) s.fabricateSpacerMin = s.fabricateSpacerMax;
            s.fabricateSpacerChance = listing.Slider(s.fabricateSpacerChance, 0f, 1f);

            // ── Fabricate — Jade ──────────────────────────────────────────────
            listing.Label("<color=#88FF99>Fabricate — Jade</color>");
            listing.Label($"  Min: {s.fabricateJadeMin}  /  Max: {s.fabricateJadeMax}");
            s.fabricateJadeMin = (int)listing.Slider(s.fabricateJadeMin, 1f, 40f);
            s.fabricateJadeMax = (int)listing.Slider(s.fabricateJadeMax, 1f, 40f);
            if (s.fabricateJadeMin > s.fabricateJadeMax) s.fabricateJadeMin = s.fabricateJadeMax;

            // ── Fabricate — Devilstrand ───────────────────────────────────────
            listing.Label("<color=#AA88FF>Fabricate — Devilstrand</color>");
            listing.Label($"  Min: {s.fabricateDevilstrandMin}  /  Max: {s.fabricateDevilstrandMax}");
            s.fabricateDevilstrandMin = (int)listing.Slider(s.fabricateDevilstrandMin, 1f, 40f);
            s.fabricateDevilstrandMax = (int)listing.Slider(s.fabricateDevilstrandMax, 1f, 40f);
            if (s.fabricateDevilstrandMin > s.fabricateDevilstrandMax) s.fabricateDevilstrandMin = s.fabricateDevilstrandMax;

            // ── Fabricate — Hyperweave ────────────────────────────────────────
            listing.Label("<color=#88EEFF>Fabricate — Hyperweave</color>");
            listing.Label($"  Min: {s.fabricateHyperweaveMin}  /  Max: {s.fabricateHyperweaveMax}");
            s.fabricateHyperweaveMin = (int)listing.Slider(s.fabricateHyperweaveMin, 1f, 15f);
            s.fabricateHyperweaveMax = (int)listing.Slider(s.fabricateHyperweaveMax, 1f, 15f);
            if (s.fabricateHyperweaveMin > s.fabricateHyperweaveMax) s.fabricateHyperweaveMin = s.fabricateHyperweaveMax;

            // ── Fabricate — Chemfuel ──────────────────────────────────────────
            listing.Label("<color=#FFAA55>Fabricate — Chemfuel</color>");
            listing.Label($"  Min: {s.fabricateChemfuelMin}  /  Max: {s.fabricateChemfuelMax}");
            s.fabricateChemfuelMin = (int)listing.Slider(s.fabricateChemfuelMin, 1f, 150f);
            s.fabricateChemfuelMax = (int)listing.Slider(s.fabricateChemfuelMax, 1f, 150f);
            if (s.fabricateChemfuelMin > s.fabricateChemfuelMax) s.fabricateChemfuelMin = s.fabricateChemfuelMax;

            // ── Fabricate — Neutroamine ───────────────────────────────────────
            listing.Label("<color=#FF99CC>Fabricate — Neutroamine</color>");
            listing.Label($"  Min: {s.fabricateNeutroamineMin}  /  Max: {s.fabricateNeutroamineMax}");
            s.fabricateNeutroamineMin = (int)listing.Slider(s.fabricateNeutroamineMin, 1f, 50f);
            s.fabricateNeutroamineMax = (int)listing.Slider(s.fabricateNeutroamineMax, 1f, 50f);
            if (s.fabricateNeutroamineMin > s.fabricateNeutroamineMax) s.fabricateNeutroamineMin = s.fabricateNeutroamineMax;

            // ── Fabricate — Glitterworld Medicine ─────────────────────────────
            listing.Label("<color=#FFDDAA>Fabricate — Glitterworld Medicine (chance-based)</color>");
            listing.Label($"  Min: {s.fabricateGlitterworldMin}  /  Max: {s.fabricateGlitterworldMax}  |  Spawn chance: {s.fabricateGlitterworldChance * 100f:F0}%");
            s.fabricateGlitterworldMin    = (int)listing.Slider(s.fabricateGlitterworldMin, 1f, 10f);
            s.fabricateGlitterworldMax    = (int)listing.Slider(s.fabricateGlitterworldMax, 1f, 10f);
            if (s.fabricateGlitterworldMin > s.fabricateGlitterworldMax) s.fabricateGlitterworldMin = s.fabricateGlitterworldMax;
            // Medicine chance is capped at 0.5, half the range of the spacer chance.
            s.fabricateGlitterworldChance = listing.Slider(s.fabricateGlitterworldChance, 0f, 0.5f);

            // ── Other Artificer abilities ─────────────────────────────────────
            listing.Label($"Overclock — duration: {s.overclockDurationDays:F1} days");
            // Duration and factor sliders store floats without truncation; labels show one
            // decimal, so 1.26 days reads 1.3.
            s.overclockDurationDays = listing.Slider(s.overclockDurationDays, 0.5f, 5f);
            listing.Label($"Overclock — speed factor: {s.overclockSpeedFactor:F1}x");
            s.overclockSpeedFactor = listing.Slider(s.overclockSpeedFactor, 1.5f, 5f);
            // F3 shows three decimals over the 0–0.01 range, so the default 0.001 reads 0.001 and
            // values below 0.0005 read 0.000.
            listing.Label($"Assemble — psyfocus per blueprint: {s.assemblePsyfocusPerBlueprint:F3}");
            s.assemblePsyfocusPerBlueprint = listing.Slider(s.assemblePsyfocusPerBlueprint, 0f, 0.01f);
            listing.Label($"Mechanical Aptitude — duration: {s.mechanicalAptitudeDurationDays:F1} days");
            s.mechanicalAptitudeDurationDays = listing.Slider(s.mechanicalAptitudeDurationDays, 0.5f, 7f);
            listing.Label($"Structural Reinforce — duration: {s.structuralReinforceDurationDays:F1} days");
            s.structuralReinforceDurationDays = listing.Slider(s.structuralReinforceDurationDays, 0.5f, 5f);

            listing.Gap();

            // ButtonText is true only on the pass where the button is clicked. Every slider has
            // already been drawn by then, so the panel shows the defaults on the next pass.
            if (listing.ButtonText("Reset to Defaults"))
                s.ResetToDefaults();

            // The listing is closed before the scroll view, the reverse of the order they were
            // opened in; swapping the two would unbalance Unity's GUI groups.
            listing.End();
            Widgets.EndScrollView();
        }
    }
}
