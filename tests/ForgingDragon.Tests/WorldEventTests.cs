/*
 * Runs the mod's incidents, its special pawn set maker and its beacon join comp against the test
 * map. Run wraps each worker class in a throwaway IncidentDef. Results are read from the single
 * letter, the spawned things and pawns, the lords and the quest list.
 */
using System;
using System.Linq;
using RimWorld;
using RimWorld.Planet;
using RimWorld.QuestGen;
using Verse;
using Xunit;

namespace ForgingDragon.Tests;

public class WorldEventTests : ModTest
{
    private static readonly FactionDef Union = LoongDefOf.NY_ForgingDragonUnion;

    /// <summary>
    /// Returns whether the worker fired. Both letter fields are filled so the worker has text to
    /// send.
    /// </summary>
    private bool Run(Type worker) => new IncidentDef { defName = "T", workerClass = worker, letterLabel = "L", letterText = "T" }.Worker.TryExecute(new IncidentParms { target = map });

    private static Letter Letter => Find.LetterStack.LettersListForReading.Single();

    [Fact]
    public void DigSurvivalOpensDownedUnionPawns()
    {
        // The incident fails while the map has no pawn, and succeeds once one exists.
        Assert.False(Run(typeof(IncidentWorker_DigSurvival)));
        Pawn c = MakePawn();
        Assert.True(Run(typeof(IncidentWorker_DigSurvival)));
        var s = (LoongGroundSpawner)Letter.lookTargets.PrimaryTarget.Thing;
        Assert.True(s.Spawned && s.Position == c.Position);
        // With raid set, after 300 ticks the spawner is gone and has left a downed farmer and a
        // downed hermit of the Union faction within 3 cells. A single assault lord owns exactly
        // those two pawns.
        s.raid = true;
        Tick(300);
        Assert.True(s.Destroyed);
        var ps = map.mapPawns.AllPawnsSpawned.Where(p => p != c).ToList();
        Assert.Equal(new[] { LoongDefOf.NY_DragonFarmer, LoongDefOf.NY_DragonHermit }, ps.Select(p => p.kindDef));
        Assert.All(ps, p => Assert.True(p.Downed && p.Faction.def == Union && p.Position.DistanceTo(c.Position) < 3f));
        var lord = map.lordManager.lords.Single();
        Assert.Equal(ps, lord.ownedPawns);
        Assert.IsType<LordJob_AssaultColony>(lord.LordJob);
    }

    [Fact]
    public void ImmortalIronMeteorite()
    {
        Assert.True(Run(typeof(IncidentWorker_ImmortalIronImpact)));
        Assert.Equal(LetterDefOf.PositiveEvent, Letter.def);
        var sky = map.listerThings.AllThings.OfType<Skyfaller>().Single();
        Assert.Equal(sky.Position, Letter.lookTargets.PrimaryTarget.Cell);
        // After 60 ticks the skyfaller has landed, and the only thing on the map is an immortal
        // iron stack of 20 to 30.
        Tick(60);
        Thing iron = map.listerThings.AllThings.Single();
        Assert.Equal("NY_ImmortalIron", iron.def.defName);
        Assert.InRange(iron.stackCount, 20, 30);
    }

    [Fact]
    public void BerserkGhoulFighterDropsByPod()
    {
        MakePawn();
        Assert.True(Run(typeof(IncidentWorker_TurningGhoulPod)));
        var g = (Pawn)Letter.lookTargets.PrimaryTarget.Thing;
        Assert.Equal(LetterDefOf.ThreatSmall, Letter.def);
        // The ghoul arrives by pod, so it is not spawned until the pod lands within 110 ticks.
        Assert.False(g.Spawned);
        Tick(110);
        Assert.True(g.Spawned);
        Assert.Equal(LoongDefOf.NY_LoongFighterTurningGhoul, g.kindDef);
        Assert.Equal(Union, g.Faction.def);
        Assert.Equal(MentalStateDefOf.Berserk, g.mindState.mentalStateHandler.CurStateDef);
        // With the Union faction removed, the ghoul falls back to the hostile ancients.
        Find.FactionManager.AllFactionsListForReading.RemoveAll(f => f.def == Union);
        Run(typeof(IncidentWorker_TurningGhoulPod));
        Assert.Equal(Faction.OfAncientsHostile, ((Pawn)Find.LetterStack.LettersListForReading[1].lookTargets.PrimaryTarget.Thing).Faction);
    }

    [Fact]
    public void SpecialPawnSet()
    {
        var maker = new ThingSetMaker_PawnSpecial { pawnKind = LoongDefOf.NY_DragonHermit, downed = true };
        var p = (Pawn)maker.Generate().Single();
        Assert.True(p.Downed);
        Assert.Equal(LoongDefOf.NY_DragonHermit, p.kindDef);
        Assert.Equal(Union, p.Faction.def);
        // The downed field alone decides whether the generated pawn starts downed.
        maker.downed = false;
        Assert.False(((Pawn)maker.Generate().Single()).Downed);
    }

    [Fact]
    public void FuelledBeaconMakesJoinQuest()
    {
        var kind = LoongDefOf.NY_DragonFarmer;
        var quest = new QuestScriptDef { defName = "TestJoin", root = new QuestNode_Root_LoongWandererJoin() };
        var def = new ThingDef { defName = "TestBeacon", label = "beacon", tickerType = TickerType.Normal, comps = { new CompProperties_Refuelable(), new TCP_JoinPawn { pawnKind = kind, quest = quest, ticks = 5, point = 100 } } };
        DefDatabase<ThingDef>.Add(def);
        var quests = Find.QuestManager.QuestsListForReading;
        var b = (ThingWithComps)GenSpawn.Spawn(def, new IntVec3(5, 0, 5), map);
        // The beacon counts toward its 5 ticks only while fuelled, unfogged and with joining
        // allowed, so these 25 ticks give no quest.
        Tick(10);
        b.GetComp<CompRefuelable>().Refuel(10f);
        map.fogGrid.fogged.Add(b.Position);
        Tick(10);
        map.fogGrid.fogged.Clear();
        NYMod.settings.NYAllowLoongJoin = false;
        Tick(5);
        NYMod.settings.NYAllowLoongJoin = true;
        Assert.Empty(quests);
        // Three ticks are counted, then the beacon is saved, destroyed, reloaded and respawned.
        // The 4th tick still gives no quest and the 5th makes it, so the count survives reload.
        Tick(3);
        string xml = Scribe.SaveToXml(b);
        b.Destroy();
        b = Scribe.LoadFromXml<ThingWithComps>(xml);
        GenSpawn.Spawn(b, b.Position, map, respawningAfterLoad: true);
        b.GetComp<CompRefuelable>().Refuel(10f);
        Tick(1);
        Assert.Empty(quests);
        Tick(1);
        Pawn p = quests.Single().pawns.Single();
        Assert.Equal(kind, p.kindDef);
        Assert.Equal(Union, p.Faction.def);
        Assert.True(p.IsWorldPawn());
        // Generating the quest directly from an empty slate gives an ancient soldier instead of
        // the beacon's pawn kind.
        QuestUtility.GenerateQuestAndMakeAvailable(quest, new Slate());
        Assert.Equal(PawnKindDefOf.AncientSoldier, quests[1].pawns.Single().kindDef);
    }
}
