/*
 * Mod entry point: the constructor loads the saved NYSetting into a static field and applies every
 * Harmony patch in the assembly under the package id. The static properties let patches read
 * settings without the mod instance. The settings window draws four checkboxes that write straight
 * into that settings instance; the two emoticon flags have no checkbox.
 */
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;

namespace ForgingDragon;

public class NYMod : Mod
{
    /// <summary>
    /// Set in the constructor; the properties below dereference it, so they must not be read before
    /// the mod is constructed.
    /// </summary>
    public static NYSetting settings;
    public static bool NYAllowOriginalAppearl => settings.NYAllowOriginalAppearl;
    public static bool NYAllowLoongJoin => settings.NYAllowLoongJoin;
    public static bool NYForbidContagion => settings.NYForbidContagion;
    public static bool NYAllowGhoulLoongKillSelf => settings.NYAllowGhoulLoongKillSelf;
    public static bool NYUseEmoticons => settings.NYUseEmoticons;
    public static bool NYOnlyPlayerUseEmoticons => settings.NYOnlyPlayerUseEmoticons;

    public NYMod(ModContentPack content) : base(content)
    {
        settings = GetSettings<NYSetting>();
        new Harmony(content.PackageId).PatchAll();
    }

    public override void DoSettingsWindowContents(Rect inRect)
    {
        base.DoSettingsWindowContents(inRect);
        // The column width is half the rect less 17, e.g. a 600-wide rect gives 291.5-wide
        // columns.
        Listing_Standard listing = new()
        {
            ColumnWidth = (inRect.width - 17f) / 2f
        };
        listing.Begin(inRect);
        Text.Font = GameFont.Small;
        listing.GapLine();
        listing.CheckboxLabeled("NY_AllowOriginalAppearl_Title".Translate(), ref settings.NYAllowOriginalAppearl);
        listing.CheckboxLabeled("NY_AllowLoongJoin_Title".Translate(), ref settings.NYAllowLoongJoin);
        listing.CheckboxLabeled("NY_ForbidContagion_Title".Translate(), ref settings.NYForbidContagion);
        listing.CheckboxLabeled("NY_AllowGhoulLoongKillSelf_Title".Translate(), ref settings.NYAllowGhoulLoongKillSelf);
        listing.End();
    }
    public override string SettingsCategory()
    {
        return "NY_Setting".Translate();
    }
}

public class NYSetting : ModSettings
{
    public bool NYAllowOriginalAppearl;
    public bool NYUseEmoticons = true;
    public bool NYOnlyPlayerUseEmoticons;
    public bool NYAllowLoongJoin = true;
    public bool NYForbidContagion;
    public bool NYAllowGhoulLoongKillSelf = true;

    public override void ExposeData()
    {
        base.ExposeData();
        // Each key matches its field name, and the default passed to Look matches the field
        // initialiser, so a missing key leaves the value a fresh instance has.
        Scribe_Values.Look(ref NYAllowOriginalAppearl, "NYAllowOriginalAppearl", false, false);
        // Joining and ghoul self-kill default to on. Original appearance and contagion ban default
        // to off. NYUseEmoticons and NYOnlyPlayerUseEmoticons are never saved.
        Scribe_Values.Look(ref NYAllowLoongJoin, "NYAllowLoongJoin", true, false);
        Scribe_Values.Look(ref NYForbidContagion, "NYForbidContagion", false, false);
        Scribe_Values.Look(ref NYAllowGhoulLoongKillSelf, "NYAllowGhoulLoongKillSelf", true, false);
    }
}
