/*
 * Summons a group of one randomly chosen animal kind near the target cell and hands the animals to
 * the player faction. Insectoids and kinds at or above the configured combat-power cap are
 * excluded. The group size divides a combat-power budget by the kind's power, clamped between 1
 * and the configured maximum.
 */
using System.Linq;
using RimWorld;
using RimWorld.Planet;
using UnityEngine;
using VEF.Abilities;
using Verse;

namespace UtilityPsycasts
{
    public class Ability_WildSummon : Ability
    {
        public override void Cast(params GlobalTargetInfo[] targets)
        {
            base.Cast(targets);

            var map = pawn.Map;
            if (map == null) return;

            var center = targets[0].Cell;

            var animalDefs = DefDatabase<PawnKindDef>.AllDefs
                .Where(k => k.RaceProps.Animal && k.RaceProps.FleshType != FleshTypeDefOf.Insectoid && k.combatPower < UtilityPsycastsMod.Settings.wildSummonMaxCombatPower)
                .ToList();

            if (animalDefs.Count == 0)
            {
                Messages.Message("No suitable animals found.", MessageTypeDefOf.RejectInput, false);
                return;
            }

            var chosenKind = animalDefs.RandomElement();
            int count = Mathf.Clamp(
                Mathf.RoundToInt(UtilityPsycastsMod.Settings.wildSummonBudget / Mathf.Max(chosenKind.combatPower, 1f)),
                1,
                UtilityPsycastsMod.Settings.wildSummonMaxCount);

            for (int i = 0; i < count; i++)
            {
                // Each animal gets its own walkable cell within 2 of the center. An invalid cell
                // skips that animal.
                var spawnCell = CellFinder.RandomClosewalkCellNear(center, map, 2);
                if (!spawnCell.IsValid) continue;

                var animal = PawnGenerator.GeneratePawn(chosenKind, null);
                GenSpawn.Spawn(animal, spawnCell, map);
                animal.SetFaction(Faction.OfPlayer);
            }

            Messages.Message(
                $"{count} {chosenKind.label}{(count == 1 ? "" : "s")} summoned.",
                MessageTypeDefOf.PositiveEvent, false);
        }
    }
}
