/*
 * Drops a random set of materials on the target cell, plus components and, by chance, spacer
 * components and glitterworld medicine. It picks a random number of distinct materials from a
 * weighted pool without replacement. Each picked material then gets its own stack size from its
 * settings range. Lookups use silent-fail names, so a material that does not resolve to a def is
 * simply left out of the drop.
 */
using System;
using RimWorld;
using RimWorld.Planet;
using Verse;
using VEF.Abilities;

namespace UtilityPsycasts;

/// <summary>
/// Spawns a seeded drop of processed materials.
/// Material count is randomised from settings. Each selected material gets
/// an independent random quantity so no two casts are identical.
/// Weighted random selection favours steel and makes the rarer materials less likely.
/// </summary>
public class Ability_Fabricate : Ability
{
    public override void Cast(params GlobalTargetInfo[] targets)
    {
        base.Cast(targets);

        var cell = targets[0].Cell;
        var map = targets[0].Map;
        if (map == null)
            return;

        var s = UtilityPsycastsMod.Settings;

        // Material pool — defName, min, max, weight (higher = more likely to be picked)
        var pool = new (string defName, int min, int max, float weight)[]
        {
            ("Steel",            s.fabricateSteelMin,        s.fabricateSteelMax,        0.35f),
            ("Silver",           s.fabricateSilverMin,       s.fabricateSilverMax,       0.22f),
            ("Gold",             s.fabricateGoldMin,         s.fabricateGoldMax,         0.16f),
            ("Plasteel",         s.fabricatePlasteelMin,     s.fabricatePlasteelMax,     0.15f),
            ("Uranium",          s.fabricateUraniumMin,      s.fabricateUraniumMax,      0.12f),
            ("Jade",             s.fabricateJadeMin,         s.fabricateJadeMax,         0.08f),
            ("DevilstrandCloth", s.fabricateDevilstrandMin,  s.fabricateDevilstrandMax,  0.08f),
            ("Hyperweave",       s.fabricateHyperweaveMin,   s.fabricateHyperweaveMax,   0.06f),
            ("Chemfuel",         s.fabricateChemfuelMin,     s.fabricateChemfuelMax,     0.09f),
            ("Neutroamine",      s.fabricateNeutroamineMin,  s.fabricateNeutroamineMax,  0.07f),
        };

        // The number of distinct materials comes from settings, with both ends included.
        int count = Rand.RangeInclusive(s.fabricateCountMin, s.fabricateCountMax);

        // Weighted selection without replacement — each pick removes one entry from
        // the available pool so no material is selected twice in the same drop.
        float totalWeight = 0f;
        // The sum of the listed weights is 1.38. Each weight's share of this sum is that entry's
        // chance on the first pick. For steel, 0.35 / 1.38 is about 25%.
        foreach (var entry in pool)
            totalWeight += entry.weight;

        // If count exceeds pool size, just pick everything.
        int toProcess = Math.Min(count, pool.Length);
        bool[] used = new bool[pool.Length];

        // Each pass rolls one pick. A roll inside an already-used entry's span is impossible,
        // because used entries are skipped and their weight has been removed from the total.
        while (toProcess > 0)
        {
            // The roll falls in [0, totalWeight). The first unused entry whose running sum reaches
            // the roll is chosen. Example on the first pick: a roll of 0.5 passes steel (0.35) and
            // stops at silver (0.57).
            float roll = Rand.Value * totalWeight;
            float runningWeight = 0f;

            for (int i = 0; i < pool.Length; i++)
            {
                if (used[i]) continue;
                runningWeight += pool[i].weight;
                if (roll <= runningWeight)
                {
                    used[i] = true;
                    toProcess--;
                    // Removing the chosen weight makes the next roll range over only the remaining
                    // entries, so the odds renormalise.
                    totalWeight -= pool[i].weight;
                    break;
                }
            }
        }

        for (int i = 0; i < pool.Length; i++)
        {
            if (!used[i]) continue;
            // A picked material whose def is missing is skipped without a replacement, so the drop
            // can hold fewer kinds than were picked.
            var def = DefDatabase<ThingDef>.GetNamedSilentFail(pool[i].defName);
            if (def == null) continue;
            var thing = ThingMaker.MakeThing(def);
            // Each material draws its own inclusive count, independent of the others.
            thing.stackCount = Rand.RangeInclusive(pool[i].min, pool[i].max);
            GenSpawn.Spawn(thing, cell, map, WipeMode.Vanish);
        }

        // Industrial components — separate count range
        var compDef = DefDatabase<ThingDef>.GetNamedSilentFail("ComponentIndustrial");
        // Industrial components are added on every cast, separate from the weighted pool and
        // outside the material count.
        if (compDef != null)
        {
            var comp = ThingMaker.MakeThing(compDef);
            comp.stackCount = Rand.RangeInclusive(s.fabricateCompMin, s.fabricateCompMax);
            GenSpawn.Spawn(comp, cell, map, WipeMode.Vanish);
        }

        // Spacer components — chance then separate count range
        if (Rand.Chance(s.fabricateSpacerChance))
        {
            var spacerDef = DefDatabase<ThingDef>.GetNamedSilentFail("ComponentSpacer");
            if (spacerDef != null)
            {
                var spacer = ThingMaker.MakeThing(spacerDef);
                spacer.stackCount = Rand.RangeInclusive(s.fabricateSpacerMin, s.fabricateSpacerMax);
                GenSpawn.Spawn(spacer, cell, map, WipeMode.Vanish);
            }
        }

        // Glitterworld medicine — chance then separate count range
        if (Rand.Chance(s.fabricateGlitterworldChance))
        {
            var gwDef = DefDatabase<ThingDef>.GetNamedSilentFail("MedicineUltratech");
            if (gwDef != null)
            {
                var gw = ThingMaker.MakeThing(gwDef);
                gw.stackCount = Rand.RangeInclusive(s.fabricateGlitterworldMin, s.fabricateGlitterworldMax);
                GenSpawn.Spawn(gw, cell, map, WipeMode.Vanish);
            }
        }

        MoteMaker.ThrowText(cell.ToVector3Shifted(), map, "Fabricated!", 5f);
    }
}
