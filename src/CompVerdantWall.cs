/*
 * Gives a thorn wall a limited lifetime and makes it stab pawns on its cell that do not belong to
 * the player. The comp counts down every tick and destroys its parent at zero. On game ticks
 * divisible by 30 it deals 8 stab damage, with the wall as instigator.
 */
using RimWorld;
using Verse;

namespace UtilityPsycasts
{
    public class CompProperties_VerdantWall : CompProperties
    {
        public CompProperties_VerdantWall()
        {
            compClass = typeof(CompVerdantWall);
        }
    }

    public class CompVerdantWall : ThingComp
    {
        private int ticksRemaining = 30000;
        private const float ThornDamage = 8f;

        public override void PostSpawnSetup(bool respawningAfterLoad)
        {
            base.PostSpawnSetup(respawningAfterLoad);
            if (!respawningAfterLoad)
                ticksRemaining = (int)(UtilityPsycastsMod.Settings.verdantWallDurationHours * 2500f);
        }

        public override void CompTick()
        {
            if (--ticksRemaining <= 0) { parent.Destroy(); return; }
            if (parent.Map == null || Find.TickManager.TicksGame % 30 != 0) return;

            var things = parent.Position.GetThingList(parent.Map);
            for (int i = things.Count - 1; i >= 0; i--)
            {
                if (things[i] is Pawn p && p.Faction != Faction.OfPlayer && !p.Dead)
                    p.TakeDamage(new DamageInfo(DamageDefOf.Stab, ThornDamage, 0f, -1f, parent));
            }
        }

        public override void PostExposeData()
        {
            Scribe_Values.Look(ref ticksRemaining, "ticksRemaining", 30000);
        }
    }
}
