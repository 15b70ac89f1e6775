// Stand-in for the abilities framework the mod builds on (VEF.Abilities): ability defs, abilities
// whose base cast spends the def's psyfocus, and the pawn comp that holds learned abilities.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using RimWorld.Planet;
using Verse;

namespace VEF.Abilities
{
    public class AbilityDef : Def
    {
        public Type abilityClass = typeof(Ability);
        public float radius;
        public float psyfocusCost;
    }

    public class Ability : IExposable
    {
        public Pawn pawn;
        public AbilityDef def;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Cast(params GlobalTargetInfo[] targets)
        {
            // Only psyfocus is spent here, through the tracker's clamp to 0..1. The framework's
            // cast does more, such as starting the ability's cooldown.
            if (def.psyfocusCost > 0f) pawn?.psychicEntropy?.OffsetPsyfocusDirectly(-def.psyfocusCost);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual float GetRadiusForPawn() => def.radius;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual string GetDescriptionForPawn() => def.description;

        public virtual void ExposeData() => Scribe_Defs.Look(ref def, "def");
    }

    public class CompAbilities : ThingComp
    {
        private List<Ability> learnedAbilities = new List<Ability>();
        public List<Ability> LearnedAbilities => learnedAbilities;

        public void GiveAbility(AbilityDef def)
        {
            if (learnedAbilities.Any(a => a.def == def)) return;
            var ability = (Ability)Activator.CreateInstance(def.abilityClass);
            ability.pawn = (Pawn)parent;
            ability.def = def;
            learnedAbilities.Add(ability);
        }

        public override void PostExposeData()
        {
            Scribe_Collections.Look(ref learnedAbilities, "learnedAbilities", LookMode.Deep);
            learnedAbilities ??= new List<Ability>();
            foreach (var a in learnedAbilities) a.pawn = (Pawn)parent;
        }
    }
}
