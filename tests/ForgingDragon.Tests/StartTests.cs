/*
 * Checks mod start-up: exactly one mod handle loads under the expected package id, with no start
 * errors, at least 16 Harmony-patched methods and every DefOf field bound. Also drives the
 * settings window through the test Listing_Standard, clicks a row by its label, and reads the
 * written config file back.
 */
using System.IO;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Verse;
using Xunit;

namespace ForgingDragon.Tests;

public class StartTests : ModTest
{
    [Fact]
    public void StartLoadsModAppliesPatchesAndBindsDefOfs()
    {
        Assert.IsType<NYMod>(LoadedModManager.ModHandles.Single());
        Assert.Equal("forgingdragon.ny", LoadedModManager.RunningModsListForReading[0].PackageId);
        Assert.Empty(ModFixture.StartErrors);
        Assert.True(Harmony.GetAllPatchedMethods().Count() >= 16);
        foreach (var field in typeof(LoongDefOf).GetFields().Concat(typeof(DragonDefOf).GetFields()))
        {
            Assert.NotNull(field.GetValue(null));
        }
    }

    [Fact]
    public void SettingsWindowFlipsAndSaves()
    {
        Mod mod = LoadedModManager.ModHandles[0];
        Assert.Equal("Forging Dragon", mod.SettingsCategory());
        mod.DoSettingsWindowContents(new Rect(0f, 0f, 800f, 600f));
        // The rows show the current checkbox values in order, with only the second and fourth on
        // by default.
        Assert.Equal(new[] { false, true, false, true }, Listing_Standard.Rows.Select(r => r.value));
        string label = Listing_Standard.Rows[0].label;
        Assert.Equal("NY_AllowOriginalAppearl_Title".Translate(), label);
        // PendingClick makes the next draw act as a click on the row with this label, flipping its
        // setting.
        Listing_Standard.PendingClick = label;
        mod.DoSettingsWindowContents(new Rect(0f, 0f, 800f, 600f));
        Assert.True(NYMod.NYAllowOriginalAppearl);
        mod.WriteSettings();
        NYSetting read = Scribe.LoadFromXml<NYSetting>(File.ReadAllText(Directory.GetFiles(ModFixture.ConfigDir).Single()));
        // The in-memory flag is reset after the file is read, so later tests start from the
        // default, while the assertion still checks the saved copy.
        NYMod.settings.NYAllowOriginalAppearl = false;
        Assert.True(read.NYAllowOriginalAppearl && read.NYAllowLoongJoin && read.NYUseEmoticons);
    }
}
