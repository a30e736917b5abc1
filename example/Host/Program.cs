/*
 * Loads the mod found in the nearest folder above the running program, then prints the first mod's
 * name and id, the number of methods Harmony has patched and each error logged during loading. It
 * then draws the first mod's settings window once. If a row number is given as the first argument,
 * it marks that row's label as a pending click, draws the window again and writes the settings. It
 * ends by printing every settings row with its checkbox state.
 */
using System;
using System.IO;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Verse;

namespace ForgingDragon.Example;

/// <summary>Does the host's part: starts the stand-in game over the mod folder and shows what the start did.</summary>
public static class Program
{
    public static void Main(string[] args)
    {
        PlayDataLoader.LoadAllPlayData(FindModFolder());
        ModContentPack pack = LoadedModManager.RunningModsListForReading[0];
        Console.WriteLine($"Mod: {pack.Name} ({pack.PackageId})");
        Console.WriteLine($"Harmony patched methods: {Harmony.GetAllPatchedMethods().Count()}");
        Console.WriteLine($"Errors logged during the start: {Log.Errors.Count}");
        foreach (string error in Log.Errors)
        {
            Console.WriteLine("  " + error);
        }
        Mod mod = LoadedModManager.ModHandles[0];
        Console.WriteLine($"Settings: {mod.SettingsCategory()}");
        mod.DoSettingsWindowContents(new Rect(0f, 0f, 800f, 600f));
        if (args.Length > 0)
        {
            // args[0] is 1-based, so "3" picks Rows[2]. A non-numeric value or a number outside
            // the rows throws.
            Listing_Standard.PendingClick = Listing_Standard.Rows[int.Parse(args[0]) - 1].label;
            mod.DoSettingsWindowContents(new Rect(0f, 0f, 800f, 600f));
            mod.WriteSettings();
            Console.WriteLine($"Clicked row {args[0]} and wrote the settings.");
        }
        foreach ((string label, bool value) in Listing_Standard.Rows)
        {
            Console.WriteLine($"  [{(value ? "x" : " ")}] {label}");
        }
    }

    private static string FindModFolder()
    {
        string dir = AppDomain.CurrentDomain.BaseDirectory;
        // Climbs one directory per step. At a root, GetDirectoryName gives null, so null is
        // returned when no About/About.xml is found.
        while (dir != null && !File.Exists(Path.Combine(dir, "About", "About.xml")))
        {
            dir = Path.GetDirectoryName(dir);
        }
        return dir;
    }
}
