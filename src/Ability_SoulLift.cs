/*
 * Gives the targeted pawn the UP_SoulLift mood memory and floats a text mote over it. A non-pawn
 * target returns before the base cast runs.
 */
using RimWorld;
using RimWorld.Planet;
using VEF.Abilities;
using Verse;

namespace UtilityPsycasts
{
    public class Ability_SoulLift : Ability
    {
        public override void Cast(params GlobalTargetInfo[] targets)
        {
            if (!(targets[0].Thing is Pawn target)) return;
            base.Cast(targets);

            var thoughtDef = DefDatabase<ThoughtDef>.GetNamedSilentFail("UP_SoulLift");
            if (thoughtDef == null)
            {
                Log.Error("[UtilityPsycasts] UP_SoulLift ThoughtDef not found.");
                return;
            }

            // The null-conditional chain skips any pawn that lacks a link between its needs and
            // its memories.
            target.needs?.mood?.thoughts?.memories?.TryGainMemory(thoughtDef);

            if (target.Map != null)
                MoteMaker.ThrowText(target.DrawPos, target.Map, "Soul lifted", 5f);
        }
    }
}
