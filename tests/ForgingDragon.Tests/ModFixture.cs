/*
 * Loads the mod's play data once from the repository root into the host, under a fresh temporary
 * config folder, and keeps any errors logged during that load in StartErrors. xUnit shares one
 * ModFixture across every test class in the "Mod" collection, so it is built before any ModTest
 * constructor runs. Each ModTest then starts a new Game with one Map and seeds Rand at 1. It also
 * offers helpers to make pawns or dragon pawns, build hediff defs and advance ticks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RimWorld;
using Verse;
using Xunit;

namespace ForgingDragon.Tests;

/// <summary>Starts the mod once in the stand-in host, as the game does, over the repo root.</summary>
public class ModFixture
{
    public static readonly string RepoRoot = FindRoot();
    /// <summary>
    /// A new GUID on each run keeps runs from sharing a config folder.
    /// </summary>
    public static readonly string ConfigDir = Path.Combine(Path.GetTempPath(), "fd-tests-" + Guid.NewGuid().ToString("N"));
    public static List<string> StartErrors;

    public ModFixture()
    {
        // Set before the load below, so the folder is already named when play data loads.
        Environment.SetEnvironmentVariable("RIMWORLD_CONFIG_DIR", ConfigDir);
        // Loaded stops a second load if the fixture is built again, and StartErrors then stays as
        // the first load left it.
        if (!PlayDataLoader.Loaded)
        {
            PlayDataLoader.LoadAllPlayData(RepoRoot);
            StartErrors = Log.Errors.ToList();
        }
    }

    private static string FindRoot()
    {
        string dir = AppDomain.CurrentDomain.BaseDirectory;
        // Walks up from the test binaries to the first folder that holds About/About.xml. If there
        // is none, GetDirectoryName reaches null at the root and Path.Combine throws.
        while (!File.Exists(Path.Combine(dir, "About", "About.xml")))
        {
            dir = Path.GetDirectoryName(dir);
        }
        return dir;
    }
}

[CollectionDefinition("Mod")]
public class ModCollection : ICollectionFixture<ModFixture>
{
}

/// <summary>Small helpers the job tests share: a fresh game with a map, pawns from kinds, defs with given parts.</summary>
[Collection("Mod")]
public abstract class ModTest
{
    protected readonly Map map;

    protected ModTest()
    {
        Current.Game = new Game();
        map = new Map();
        Find.Maps.Add(map);
        // A fixed seed makes Rand results, such as shots that miss, repeat across runs.
        Rand.Seed = 1;
        Messages.Sent.Clear();
    }

    protected static T Def<T>(string defName) where T : Def => DefDatabase<T>.GetNamed(defName);

    protected Pawn MakePawn(string kind = "Colonist", XenotypeDef xenotype = null, float age = 25f, Faction faction = null, bool spawn = true, int x = 10)
    {
        // Uses the player faction unless another is given, and forces the xenotype and biological
        // age.
        var request = new PawnGenerationRequest(Def<PawnKindDef>(kind), faction ?? Faction.OfPlayer) { ForcedXenotype = xenotype, FixedBiologicalAge = age };
        Pawn pawn = PawnGenerator.GeneratePawn(request);
        if (spawn)
        {
            // Every pawn goes on z = 10 at column x, so tests pass different x values to keep
            // pawns in separate cells.
            GenSpawn.Spawn(pawn, new IntVec3(x, 0, 10), map);
        }
        return pawn;
    }

    protected Pawn MakeDragon(float age = 25f, bool spawn = true, int x = 10) => MakePawn(xenotype: LoongDefOf.NY_ForgingDragonCB, age: age, spawn: spawn, x: x);

    /// <summary>
    /// Every def built here has the same defName, TestHediff, and a maxSeverity of 10.
    /// </summary>
    protected static HediffDef HediffDefWith(Type hediffClass, params HediffCompProperties[] comps) => new HediffDef { defName = "TestHediff", label = "test hediff", hediffClass = hediffClass, comps = comps.ToList(), maxSeverity = 10f };

    protected static void Tick(int ticks)
    {
        for (int i = 0; i < ticks; i++)
        {
            Find.TickManager.DoSingleTick();
        }
    }
}
