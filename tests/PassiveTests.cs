/*
 * Covers effects that outlast a single cast: mastery counts kept in GameComponent_PsycastMastery,
 * comps that overclock or reinforce a thing until an expiry tick, and the Vital Renewal, Wound
 * Knit and healing hediffs that act on damage or on a tick schedule. Several tests call Reload to
 * show that counts, timers and game components survive a save. Time moves only through Tick, so
 * expected values follow from the tick counts each test passes.
 */
using System.Linq;
using RimWorld;
using RimWorld.Planet;
using UtilityPsycasts;
using VEF.Abilities;
using Verse;
using static Host;

public class PassiveTests
{
    /// <summary>
    /// Looked up on each use, so after Reload it returns the loaded component rather than the one
    /// from before the save.
    /// </summary>
    private static GameComponent_PsycastMastery Mastery => Current.Game.GetComponent<GameComponent_PsycastMastery>();

    [Fact]
    public void MasteryTiersRefundAndWidenFromTheTenthAndTwentyFifthCast()
    {
        var map = NewGame();
        var caster = Caster(map);
        var bloom = Ability(caster, "UP_HarvestBloom");
        // Each cast starts from full psyfocus, so the returned value shows the net cost of that
        // one cast.
        float Cast()
        {
            caster.psychicEntropy.SetInitialPsyfocusLevel(1f);
            bloom.Cast(new GlobalTargetInfo(C(3, 3), map));
            return caster.psychicEntropy.CurrentPsyfocus;
        }
        // The first nine casts each spend the full 0.05 and leave tier 0 with no tag in the
        // description.
        for (int i = 1; i <= 9; i++) Assert.Equal(0.95f, Cast(), 4);
        Assert.Equal(0, Mastery.GetMasteryTier(caster, "UP_HarvestBloom"));
        Assert.DoesNotContain("[", bloom.GetDescriptionForPawn());
        Assert.Equal(0.955f, Cast(), 4);   // 10th: 10 % of 0.05 back
        Assert.EndsWith("[Practiced]", bloom.GetDescriptionForPawn());
        // The radius grows by 1 between tiers: 5.9 at Practiced and 6.9 at Mastered.
        Assert.Equal(5.9f, bloom.GetRadiusForPawn(), 4);
        // Casts 11 to 24 stay at tier 1, and the 25th cast reaches the next tier.
        for (int i = 11; i <= 24; i++) Cast();
        Assert.Equal(1, Mastery.GetMasteryTier(caster, "UP_HarvestBloom"));
        Assert.Equal(0.96f, Cast(), 4);    // 25th: 20 % back
        Assert.EndsWith("[Mastered]", bloom.GetDescriptionForPawn());
        Assert.Equal(6.9f, bloom.GetRadiusForPawn(), 4);
        // A refused cast spends nothing and is not counted.
        Ability(caster, "UP_WoundKnit").Cast(new GlobalTargetInfo(caster));
        Assert.Equal(0, Mastery.GetCastCount(caster, "UP_WoundKnit"));
    }

    [Fact]
    public void MasteryCountsSurviveASaveAndLoadAndGoneCastersArePrunedDaily()
    {
        var map = NewGame();
        var caster = Caster(map);
        var gone = Caster(map, 12, 12);
        // Each caster casts three times, both on the first caster, so each one's count is 3.
        for (int i = 0; i < 3; i++) { Cast(caster, "UP_SoulLift", caster); Cast(gone, "UP_SoulLift", caster); }
        // The destroyed caster's count is still loaded with the save. The first tick afterwards
        // prunes it, while the living caster keeps 3.
        gone.Destroy();
        var loaded = Reload();

        // Loading must not add a second copy of either game component.
        Assert.Single(loaded.components.OfType<GameComponent_PsycastMastery>());
        Assert.Single(loaded.components.OfType<GameComponent_WoundKnitPassive>());
        var again = loaded.maps[0].mapPawns.FreeColonists.Single();
        Assert.Equal(caster.thingIDNumber, again.thingIDNumber);
        Assert.Equal(3, Mastery.GetCastCount(again, "UP_SoulLift"));
        Assert.Equal(3, Mastery.GetCastCount(gone, "UP_SoulLift"));
        Tick(1);
        Assert.Equal(0, Mastery.GetCastCount(gone, "UP_SoulLift"));
        Assert.Equal(3, Mastery.GetCastCount(again, "UP_SoulLift"));
    }

    [Fact]
    public void OverclockMultipliesOnlyTheSpeedStatsWhileActive()
    {
        var map = NewGame();
        var caster = Caster(map);
        var bench = (ThingWithComps)Make("SimpleResearchBench", map, 5, 5);
        StatDef Stat(string n) => DefDatabase<StatDef>.GetNamed(n);
        // Only the two speed factors double; MarketValue stays at 1.
        Cast(caster, "UP_Overclock", bench);
        Assert.True(Mote("Overclocked!"));
        Assert.Equal(2f, bench.GetStatValue(Stat("ResearchSpeedFactor")));
        Assert.Equal(2f, bench.GetStatValue(Stat("WorkTableWorkSpeedFactor")));
        Assert.Equal(1f, bench.GetStatValue(Stat("MarketValue")));
        Tick(100);
        // Recasting 100 ticks later resets the expiry to 60000 ticks from now rather than adding
        // to the remaining time.
        Cast(caster, "UP_Overclock", bench);
        var comp = bench.AllComps.OfType<CompOverclocked>().Single();
        Assert.Equal(Find.TickManager.TicksGame + 60000, comp.ExpiryTick);
        // Setting the expiry to the current tick ends the effect immediately.
        comp.ExpiryTick = Find.TickManager.TicksGame;
        Assert.Equal(1f, bench.GetStatValue(Stat("ResearchSpeedFactor")));
        // A bench whose Defs entry names no overclock comp keeps its timer through a save.
        Cast(caster, "UP_Overclock", bench);
        var loaded = Reload().maps[0].listerThings.Single(t => t.def == bench.def);
        Assert.Equal(2f, loaded.GetStatValue(Stat("ResearchSpeedFactor")));
    }

    [Fact]
    public void ReinforcedThingsBlockDamageUntilExpiry()
    {
        var map = NewGame();
        var caster = Caster(map);
        var wall = Make("Wall", map, 5, 5, "Steel");
        Cast(caster, "UP_StructuralReinforce", wall);
        // While the wall is reinforced, a 50-point cut deals nothing and the wall stays at 300.
        var result = wall.TakeDamage(new DamageInfo(DamageDefOf.Cut, 50f));
        Assert.Equal(300, wall.HitPoints);
        Assert.Equal(0f, result.totalDamageDealt);
        Assert.True(Mote("Blocked!"));
        ((ThingWithComps)wall).AllComps.OfType<CompReinforced>().Single().ExpiryTick = Find.TickManager.TicksGame;
        // With the expiry forced to now, the same cut takes the wall from 300 to 250.
        wall.TakeDamage(new DamageInfo(DamageDefOf.Cut, 50f));
        Assert.Equal(250, wall.HitPoints);
        // A new reinforce survives the reload: the loaded wall blocks the next cut and stays at
        // 250.
        Cast(caster, "UP_StructuralReinforce", wall);
        var loaded = Reload().maps[0].listerThings.Single(t => t.def == wall.def);
        loaded.TakeDamage(new DamageInfo(DamageDefOf.Cut, 50f));
        Assert.Equal(250, loaded.HitPoints);
    }

    [Fact]
    public void VitalRenewalPassiveAbsorbsALethalBlowAndCancelsOneKill()
    {
        var map = NewGame();
        var pawn = Caster(map, psyfocus: 0.9f, abilities: "UP_VitalRenewal");
        // A 120-point cut would kill. The passive instead removes every injury, keeps the pawn
        // standing and spends 0.8 of its 0.9 psyfocus.
        pawn.TakeDamage(new DamageInfo(DamageDefOf.Cut, 120f));
        Assert.False(pawn.Dead);
        Assert.False(pawn.Downed);
        Assert.Empty(pawn.health.hediffSet.hediffs.OfType<Hediff_Injury>());
        Assert.Equal(0.1f, pawn.psychicEntropy.CurrentPsyfocus, 4);
        Assert.True(pawn.health.hediffSet.HasHediff(Hd("UP_VitalRenewalExhausted")));
        Assert.True(pawn.health.hediffSet.HasHediff(Hd("UP_VitalRenewalHealing")));
        Assert.True(Said("Caster blazed back from death's door."));
        // The first later Kill is cancelled, and the second goes through.
        pawn.Kill(null);
        Assert.False(pawn.Dead);
        pawn.Kill(null);
        Assert.True(pawn.Dead);
    }

    [Fact]
    public void VitalRenewalPassiveHealsPartiallyBelowTheFullThreshold()
    {
        var map = NewGame();
        var pawn = Caster(map, psyfocus: 0.5f, abilities: "UP_VitalRenewal");
        // With only 0.5 psyfocus a full heal is out of reach. All 0.5 is spent and 50 of the 60
        // damage is healed, leaving a 10-severity injury.
        pawn.TakeDamage(new DamageInfo(DamageDefOf.Cut, 60f));
        Assert.False(pawn.Downed);
        Assert.Equal(10f, pawn.health.hediffSet.hediffs.OfType<Hediff_Injury>().Single().Severity, 3);
        Assert.Equal(0f, pawn.psychicEntropy.CurrentPsyfocus);
    }

    [Fact]
    public void VitalRenewalPassiveRefusesWithoutAbilityBelowMinimumOrWhileExhausted()
    {
        var map = NewGame();
        // Each pawn lacks one condition: one has no ability, one has 0.05 psyfocus, and one
        // already has the exhausted hediff.
        var untrained = Caster(map, 5, 5, 1f);
        var drained = Caster(map, 6, 6, 0.05f, "UP_VitalRenewal");
        var exhausted = Caster(map, 7, 7, 1f, "UP_VitalRenewal");
        exhausted.health.AddHediff(Hd("UP_VitalRenewalExhausted"));
        untrained.TakeDamage(new DamageInfo(DamageDefOf.Cut, 60f));
        drained.TakeDamage(new DamageInfo(DamageDefOf.Cut, 60f));
        exhausted.TakeDamage(new DamageInfo(DamageDefOf.Cut, 120f));
        // Without the passive, the 60-point cut downs a pawn and the 120-point cut kills one,
        // leaving a corpse. The drained pawn's psyfocus is not touched.
        Assert.True(untrained.Downed);
        Assert.True(drained.Downed);
        Assert.True(exhausted.Dead);
        Assert.IsType<Corpse>(C(7, 7).GetThingList(map).Single());
        Assert.Equal(0.05f, drained.psychicEntropy.CurrentPsyfocus, 4);
    }

    [Fact]
    public void WoundKnitPassiveFollowsTheAbilityHourlyAndKnitsWounds()
    {
        var map = NewGame();
        var knitter = Caster(map, 5, 5, 1f, "UP_WoundKnit");
        var other = Caster(map, 6, 6, 1f);
        // A pawn in a player caravan, on no map, also knows the ability and must still receive the
        // passive.
        var traveller = PawnGenerator.GeneratePawn(DefDatabase<PawnKindDef>.GetNamed("Colonist"), Faction.OfPlayer);
        traveller.GetComp<CompAbilities>().GiveAbility(DefDatabase<AbilityDef>.GetNamed("UP_WoundKnit"));
        var caravan = new Caravan { faction = Faction.OfPlayer };
        caravan.pawns.Add(traveller);
        Find.WorldObjects.Caravans.Add(caravan);
        var cut = Injure(knitter, 10f);
        var flu = knitter.health.AddHediff(Hd("Flu"));

        Tick(2499);
        Assert.False(knitter.health.hediffSet.HasHediff(Hd("UP_WoundKnitPassive")));
        Tick(2);   // the hour's tick adds it, the next tick acts
        Assert.True(knitter.health.hediffSet.HasHediff(Hd("UP_WoundKnitPassive")));
        Assert.True(traveller.health.hediffSet.HasHediff(Hd("UP_WoundKnitPassive")));
        Assert.False(other.health.hediffSet.HasHediff(Hd("UP_WoundKnitPassive")));
        // One action tends the cut and lowers it by 1, from 10 to 9, and also lowers the flu's
        // severity.
        Assert.True(cut.IsTended());
        Assert.Equal(9f, cut.Severity, 3);
        Assert.Equal(0.495f, flu.Severity, 4);

        // Once the ability is forgotten, the next hourly check removes the passive.
        knitter.GetComp<CompAbilities>().LearnedAbilities.Clear();
        Tick(2500);
        Assert.False(knitter.health.hediffSet.HasHediff(Hd("UP_WoundKnitPassive")));
    }

    [Fact]
    public void HealingOverTimeHealsTheLeastSevereInjuryEachInterval()
    {
        var map = NewGame();
        var pawn = Caster(map);
        var big = Injure(pawn, 10f);
        var small = Injure(pawn, 5f);
        pawn.health.AddHediff(Hd("UP_VitalRenewalHealing"));
        // Only the least severe injury heals, by 2 per interval: from 5 to 3 on the first tick,
        // then to 1 after 1250 more. The larger injury stays at 10.
        Tick(1);
        Assert.Equal(3f, small.Severity, 3);
        Assert.Equal(10f, big.Severity, 3);
        Tick(1250);
        Assert.Equal(1f, small.Severity, 3);
    }
}
