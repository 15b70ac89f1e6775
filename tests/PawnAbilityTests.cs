/*
 * Covers psycasts that act on a single pawn or on pawns in an area: healing, reviving, ending
 * breaks, refilling needs, timed hediffs, bonded recall and calming. Each test casts with Cast at
 * a pawn or a cell and then checks hediffs, needs, positions, and the text looked up with Mote and
 * Said. Most end with a cast that must be refused, asserting both the message and the unchanged
 * state.
 */
using System.Linq;
using RimWorld;
using Verse;
using Verse.AI;
using Verse.AI.Group;
using static Host;

public class PawnAbilityTests
{
    /// <summary>
    /// Used by the tests that first put a pawn into a berserk break.
    /// </summary>
    private static MentalStateDef Berserk => DefDatabase<MentalStateDef>.GetNamed("Berserk");

    [Fact]
    public void WoundKnitTendsFreshWoundsAndSpendsThePoolSmallestFirst()
    {
        var map = NewGame();
        var caster = Caster(map);
        var target = Caster(map, 12, 12);
        // A pool of 20 is spent smallest wound first: 5 clears the small cut to 0, and the
        // remaining 15 takes the 30 wound to 15. The permanent wound is neither tended nor
        // reduced.
        var big = Injure(target, 30f);
        var small = Injure(target, 5f);
        var old = Injure(target, 8f, permanent: true);
        Cast(caster, "UP_WoundKnit", target);
        Assert.True(big.IsTended() && small.IsTended());
        Assert.False(old.IsTended());
        Assert.Equal(0f, small.Severity);
        Assert.Equal(15f, big.Severity, 3);
        Assert.Equal(8f, old.Severity);
        Assert.True(Mote("Wounds knit"));

        // With no pawn targeted the caster is knit; it has no wounds, so nothing is spent.
        Cast(caster, "UP_WoundKnit", 3, 3);
        Assert.True(Said("Caster has no fresh wounds to knit."));
        Assert.Equal(0.95f, caster.psychicEntropy.CurrentPsyfocus, 4);
    }

    [Fact]
    public void VitalRenewalRestoresTheLivingAndRevivesTheRecentlyDead()
    {
        var map = NewGame();
        var caster = Caster(map);
        var hurt = Caster(map, 12, 12);
        // The hurt pawn has an injury, a missing part, a carcinoma and flu. After the cast, only
        // the flu remains, followed by the new healing hediff.
        Injure(hurt, 10f);
        hurt.health.AddHediff(Hd("MissingBodyPart"));
        hurt.health.AddHediff(Hd("Carcinoma"));
        var flu = hurt.health.AddHediff(Hd("Flu"));
        Cast(caster, "UP_VitalRenewal", 12, 12);
        Assert.Equal(new[] { flu.def, Hd("UP_VitalRenewalHealing") }, hurt.health.hediffSet.hediffs.Select(h => h.def));
        Assert.True(Said("made whole. Lost parts regrown."));

        var dead = Caster(map, 15, 15);
        dead.Kill(null);
        // Corpse ages of 1000 and 20000 ticks fall on either side of the revival limit. The newer
        // body is revived on its own cell with the exhausted hediff, and the older one stays dead.
        dead.Corpse.Age = 1000;
        var old = Caster(map, 18, 18);
        old.Kill(null);
        old.Corpse.Age = 20000;
        Cast(caster, "UP_VitalRenewal", 15, 15);
        Cast(caster, "UP_VitalRenewal", 18, 18);
        Assert.False(dead.Dead);
        Assert.Equal(C(15, 15), dead.Position);
        Assert.True(dead.health.hediffSet.HasHediff(Hd("UP_VitalRenewalExhausted")));
        Assert.True(old.Dead);
        Assert.True(Said("has been dead too long"));
    }

    [Fact]
    public void MindMendEndsAMentalBreakAndRefusesACalmPawn()
    {
        var map = NewGame();
        var caster = Caster(map);
        var mad = Caster(map, 12, 12);
        mad.mindState.mentalStateHandler.TryStartMentalState(Berserk);
        Cast(caster, "UP_MindMend", mad);
        Assert.Null(mad.MentalState);
        // The second cast finds no break and is refused.
        Cast(caster, "UP_MindMend", mad);
        Assert.True(Said("Caster is not having a mental break."));
    }

    [Fact]
    public void SoulLiftGivesTheMemory()
    {
        var map = NewGame();
        var caster = Caster(map);
        // Casting on itself leaves exactly one memory, of the cast's own thought.
        Cast(caster, "UP_SoulLift", caster);
        Assert.Equal("UP_SoulLift", caster.needs.mood.thoughts.memories.Memories.Single().def.defName);
    }

    [Fact]
    public void FatiguePurgeFillsRestAndRefusesARestedPawn()
    {
        var map = NewGame();
        var caster = Caster(map);
        caster.needs.rest.CurLevel = 0.3f;
        Cast(caster, "UP_FatiguePurge", caster);
        Assert.Equal(1f, caster.needs.rest.CurLevel);
        // At 0.995 rest the cast is refused and the level is left as it was.
        caster.needs.rest.CurLevel = 0.995f;
        Cast(caster, "UP_FatiguePurge", caster);
        Assert.True(Said("Caster is not fatigued."));
        Assert.Equal(0.995f, caster.needs.rest.CurLevel);
    }

    [Fact]
    public void SporeSleepHoldsNeedsAndSlowsBleedingOfNonColonistsOnly()
    {
        var map = NewGame();
        var caster = Caster(map);
        var raider = Spawn("Colonist", Hostile, map, 12, 12);
        raider.needs.rest.CurLevel = 0.4f;
        var cut = Injure(raider, 10f);
        // Casting twice must not stack: a single SporeSleep hediff exists and the raider is
        // downed.
        Cast(caster, "UP_SporeSleep", raider);
        Cast(caster, "UP_SporeSleep", raider);
        Assert.Single(raider.health.hediffSet.hediffs, h => h.def == Hd("UP_SporeSleep"));
        Assert.True(raider.Downed);
        // While asleep, rest stays at 0.4 and the cut falls from 10 to 9.7 over 300 ticks.
        Tick(300);
        Assert.Equal(0.4f, raider.needs.rest.CurLevel);
        Assert.Equal(9.7f, cut.Severity, 3);
        // After 300 plus 59699 ticks the raider is still downed. The 60000th tick ends the sleep
        // and removes the hediff.
        Tick(59699);
        Assert.True(raider.Downed);
        Tick(1);
        Assert.False(raider.Downed);
        Assert.False(raider.health.hediffSet.HasHediff(Hd("UP_SporeSleep")));

        // Colonists and dead pawns are refused, and the colonist stays unaffected.
        var colonist = Caster(map, 14, 14);
        Cast(caster, "UP_SporeSleep", colonist);
        Assert.True(Said("Cannot target a colonist."));
        var corpse = Spawn("Colonist", Hostile, map, 16, 16);
        corpse.Kill(null);
        Cast(caster, "UP_SporeSleep", corpse);
        Assert.True(Said("cannot be affected"));
        Assert.False(colonist.health.hediffSet.HasHediff(Hd("UP_SporeSleep")));
        Assert.False(colonist.Downed);
    }

    [Fact]
    public void MechanicalAptitudeLastsTheSettingAndARecastResetsIt()
    {
        var map = NewGame();
        var caster = Caster(map);
        Cast(caster, "UP_MechanicalAptitude", caster);
        Tick(100);
        // After 100 ticks, 119900 of the 120000 ticks remain. Recasting replaces this with a
        // single hediff back at the full 120000.
        Assert.Equal(119900, caster.health.hediffSet.GetFirstHediffOfDef(Hd("UP_MechanicalAptitude")).TryGetComp<HediffComp_Disappears>().ticksToDisappear);
        Cast(caster, "UP_MechanicalAptitude", caster);
        var h = Assert.Single(caster.health.hediffSet.hediffs, x => x.def == Hd("UP_MechanicalAptitude"));
        Assert.Equal(120000, h.TryGetComp<HediffComp_Disappears>().ticksToDisappear);
    }

    [Fact]
    public void PsychicForgeInspiresOnce()
    {
        var map = NewGame();
        var caster = Caster(map);
        // The first cast starts a creativity inspiration. The second is refused with a mote
        // because an inspiration is already active.
        Cast(caster, "UP_PsychicForge", caster);
        Assert.Equal("Inspired_Creativity", caster.mindState.inspirationHandler.CurStateDef.defName);
        Assert.True(Mote("Inspired!"));
        Cast(caster, "UP_PsychicForge", caster);
        Assert.True(Mote("Already inspired"));
    }

    [Fact]
    public void PsychicDiagnosisRevealsHiddenConditionsAndCountsTheVisible()
    {
        var map = NewGame();
        var caster = Caster(map);
        caster.health.AddHediff(Hd("Flu"));
        // Dementia starts hidden. The cast reveals it and counts two visible conditions, flu and
        // dementia, and a second cast then finds nothing new.
        var dementia = caster.health.AddHediff(Hd("Dementia"));
        Assert.False(dementia.Visible);
        Cast(caster, "UP_PsychicDiagnosis", caster);
        Assert.True(dementia.Visible);
        Assert.True(Said("Newly discovered:"));
        Assert.True(Said("  - Dementia"));
        Assert.True(Said("Total visible conditions: 2"));
        Cast(caster, "UP_PsychicDiagnosis", caster);
        Assert.True(Said("No hidden conditions found."));
    }

    [Fact]
    public void BondedRecallBringsOnlyTheCastersSpawnedBondedAnimal()
    {
        var map = NewGame();
        var caster = Caster(map);
        var other = Caster(map, 3, 3);
        // There are three huskies: one bonded to the caster and spawned, one bonded to the other
        // colonist, and one bonded to the caster but never spawned. Only the first is moved, to
        // within 3 cells of the caster.
        var husky = Spawn("Husky", Faction.OfPlayer, map, 25, 25);
        husky.relations.AddDirectRelation(PawnRelationDefOf.Bond, caster);
        var theirs = Spawn("Husky", Faction.OfPlayer, map, 26, 26);
        theirs.relations.AddDirectRelation(PawnRelationDefOf.Bond, other);
        var away = PawnGenerator.GeneratePawn(DefDatabase<PawnKindDef>.GetNamed("Husky"), Faction.OfPlayer);
        away.relations.AddDirectRelation(PawnRelationDefOf.Bond, caster);

        Cast(caster, "UP_BondedRecall", husky);
        Assert.True(husky.Position.InHorDistOf(caster.Position, 3f));
        Cast(caster, "UP_BondedRecall", theirs);
        Assert.True(Said("is not bonded to Caster"));
        Assert.Equal(C(26, 26), theirs.Position);
        Cast(caster, "UP_BondedRecall", away);
        Assert.True(Said("not currently on the map"));
        Assert.False(away.Spawned);
    }

    [Fact]
    public void MassCalmCalmsNonHostileHumanlikesInRange()
    {
        var map = NewGame();
        // The caster stands far off at (2,25). The cast at (10,10) has the break pawn, visitor,
        // raider and muffalo near it, while the colonist at (20,20) is far away.
        var caster = Caster(map, 2, 25);
        var mad = Caster(map, 12, 10);
        mad.mindState.mentalStateHandler.TryStartMentalState(Berserk);
        var visitor = Spawn("Colonist", Neutral, map, 10, 13);
        var raider = Spawn("Colonist", Hostile, map, 11, 11);
        var muffalo = Spawn("Muffalo", null, map, 9, 9);
        var far = Caster(map, 20, 20);
        // Casting twice still leaves a single MassCalm hediff on each calmed pawn. The hostile
        // raider, the wild animal and the distant colonist get none.
        Cast(caster, "UP_MassCalm", 10, 10);
        Cast(caster, "UP_MassCalm", 10, 10);
        Assert.Null(mad.MentalState);
        foreach (var p in new[] { mad, visitor })
        {
            Assert.Single(p.health.hediffSet.hediffs, h => h.def == Hd("UP_MassCalm"));
            Assert.Contains(p.needs.mood.thoughts.memories.Memories, m => m.def.defName == "UP_PsychicCalm");
        }
        foreach (var p in new[] { raider, muffalo, far })
            Assert.False(p.health.hediffSet.HasHediff(Hd("UP_MassCalm")));
        Assert.True(Mote("2 calmed"));
    }

    [Fact]
    public void PackPassivePacifiesWildAnimalsInRange()
    {
        var map = NewGame();
        var caster = Caster(map);
        // The wild manhunter is given an enemy target, a job and a lord, so the test can check
        // that each one is cleared.
        var wild = Spawn("Muffalo", null, map, 12, 10);
        wild.mindState.mentalStateHandler.TryStartMentalState(DefDatabase<MentalStateDef>.GetNamed("Manhunter"));
        wild.mindState.enemyTarget = caster;
        wild.jobs.StartJob(new Job());
        var lord = new Lord();
        lord.AddPawn(wild);
        map.lordManager.lords.Add(lord);
        var pet = Spawn("Husky", Faction.OfPlayer, map, 11, 10);

        // Only the wild animal gets the truce hediff; the player's husky beside it does not.
        Cast(caster, "UP_PackPassive", 10, 10);
        Assert.Null(wild.MentalState);
        Assert.Null(wild.mindState.enemyTarget);
        Assert.Null(wild.jobs.curJob);
        Assert.Empty(lord.ownedPawns);
        Assert.True(wild.health.hediffSet.HasHediff(Hd("UP_WildTruce")));
        Assert.False(pet.health.hediffSet.HasHediff(Hd("UP_WildTruce")));
        Assert.True(Said("1 animal calmed."));
        // No wild animal stands near (28,28), so the cast is refused.
        Cast(caster, "UP_PackPassive", 28, 28);
        Assert.True(Said("No wild animals in range."));
    }
}
