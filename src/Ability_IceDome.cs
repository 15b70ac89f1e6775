/*
 * Spawns one UP_IceDome thing on the target cell after the base cast. Nothing spawns when the
 * caster is off-map or the def is missing.
 */
using RimWorld;
using RimWorld.Planet;
using VEF.Abilities;
using Verse;

namespace UtilityPsycasts
{
    public class Ability_IceDome : Ability
    {
        public override void Cast(params GlobalTargetInfo[] targets)
        {
            base.Cast(targets);

            var map = pawn.Map;
            if (map == null) return;

            var target = targets[0].Cell;
            var thingDef = DefDatabase<ThingDef>.GetNamedSilentFail("UP_IceDome");
            if (thingDef == null) return;

            var thing = ThingMaker.MakeThing(thingDef);
            GenSpawn.Spawn(thing, target, map);
        }
    }
}
