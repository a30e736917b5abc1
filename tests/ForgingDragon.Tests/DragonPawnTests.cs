/*
 * Checks how the dragon body and head types behave in play. It covers which apparel a dragon may
 * wear and how that apparel scores. It covers which body and head a dragon or gene carrier gets
 * across ages, gene changes, growing up, ghoul conversion and save and load. It also covers which
 * graphics draw when alive, rotting, desiccated and as a ghoul. Gear registers each apparel def in
 * the DefDatabase before making the item. Can requires both the equip check and the def-level
 * PawnCanWear check to pass.
 */
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using UnityEngine;
using Verse;
using Xunit;

namespace ForgingDragon.Tests;

public class DragonPawnTests : ModTest
{
    static BodyTypeDef DBody => Def<BodyTypeDef>("ForgingDragonBody");
    static HeadTypeDef DHead => Def<HeadTypeDef>("ForgingDragonHead");

    static Apparel Gear(string name, string layer, BodyPartGroupDef group, DragonGeneApparel ext = null)
    {
        // The mod extension is attached only when one is passed in. It lists the allowed body or
        // head types for that piece.
        var def = new ThingDef { defName = name, thingClass = typeof(Apparel), apparel = new ApparelProperties { layers = { Def<ApparelLayerDef>(layer) }, bodyPartGroups = { group } } };
        if (ext != null)
        {
            def.modExtensions = new List<DefModExtension> { ext };
        }
        DefDatabase<ThingDef>.Add(def);
        return (Apparel)ThingMaker.MakeThing(def);
    }

    static bool Can(Apparel a, Pawn p) => EquipmentUtility.CanEquip(a, p, out _) && a.def.apparel.PawnCanWear(p);

    [Fact]
    public void ApparelFit()
    {
        var d = MakeDragon();
        var h = MakePawn(x: 12);
        var shirt = Gear("T3Shirt", "OnSkin", BodyPartGroupDefOf.Torso);
        var hat = Gear("T3Hat", "Overhead", BodyPartGroupDefOf.UpperHead);
        var fit = Gear("T3Fit", "Shell", BodyPartGroupDefOf.Torso, new DragonGeneApparel { allowedBodyTypes = new() { DBody } });
        var male = Gear("T3Male", "Shell", BodyPartGroupDefOf.Torso, new DragonGeneApparel { allowedBodyTypes = new() { BodyTypeDefOf.Male } });
        var helm = Gear("T3Helm", "Overhead", BodyPartGroupDefOf.FullHead, new DragonGeneApparel { allowedHeadTypes = new() { DHead }, allowedBodyTypes = new() { BodyTypeDefOf.Male } });
        // Ordinary torso apparel is refused for a dragon, with the translated reason, at both the
        // equip level and the def level.
        Assert.False(EquipmentUtility.CanEquip(shirt, d, out string why));
        Assert.Equal("NY_NotFitBody".Translate(), why);
        Assert.False(shirt.def.apparel.PawnCanWear(d));
        Assert.False(Can(hat, d));
        Assert.False(Can(male, d));
        // A belt-layer item without any whitelist still fits.
        Assert.True(Can(Gear("T3Belt", "Belt", BodyPartGroupDefOf.Torso), d));
        Assert.True(Can(fit, d));
        // The helm lists only Male as a body type, yet it fits because its head list names the
        // dragon head.
        Assert.True(Can(helm, d));
        // Unfit apparel scores -1001. Fitting apparel scores 0.2, the same as a shirt on a human.
        Assert.Equal(-1001f, JobGiver_OptimizeApparel.ApparelScoreGain(d, shirt, null));
        Assert.Equal(0.2f, JobGiver_OptimizeApparel.ApparelScoreGain(d, fit, null), 4);
        Assert.True(Can(shirt, h) && Can(hat, h));
        Assert.Equal(0.2f, JobGiver_OptimizeApparel.ApparelScoreGain(h, shirt, null), 4);
        // The result is stored before the setting is turned off again, so a failed assertion
        // cannot leave the flag on for other tests.
        NYMod.settings.NYAllowOriginalAppearl = true;
        bool allowed = Can(shirt, d) && Can(hat, d);
        NYMod.settings.NYAllowOriginalAppearl = false;
        Assert.True(allowed);
    }

    [Fact]
    public void BodyAndHeadTypes()
    {
        // Ages 1, 5 and 25 all yield the dragon body and head, while a human of age 5 gets the
        // Child body.
        foreach (float age in new[] { 1f, 5f, 25f })
        {
            var p = MakeDragon(age, false);
            Assert.Same(DBody, p.story.bodyType);
            Assert.Same(DHead, p.story.headType);
        }
        Assert.Same(BodyTypeDefOf.Child, MakePawn(age: 5f, spawn: false).story.bodyType);
        var h = MakePawn();
        var vanilla = h.story.bodyType;
        int dirty = h.Drawer.renderer.graphicsDirtied;
        // Adding the gene switches body and head and dirties the render graphics. Removing it
        // restores the earlier body.
        var gene = h.genes.AddGene(LoongDefOf.NY_gene_ForgingDragonCB, false);
        Assert.Same(DBody, h.story.bodyType);
        Assert.Same(DHead, h.story.headType);
        Assert.True(h.Drawer.renderer.graphicsDirtied > dirty);
        h.genes.RemoveGene(gene);
        Assert.Same(vanilla, h.story.bodyType);
        // Notify_GenesChanged is called through reflection with a null gene. This shows that a
        // bare notification does not bring the dragon body back.
        HarmonyLib.AccessTools.Method(typeof(Pawn_GeneTracker), "Notify_GenesChanged").Invoke(h.genes, new object[] { null });
        Assert.Same(vanilla, h.story.bodyType);

        var c = MakeDragon(12f, x: 14);
        c.story.bodyType = BodyTypeDefOf.Child;
        // Thirteen years is 13 × 3600000 ticks. Crossing that age after the body was forced to
        // Child restores DBody.
        c.ageTracker.AgeBiologicalTicks = 13 * 3600000L;
        Assert.Same(DBody, c.story.bodyType);

        var d = MakeDragon();
        d.health.AddHediff(HediffMaker.MakeHediff(HediffDefWith(typeof(HediffWithComps), new HediffCompProperties { compClass = typeof(HC_CheckGeneBody) }), d));
        MutantUtility.SetPawnAsMutantInstantly(d, MutantDefOf.Ghoul);
        d.story.bodyType = BodyTypeDefOf.Male;
        // HC_CheckGeneBody acts only once 3001 ticks have passed. At 3000 the forced Male body
        // remains, and one tick later DBody is back.
        Tick(3000);
        Assert.Same(BodyTypeDefOf.Male, d.story.bodyType);
        Tick(1);
        Assert.Same(DBody, d.story.bodyType);
        var ghoul = d.genes.GetGene(LoongDefOf.NY_gene_ForgingDragonGhoul);
        Assert.NotNull(ghoul);
        d.genes.RemoveGene(ghoul);
        // Ghoul conversion added the ghoul gene. After it is removed, another check cycle does not
        // add it again.
        Tick(3001);
        Assert.False(d.genes.HasActiveGene(LoongDefOf.NY_gene_ForgingDragonGhoul));
    }

    [Fact]
    public void ChildBodyKeptOnLoad()
    {
        var c = MakeDragon(5f);
        // A child dragon's body survives a save and load round trip. The log must also show the
        // transpiler's success line.
        var s = Scribe.LoadFromXml<Pawn_StoryTracker>(Scribe.SaveToXml(c.story), c);
        Assert.Same(DBody, s.bodyType);
        Assert.Contains("[ForgingDragon] Transpile success.", Log.Messages);
    }

    [Fact]
    public void Graphics()
    {
        var d = MakeDragon();
        var body = d.Drawer.renderer.renderTree.nodes.OfType<PawnRenderNode_Body>().Single();
        var skin = d.story.SkinColor;
        var g = body.GraphicFor(d);
        // A living dragon's body uses the naked graphic path, the CutoutComplex shader and the
        // skin colour.
        Assert.Equal((DBody.bodyNakedGraphicPath, "CutoutComplex", skin), (g.path, g.shader.name, g.color));
        Assert.Equal(DHead.graphicPath, DHead.GetGraphic(d, Color.white).path);
        d.Kill(null);
        var rot = d.Corpse.GetComp<CompRottable>();
        // RotProgress is in ticks. Three days gives the rotting look: Cutout shader and rotten
        // colour. Twenty days switches to the desiccated body and the skull head.
        rot.RotProgress = 3 * 60000f;
        g = body.GraphicFor(d);
        Assert.Equal((DBody.bodyNakedGraphicPath, "Cutout", PawnRenderUtility.GetRottenColor(skin)), (g.path, g.shader.name, g.color));
        rot.RotProgress = 20 * 60000f;
        Assert.Equal("Things/Pawn/ForgingDragon/Bodies/Dessicated_ForgingDragon", body.GraphicFor(d).path);
        Assert.Equal(LoongDefOf.ForgingDragonHeadSkull.graphicPath, DHead.GetGraphic(d, Color.white).path);

        var gh = MakeDragon(x: 14);
        MutantUtility.SetPawnAsMutantInstantly(gh, MutantDefOf.Ghoul);
        Assert.Equal(LoongDefOf.ForgingDragonHeadGhoul.graphicPath, DHead.GetGraphic(gh, Color.white).path);
        Assert.Equal(LoongDefOf.ForgingDragonBodyGhoul.bodyNakedGraphicPath, body.GraphicFor(gh).path);

        // For DBody the belt scale is multiplied by the female scale: (2, 1) × (0.5, 0.8) = (1,
        // 0.8). Male keeps the plain belt scale (2, 1).
        var w = new WornGraphicData { beltScale = new Vector2(2f, 1f), female = { Scale = new Vector2(0.5f, 0.8f) } };
        Assert.Equal(new Vector2(1f, 0.8f), w.BeltScaleAt(DBody));
        Assert.Equal(new Vector2(2f, 1f), w.BeltScaleAt(BodyTypeDefOf.Male));
    }
}
