/*
 * Stamps an expiry tick onto the targeted building's CompReinforced. When the building has no such
 * comp, a new one is attached at runtime. A repeat cast only resets the expiry to a new value.
 */
using RimWorld;
using RimWorld.Planet;
using VEF.Abilities;
using Verse;

namespace UtilityPsycasts
{
    public class Ability_StructuralReinforce : Ability
    {
        public override void Cast(params GlobalTargetInfo[] targets)
        {
            base.Cast(targets);

            if (!(targets[0].Thing is ThingWithComps building)) return;

            // Days convert at 60000 ticks each, so 1.5 days gives TicksGame + 90000.
            int expiryTick = Find.TickManager.TicksGame + (int)(UtilityPsycastsMod.Settings.structuralReinforceDurationDays * GenDate.TicksPerDay);

            var comp = building.TryGetComp<CompReinforced>();
            if (comp != null)
            {
                comp.ExpiryTick = expiryTick;
            }
            else
            {
                comp = new CompReinforced();
                // parent is set by hand because the comp is added straight to AllComps rather than
                // built from the def.
                comp.parent = building;
                comp.ExpiryTick = expiryTick;
                building.AllComps.Add(comp);
            }

            MoteMaker.ThrowText(building.DrawPos, building.Map, "Reinforced!", 5f);
        }
    }
}
