/*
 * Runs the map-targeted psycasts end to end on a fresh game from NewGame. Each test places things
 * or terrain, casts with Cast at a cell or thing, and then checks what changed on the map, the
 * caster's psyfocus and the text looked up with Mote and Said. Settings on S are changed inside a
 * test to pin counts, costs and durations to values the assertions can check exactly. Most tests
 * end with a cast that must be refused, and both the message and the absence of any new thing are
 * asserted.
 */
using System.Linq;
using RimWorld;
using UtilityPsycasts;
using Verse;
using static Host;

public class MapAbilityTests
{
    /// <summary>
    /// Returns the first thing of type T in the cell's thing list, or null when there is none, so a
    /// test can assert that nothing was placed.
    /// </summary>
    private static T At<T>(Map map, int x, int z) => C(x, z).GetThingList(map).OfType<T>().FirstOrDefault();

    [Fact]
    public void AssembleBuildsOneConnectedGroupAndCapsTheCharge()
    {
        var map = NewGame();
        var caster = Caster(map, psyfocus: 0.5f);
        // At 1 per blueprint, the five pieces assembled below would cost 5 while the caster holds
        // only 0.5. The final psyfocus of 0 shows that the charge is capped at what the caster
        // has, and the cast still builds everything.
        S.assemblePsyfocusPerBlueprint = 1f;
        var wall = Td("Wall");
        // Three wall blueprints along z 5, a wall frame at (7,6) and a floor blueprint at (5,6)
        // all touch and form one group. The blueprint at (12,12) stands apart from them.
        foreach (var x in new[] { 5, 6, 7 })
            GenConstruct.PlaceBlueprintForBuild(wall, C(x, 5), map, Rot4.North, Faction.OfPlayer, Td("Steel"));
        GenSpawn.Spawn(ThingMaker.MakeThing(wall.frameDef, Td("Steel")), C(7, 6), map);
        GenConstruct.PlaceBlueprintForBuild(DefDatabase<TerrainDef>.GetNamed("WoodPlankFloor"), C(5, 6), map, Rot4.North, Faction.OfPlayer, null);
        var apart = GenConstruct.PlaceBlueprintForBuild(wall, C(12, 12), map, Rot4.North, Faction.OfPlayer, Td("Steel"));

        // Targeting the middle blueprint pulls in the whole touching group: three blueprints, the
        // frame and the floor make the five counted in the mote.
        Cast(caster, "UP_Assemble", 6, 5);
        foreach (var (x, z) in new[] { (5, 5), (6, 5), (7, 5), (7, 6) })
        {
            // Exactly one thing per cell, the finished steel wall, means the blueprint or frame it
            // replaced is gone.
            var built = Assert.Single(C(x, z).GetThingList(map));
            Assert.Equal(wall, built.def);
            Assert.Equal(Td("Steel"), built.Stuff);
        }
        // The floor blueprint becomes terrain and leaves no thing on its cell.
        Assert.Equal("WoodPlankFloor", map.terrainGrid.TerrainAt(C(5, 6)).defName);
        Assert.Empty(C(5, 6).GetThingList(map));
        Assert.True(apart.Spawned);
        Assert.True(Mote("Assembled 5!"));
        Assert.Equal(0f, caster.psychicEntropy.CurrentPsyfocus);

        // (20,20) holds nothing buildable, so the cast is refused.
        Cast(caster, "UP_Assemble", 20, 20);
        Assert.True(Said("No blueprint or frame found at target."));

        // A two-by-two blueprint is one blueprint, built and charged once.
        S.assemblePsyfocusPerBlueprint = 0.1f;
        caster.psychicEntropy.SetInitialPsyfocusLevel(1f);
        GenConstruct.PlaceBlueprintForBuild(Td("Table2x2c"), C(15, 15), map, Rot4.North, Faction.OfPlayer, Td("Steel"));
        Cast(caster, "UP_Assemble", 16, 16);
        Assert.True(Mote("Assembled 1!"));
        // 1 minus the single 0.1 charge is 0.9, and the cast spends a further 0.01. A result of
        // 0.89 therefore shows that the four-cell table was charged once, not four times.
        Assert.Equal(0.89f, caster.psychicEntropy.CurrentPsyfocus, 4);
        // Two opposite corner cells hold the same single table instance.
        Assert.Same(Assert.Single(C(15, 15).GetThingList(map)), Assert.Single(C(16, 16).GetThingList(map)));
    }

    [Fact]
    public void FabricateDropsDistinctMaterialsComponentsAndChanceExtras()
    {
        var map = NewGame();
        var caster = Caster(map);
        // The extras are kept out of the material list so that material kinds can be counted on
        // their own.
        string[] extras = { "ComponentIndustrial", "ComponentSpacer", "MedicineUltratech" };
        Cast(caster, "UP_Fabricate", 5, 5);
        var drop = C(5, 5).GetThingList(map);
        var materials = drop.Where(t => !extras.Contains(t.def.defName)).ToList();
        // Before any setting is changed, two or three material kinds drop, with no kind repeated.
        // The industrial components come as one stack of 3 to 8.
        Assert.InRange(materials.Count, 2, 3);
        Assert.Equal(materials.Count, materials.Select(t => t.def).Distinct().Count());
        Assert.InRange(drop.Single(t => t.def.defName == "ComponentIndustrial").stackCount, 3, 8);

        // Ten forced material kinds plus the three extras, all at chance 1, give 13 distinct defs.
        S.fabricateCountMin = S.fabricateCountMax = 10;
        S.fabricateSpacerChance = S.fabricateGlitterworldChance = 1f;
        Cast(caster, "UP_Fabricate", 8, 8);
        drop = C(8, 8).GetThingList(map);
        Assert.Equal(13, drop.Select(t => t.def).Distinct().Count());
        Assert.InRange(drop.Single(t => t.def.defName == "Steel").stackCount, 35, 80);
        Assert.InRange(drop.Single(t => t.def.defName == "ComponentSpacer").stackCount, 1, 2);
    }

    [Fact]
    public void FertileGroundEnrichesSoilAndMossInRadius()
    {
        var map = NewGame();
        var caster = Caster(map);
        map.baseTerrain = DefDatabase<TerrainDef>.GetNamed("Sand");
        // Near (10,10), only the two soil cells and the mossy cell can be enriched. The soil at
        // (20,20) is outside the radius and must stay plain soil.
        foreach (var c in new[] { C(10, 10), C(11, 10), C(20, 20) }) map.terrainGrid.SetTerrain(c, DefDatabase<TerrainDef>.GetNamed("Soil"));
        map.terrainGrid.SetTerrain(C(10, 11), DefDatabase<TerrainDef>.GetNamed("MossyTerrain"));
        Cast(caster, "UP_FertileGround", 10, 10);
        Assert.True(Said("3 tiles enriched."));
        Assert.Equal(3, map.AllCells.Count(c => map.terrainGrid.TerrainAt(c).defName == "SoilRich"));
        Assert.Equal("Soil", map.terrainGrid.TerrainAt(C(20, 20)).defName);
        // No soil or moss lies within range of (25,5), so the second cast is refused.
        Cast(caster, "UP_FertileGround", 25, 5);
        Assert.True(Said("No convertible terrain in range."));
    }

    [Fact]
    public void HarvestBloomGrowsPlantsInRadiusUpToFull()
    {
        var map = NewGame();
        var caster = Caster(map);
        Plant Sow(int x, int z, float growth) { var p = (Plant)Make("Plant_Potato", map, x, z); p.Growth = growth; return p; }
        // The young plant gains 0.3, going from 0.2 to 0.5. The ripe one at 0.9 would pass full
        // growth and is held at 1. The far plant is outside the radius, so the mote counts two
        // plants.
        var young = Sow(10, 10, 0.2f);
        var ripe = Sow(12, 12, 0.9f);
        var far = Sow(20, 20, 0.2f);
        Cast(caster, "UP_HarvestBloom", 10, 10);
        Assert.Equal(0.5f, young.Growth, 4);
        Assert.Equal(1f, ripe.Growth);
        Assert.Equal(0.2f, far.Growth, 4);
        Assert.True(Mote("2 plants boosted"));
    }

    [Fact]
    public void StoneSpeakCountsOreAndDeepResourcesButNotStone()
    {
        var map = NewGame();
        var caster = Caster(map);
        // Two steel cells and one gold cell are ore, granite is plain stone, and the uranium in
        // the deep resource grid adds a fourth deposit.
        Make("MineableSteel", map, 5, 5);
        Make("MineableSteel", map, 5, 6);
        Make("MineableGold", map, 6, 5);
        Make("Granite", map, 7, 5);
        map.deepResourceGrid.SetAt(C(8, 8), Td("Uranium"), 100);
        Cast(caster, "UP_StoneSpeak", 5, 5);
        Assert.True(Said("Ore revealed (4 deposits): "));
        Assert.True(Said("2× steel"));
        Assert.True(Said("1× gold"));
        Assert.True(Said("1× uranium"));
        // One diamond mote is thrown per deposit, four in all.
        Assert.Equal(4, MoteMaker.Thrown.Count(m => m.text == "◆"));
        Cast(caster, "UP_StoneSpeak", 29, 29);
        Assert.True(Said("No ore deposits found in range."));
    }

    [Fact]
    public void PsychicRepairMendsTheTargetAndItsNeighboursOnly()
    {
        var map = NewGame();
        var caster = Caster(map);
        // The target at (5,5), its diagonal neighbour at (6,6) and a wall three cells away at
        // (8,5) each lose 100 of their 300 hit points.
        var walls = new[] { Make("Wall", map, 5, 5, "Steel"), Make("Wall", map, 6, 6, "Steel"), Make("Wall", map, 8, 5, "Steel") };
        foreach (var w in walls) w.TakeDamage(new DamageInfo(DamageDefOf.Cut, 100f));
        Cast(caster, "UP_PsychicRepair", walls[0]);
        // Only the target and its neighbour return to 300; the distant wall stays at 200.
        Assert.Equal(new[] { 300, 300, 200 }, walls.Select(w => w.HitPoints));
    }

    [Fact]
    public void VineTrapSnaresOutsidersWhoDoNotKnowOfIt()
    {
        var map = NewGame();
        var caster = Caster(map);
        // The trap is given the hostile faction, and the test still expects it to report that the
        // hostile raider does not know of it.
        Cast(caster, "UP_VineTrap", 15, 15);
        var trap = At<Building_VineTrap>(map, 15, 15);
        trap.SetFaction(Hostile);
        var raider = Spawn("Colonist", Hostile, map, 14, 15);
        var colonist = Caster(map, 16, 15);
        Assert.False(trap.KnowsOfTrap(raider));
        // Both pawns step onto the trap. After one tick the raider has a single 15-severity injury
        // plus the trapped hediff, and the player colonist has no hediffs at all.
        raider.Position = C(15, 15);
        colonist.Position = C(15, 15);
        Tick(1);
        Assert.Equal(15f, raider.health.hediffSet.hediffs.OfType<Hediff_Injury>().Single().Severity);
        Assert.True(raider.health.hediffSet.HasHediff(Hd("UP_VineTrapped")));
        Assert.Empty(colonist.health.hediffSet.hediffs);

        // Once the trap belongs to the player, the player colonist counts as knowing of it.
        trap.SetFaction(Faction.OfPlayer);
        Assert.True(trap.KnowsOfTrap(colonist));
    }

    [Fact]
    public void VerdantWallRisesAcrossTheLineStabsOutsidersAndWithers()
    {
        var map = NewGame();
        var caster = Caster(map);
        // One hour is 2500 ticks, exactly the 30 plus 2470 ticks passed below, so the walls must
        // be gone by the end.
        S.verdantWallDurationHours = 1f;
        // This player wall stands on the line the thorn wall rises along.
        var ours = Make("Wall", map, 7, 15, "Steel");
        ours.SetFaction(Faction.OfPlayer);
        var raider = Spawn("Colonist", Hostile, map, 12, 15);
        Cast(caster, "UP_VerdantWall", 10, 15);
        // Segments are expected along z 15 from x 5 to 15, skipping the occupied x 7: eleven cells
        // less one gives the ten reported.
        var xs = map.listerThings.OfType<Building_ThornWall>().Select(t => t.Position).ToList();
        Assert.All(xs, c => Assert.Equal(15, c.z));
        Assert.Equal(Enumerable.Range(5, 11).Where(x => x != 7), xs.Select(c => c.x).OrderBy(x => x));
        Assert.True(Said("10 thorn wall segments erupted."));

        // The raider at (12,15) stands on a segment and takes an 8-severity injury within 30
        // ticks. The caster is not hurt.
        Tick(30);
        Assert.Equal(8f, raider.health.hediffSet.hediffs.OfType<Hediff_Injury>().Single().Severity);
        Assert.Empty(caster.health.hediffSet.hediffs);
        Tick(2470);
        Assert.Empty(map.listerThings.OfType<Building_ThornWall>());
        // Withering removes only thorn walls, so the player's wall remains.
        Assert.True(ours.Spawned);
    }

    [Fact]
    public void RootNetworkCarriesMovingColonistsAndKeepsItsLinkThroughASave()
    {
        var map = NewGame();
        var caster = Caster(map);
        // A caster targeting its own cell gets no portal.
        var still = Caster(map, 5, 5);
        Cast(still, "UP_RootNetwork", 5, 5);
        Assert.Null(At<Building_RootPortal>(map, 5, 5));

        // A portal appears at (10,10), where this caster stands, paired with the one at the target
        // (20,20).
        Cast(caster, "UP_RootNetwork", 20, 20);
        var near = At<Building_RootPortal>(map, 10, 10);
        Assert.Equal(C(20, 20), near.GetComp<CompRootPortal>().PairedPortal.Position);
        // Once the caster is moving, it arrives at the far portal within 30 ticks instead of still
        // walking toward (22,22).
        caster.pather.StartPath(C(22, 22));
        Tick(30);
        Assert.Equal(C(20, 20), caster.Position);

        // After a reload, each portal must reference the other's loaded instance, in both
        // directions.
        var loaded = Reload().maps[0];
        var a = At<Building_RootPortal>(loaded, 10, 10);
        var b = At<Building_RootPortal>(loaded, 20, 20);
        Assert.Same(b, a.GetComp<CompRootPortal>().PairedPortal);
        Assert.Same(a, b.GetComp<CompRootPortal>().PairedPortal);
    }

    [Fact]
    public void NetworkTrapSendsHostilesAndManhuntersToItsExit()
    {
        var map = NewGame();
        var caster = Caster(map);
        // The entrance is at the caster's cell (10,10) and the exit at (20,20). A raider, a
        // neutral visitor and a manhunting wild muffalo are spawned on the entrance.
        Cast(caster, "UP_NetworkTrap", 20, 20);
        var raider = Spawn("Colonist", Hostile, map, 10, 10);
        var visitor = Spawn("Colonist", Neutral, map, 10, 10);
        var muffalo = Spawn("Muffalo", null, map, 10, 10);
        muffalo.mindState.mentalStateHandler.TryStartMentalState(DefDatabase<MentalStateDef>.GetNamed("Manhunter"));
        // After 30 ticks the raider and the manhunter are at the exit, while the neutral visitor
        // and the caster have not moved.
        Tick(30);
        Assert.Equal(C(20, 20), raider.Position);
        Assert.Equal(C(20, 20), muffalo.Position);
        Assert.Equal(C(10, 10), visitor.Position);
        Assert.Equal(C(10, 10), caster.Position);

        var other = Caster(map, 5, 5);
        // A player wall on the chosen exit cell makes placement fail, and no entrance is left at
        // the other caster's cell (5,5).
        Make("Wall", map, 25, 25, "Steel").SetFaction(Faction.OfPlayer);
        Cast(other, "UP_NetworkTrap", 25, 25);
        Assert.True(Said("Cannot place network trap exit"));
        Assert.Null(At<Building_NetworkTrap>(map, 5, 5));
    }

    [Fact]
    public void WildSummonBringsAPlayerGroupOfOneKindUnderTheCap()
    {
        var map = NewGame();
        var caster = Caster(map);
        // With wildSummonMaxCombatPower at 120 and wildSummonBudget at 200, a single kind is
        // summoned: two if it is muffalo, three for any other kind.
        S.wildSummonMaxCombatPower = 120f;
        S.wildSummonBudget = 200f;
        Cast(caster, "UP_WildSummon", 20, 20);
        var animals = map.mapPawns.AllPawnsSpawned.Where(p => p != caster).ToList();
        var kind = Assert.Single(animals.Select(p => p.kindDef).Distinct());
        Assert.Equal(kind.defName == "Muffalo" ? 2 : 3, animals.Count);
        // Every summoned animal belongs to the player and lands within 2 cells of the target.
        Assert.All(animals, p => Assert.True(p.Faction == Faction.OfPlayer && p.Position.InHorDistOf(C(20, 20), 2f)));

        // At 50 no animal kind qualifies, and the cast is refused.
        S.wildSummonMaxCombatPower = 50f;
        Cast(caster, "UP_WildSummon", 20, 20);
        Assert.True(Said("No suitable animals found."));
    }

    [Fact]
    public void IceDomeCastRaisesADomeThatCoolsEnclosedRoomsAndCanBeDismissed()
    {
        var map = NewGame();
        var caster = Caster(map, 20, 20);
        // Walls on the square from 5 to 11 enclose a room. Cells that already hold a wall from an
        // earlier side are skipped, so corners are not built twice.
        for (int i = 5; i <= 11; i++)
            foreach (var c in new[] { C(i, 5), C(i, 11), C(5, i), C(11, i) })
                if (!c.GetThingList(map).Any()) Make("Wall", map, c.x, c.z, "Steel");
        var inside = C(7, 7).GetRoom(map);
        var outside = C(3, 8).GetRoom(map);
        // Different starting temperatures inside and outside let any change be told apart.
        inside.Temperature = 30f;
        outside.Temperature = 0f;
        Cast(caster, "UP_IceDome", 8, 8);
        var dome = At<ThingWithComps>(map, 8, 8);
        Assert.Equal("UP_IceDome", dome.def.defName);
        Assert.Equal(0.95f, caster.psychicEntropy.CurrentPsyfocus, 3);
        // Sixty ticks cool the enclosed room by 0.6, to 29.4, and leave the outside room
        // untouched.
        Tick(60);
        Assert.Equal(29.4f, inside.Temperature, 3);
        Assert.Equal(0f, outside.Temperature);
        // The dome offers a dismiss gizmo, and using it destroys the dome at once.
        dome.GetGizmos().OfType<Command_Action>().Single(g => g.defaultLabel == "Dismiss ice dome").ProcessInput();
        Assert.True(dome.Destroyed);

        // A pawn that was never spawned casts at (15,15), and nothing appears there.
        var away = PawnGenerator.GeneratePawn(DefDatabase<PawnKindDef>.GetNamed("Colonist"), Faction.OfPlayer);
        Ability(away, "UP_IceDome").Cast(new RimWorld.Planet.GlobalTargetInfo(C(15, 15), map));
        Assert.Empty(C(15, 15).GetThingList(map));
    }
}
