/*
 * Holds the mod's tunable ability values as public fields with defaults, and the settings panel
 * reads and writes them directly. ExposeData saves and loads each field under a string key,
 * falling back to a default when the key is missing, and ResetToDefaults assigns the defaults back
 * in memory. Each default is written in three places: the field initialiser, the ExposeData call
 * and ResetToDefaults. All three must match, or a fresh install, a load with a missing key and a
 * reset will give different values. This class checks no ranges and no Min ≤ Max order; the panel
 * applies those.
 */
using Verse;

namespace UtilityPsycasts
{
    /// <summary>
    /// Persisted settings for the Utility Psycasts mod.
    /// </summary>
    public class UtilityPsycastsSettings : ModSettings
    {
        // ── Empathy path ──────────────────────────────────────────────────────
        public float woundKnitHealPool          = 20f;
        /// <summary>
        /// Stored as a fraction; the panel limits it to 0.01–0.50 and shows it as a whole
        /// percentage, so 0.10 reads 10%.
        /// </summary>
        public float vitalRenewalMinPsyfocus    = 0.10f;
        /// <summary>
        /// Also a fraction, limited by the panel to 0.50–1.00.
        /// </summary>
        public float vitalRenewalFullThreshold  = 0.80f;

        // ── Nature path ───────────────────────────────────────────────────────
        public float harvestBloomGrowthBoost    = 0.30f;
        /// <summary>
        /// The panel offers 3–20 for this radius and 1–10 for fertileGroundRadius, both shown to
        /// one decimal.
        /// </summary>
        public float packPassiveRadius          = 7.9f;
        public float vineTrapDamage             = 15f;
        public float wildSummonMaxCombatPower   = 250f;
        public float wildSummonBudget           = 60f;
        /// <summary>
        /// Integer settings such as this one and verdantWallMaxLength are edited through float
        /// sliders and truncated, so a slider value of 4.9 stores 4.
        /// </summary>
        public int   wildSummonMaxCount         = 5;
        public float fertileGroundRadius        = 3.9f;
        public int   verdantWallMaxLength       = 10;
        public float verdantWallDurationHours   = 12f;

        // ── Artificer path — Fabricate ranges ─────────────────────────────────
        public int   fabricateSteelMin     = 35;
        /// <summary>
        /// Each material has a Min and Max pair. The panel keeps Min ≤ Max by lowering Min, but
        /// nothing in this class checks the pair, so code that sets these fields directly has to
        /// keep that order itself.
        /// </summary>
        public int   fabricateSteelMax     = 80;
        public int   fabricateSilverMin    = 20;
        public int   fabricateSilverMax    = 45;
        public int   fabricateGoldMin      = 8;
        public int   fabricateGoldMax      = 20;
        public int   fabricatePlasteelMin  = 6;
        public int   fabricatePlasteelMax  = 16;
        public int   fabricateUraniumMin   = 4;
        public int   fabricateUraniumMax   = 12;
        public int   fabricateCompMin      = 3;
        public int   fabricateCompMax      = 8;
        public int   fabricateSpacerMin    = 1;
        public int   fabricateSpacerMax    = 2;
        /// <summary>
        /// Probability from 0 to 1 as set by the panel, shown as a whole percentage, so 0.25 reads
        /// 25%.
        /// </summary>
        public float fabricateSpacerChance = 0.25f;

        // ── Artificer path — Fabricate multiplier ─────────────────────────────
        public int fabricateCountMin = 2;
        /// <summary>
        /// The panel gives both ends a range of 1–8 and lowers Min to Max when Min is higher.
        /// </summary>
        public int fabricateCountMax = 3;

        // ── Artificer path — weapon & resource materials ──────────────────────
        public int fabricateJadeMin         = 5;
        /// <summary>
        /// These pairs get the same Min ≤ Max repair in the panel, with ranges that differ per
        /// material, from 1–15 for hyperweave to 1–150 for chemfuel.
        /// </summary>
        public int fabricateJadeMax         = 15;
        public int fabricateDevilstrandMin  = 5;
        public int fabricateDevilstrandMax  = 12;
        public int fabricateHyperweaveMin   = 1;
        public int fabricateHyperweaveMax   = 4;
        public int fabricateChemfuelMin     = 20;
        public int fabricateChemfuelMax     = 50;
        public int fabricateNeutroamineMin  = 5;
        public int fabricateNeutroamineMax  = 15;

        // ── Artificer path — Fabricate Glitterworld Medicine (chance-based) ───
        public int   fabricateGlitterworldMin    = 1;
        public int   fabricateGlitterworldMax    = 2;
        /// <summary>
        /// The panel caps this chance at 0.5 rather than 1, unlike fabricateSpacerChance.
        /// </summary>
        public float fabricateGlitterworldChance = 0.05f;

        // ── Artificer path — Overclock ────────────────────────────────────────
        public float overclockDurationDays   = 1f;
        /// <summary>
        /// Panel range 1.5–5, displayed with one decimal and an x suffix.
        /// </summary>
        public float overclockSpeedFactor    = 2f;

        // ── Artificer path — Assemble ─────────────────────────────────────────
        public float assemblePsyfocusPerBlueprint = 0.001f;
        /// <summary>
        /// Day-based durations are fractional floats; the panel range is 0.5–7 for this one and
        /// 0.5–5 for overclockDurationDays and structuralReinforceDurationDays.
        /// </summary>
        public float mechanicalAptitudeDurationDays = 2f;
        public float structuralReinforceDurationDays = 1f;

        /// <summary>
        /// Called for both saving and loading. The key strings are what gets stored, so renaming a
        /// key drops a player's saved value, and the default applies on the next load.
        /// </summary>
        public override void ExposeData()
        {
            // When saving, Scribe_Values skips a value equal to its default. Changing a default
            // here therefore also changes the value for players who never touched that setting.
            Scribe_Values.Look(ref woundKnitHealPool,          "woundKnitHealPool",          20f);
            Scribe_Values.Look(ref vitalRenewalMinPsyfocus,    "vitalRenewalMinPsyfocus",    0.1f);
            Scribe_Values.Look(ref vitalRenewalFullThreshold,  "vitalRenewalFullThreshold",  0.8f);

            Scribe_Values.Look(ref harvestBloomGrowthBoost,    "harvestBloomGrowthBoost",    0.3f);
            Scribe_Values.Look(ref packPassiveRadius,          "packPassiveRadius",          7.9f);
            Scribe_Values.Look(ref vineTrapDamage,             "vineTrapDamage",             15f);
            Scribe_Values.Look(ref wildSummonMaxCombatPower,   "wildSummonMaxCombatPower",   250f);
            Scribe_Values.Look(ref wildSummonBudget,           "wildSummonBudget",           60f);
            Scribe_Values.Look(ref wildSummonMaxCount,         "wildSummonMaxCount",         5);
            Scribe_Values.Look(ref fertileGroundRadius,        "fertileGroundRadius",        3.9f);
            Scribe_Values.Look(ref verdantWallMaxLength,       "verdantWallMaxLength",       10);
            Scribe_Values.Look(ref verdantWallDurationHours,   "verdantWallDurationHours",   12f);

            Scribe_Values.Look(ref fabricateSteelMin,          "fabricateSteelMin",          35);
            Scribe_Values.Look(ref fabricateSteelMax,          "fabricateSteelMax",          80);
            Scribe_Values.Look(ref fabricateSilverMin,         "fabricateSilverMin",         20);
            Scribe_Values.Look(ref fabricateSilverMax,         "fabricateSilverMax",         45);
            Scribe_Values.Look(ref fabricateGoldMin,           "fabricateGoldMin",           8);
            Scribe_Values.Look(ref fabricateGoldMax,           "fabricateGoldMax",           20);
            Scribe_Values.Look(ref fabricatePlasteelMin,       "fabricatePlastealMin",       6);
            Scribe_Values.Look(ref fabricatePlasteelMax,       "fabricatePlastealMax",       16);
            Scribe_Values.Look(ref fabricateUraniumMin,        "fabricateUraniumMin",        4);
            Scribe_Values.Look(ref fabricateUraniumMax,        "fabricateUraniumMax",        12);
            Scribe_Values.Look(ref fabricateCompMin,           "fabricateCompMin",           3);
            Scribe_Values.Look(ref fabricateCompMax,           "fabricateCompMax",           8);
            Scribe_Values.Look(ref fabricateSpacerMin,         "fabricateSpacerMin",         1);
            Scribe_Values.Look(ref fabricateSpacerMax,         "fabricateSpacerMax",         2);
            Scribe_Values.Look(ref fabricateSpacerChance,      "fabricateSpacerChance",      0.25f);

            Scribe_Values.Look(ref fabricateCountMin,          "fabricateCountMin",          2);
            Scribe_Values.Look(ref fabricateCountMax,          "fabricateCountMax",          3);

            Scribe_Values.Look(ref fabricateJadeMin,           "fabricateJadeMin",           5);
            Scribe_Values.Look(ref fabricateJadeMax,           "fabricateJadeMax",           15);
            Scribe_Values.Look(ref fabricateDevilstrandMin,    "fabricateDevilstrandMin",    5);
            Scribe_Values.Look(ref fabricateDevilstrandMax,    "fabricateDevilstrandMax",    12);
            Scribe_Values.Look(ref fabricateHyperweaveMin,     "fabricateHyperweaveMin",     1);
            Scribe_Values.Look(ref fabricateHyperweaveMax,     "fabricateHyperweaveMax",     4);
            Scribe_Values.Look(ref fabricateChemfuelMin,       "fabricateChemfuelMin",       20);
            Scribe_Values.Look(ref fabricateChemfuelMax,       "fabricateChemfuelMax",       50);
            Scribe_Values.Look(ref fabricateNeutroamineMin,    "fabricateNeutroamineMin",    5);
            Scribe_Values.Look(ref fabricateNeutroamineMax,    "fabricateNeutroamineMax",    15);

            Scribe_Values.Look(ref fabricateGlitterworldMin,    "fabricateGlitterworldMin",    1);
            Scribe_Values.Look(ref fabricateGlitterworldMax,    "fabricateGlitterworldMax",    2);
            Scribe_Values.Look(ref fabricateGlitterworldChance, "fabricateGlitterworldChance", 0.05f);

            Scribe_Values.Look(ref overclockDurationDays,       "overclockDurationDays",       1f);
            Scribe_Values.Look(ref overclockSpeedFactor,        "overclockSpeedFactor",        2f);

            Scribe_Values.Look(ref assemblePsyfocusPerBlueprint, "assemblePsyfocusPerBlueprint", 0.001f);
            Scribe_Values.Look(ref mechanicalAptitudeDurationDays, "mechanicalAptitudeDurationDays", 2f);
            Scribe_Values.Look(ref structuralReinforceDurationDays, "structuralReinforceDurationDays", 1f);
        }

        /// <summary>
        /// Assigns the same defaults as the initialisers and ExposeData, in memory only; the panel
        /// calls it from its reset button, and writing to disk happens through the usual settings
        /// save, not here.
        /// </summary>
        public void ResetToDefaults()
        {
            woundKnitHealPool          = 20f;
            vitalRenewalMinPsyfocus    = 0.10f;
            vitalRenewalFullThreshold  = 0.80f;
            harvestBloomGrowthBoost    = 0.30f;
            packPassiveRadius          = 7.9f;
            vineTrapDamage             = 15f;
            wildSummonMaxCombatPower   = 250f;
            wildSummonBudget           = 60f;
            wildSummonMaxCount         = 5;
            fertileGroundRadius        = 3.9f;
            verdantWallMaxLength       = 10;
            verdantWallDurationHours   = 12f;
            fabricateSteelMin          = 35;
            fabricateSteelMax          = 80;
            fabricateSilverMin         = 20;
            fabricateSilverMax         = 45;
            fabricateGoldMin           = 8;
            fabricateGoldMax           = 20;
            fabricatePlasteelMin       = 6;
            fabricatePlasteelMax       = 16;
            fabricateUraniumMin        = 4;
            fabricateUraniumMax        = 12;
            fabricateCompMin           = 3;
            fabricateCompMax           = 8;
            fabricateSpacerMin         = 1;
            fabricateSpacerMax         = 2;
            fabricateSpacerChance      = 0.25f;
            fabricateCountMin          = 2;
            fabricateCountMax          = 3;
            fabricateJadeMin           = 5;
            fabricateJadeMax           = 15;
            fabricateDevilstrandMin    = 5;
            fabricateDevilstrandMax    = 12;
            fabricateHyperweaveMin     = 1;
            fabricateHyperweaveMax     = 4;
            fabricateChemfuelMin       = 20;
            fabricateChemfuelMax       = 50;
            fabricateNeutroamineMin    = 5;
            fabricateNeutroamineMax    = 15;
            fabricateGlitterworldMin   = 1;
            fabricateGlitterworldMax   = 2;
            fabricateGlitterworldChance = 0.05f;
            overclockDurationDays      = 1f;
            overclockSpeedFactor       = 2f;
            assemblePsyfocusPerBlueprint = 0.001f;
            mechanicalAptitudeDurationDays = 2f;
            structuralReinforceDurationDays = 1f;
        }
    }
}
