/*
 * Tests the effects tied to a gene carrying the DragonGene extension: forced female gender, a
 * hediff on the head, and custom meat and leather. The meat and leather are stored in
 * StaticCollectionsClass dictionaries keyed by pawn. All of these appear when the gene is added,
 * go when it is removed, and return when the gene tracker is loaded. The file also checks
 * butchering output, the baby's xenotype and hybrid flag, the zero chance of relations involving
 * dragons, and the ghoul dragon conversion with its severity-driven hediff.
 */
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse;
using Xunit;

namespace ForgingDragon.Tests;

public class GeneTests : ModTest
{
    /// <summary>
    /// Ext is one static instance shared by every test in this class, so any change to it is seen
    /// by all of them.
    /// </summary>
    private static readonly DragonGene Ext = new() { forceFemale = true, hediff = HediffDefWith(typeof(HediffWithComps)), bodyPart = Def<BodyPartDef>("Head"), customMeat = new ThingDef { defName = "TestMeat" }, customLeather = new ThingDef { defName = "TestLeather" } };

    private static GeneDef TestGene()
    {
        var def = new GeneDef { defName = "TestDragonGene", modExtensions = new List<DefModExtension> { Ext } };
        DefDatabase<GeneDef>.Add(def);
        return def;
    }

    [Fact]
    public void GeneEffectsFollowTheGene()
    {
        var p = MakePawn();
        p.gender = Gender.Male;
        var gene = p.genes.AddGene(TestGene(), true);
        var hs = p.health.hediffSet;
        Assert.Equal(Gender.Female, p.gender);
        Assert.Equal("Head", hs.GetFirstHediffOfDef(Ext.hediff).Part.def.defName);
        Assert.Same(Ext.customMeat, StaticCollectionsClass.meat_gene[p]);
        Assert.Same(Ext.customLeather, StaticCollectionsClass.leather_gene[p]);
        // The tracker is saved while the gene is still present, so loading it later brings the
        // gene back.
        var xml = Scribe.SaveToXml(p.genes);
        p.genes.RemoveGene(gene);
        Assert.False(hs.HasHediff(Ext.hediff));
        Assert.False(StaticCollectionsClass.meat_gene.ContainsKey(p) || StaticCollectionsClass.leather_gene.ContainsKey(p));
        p.gender = Gender.Male;
        // Loading reapplies the effects: gender is forced again, exactly one hediff exists rather
        // than two, and both dictionaries are refilled.
        p.genes = Scribe.LoadFromXml<Pawn_GeneTracker>(xml, p);
        Assert.Equal(Gender.Female, p.gender);
        Assert.Single(hs.hediffs, h => h.def == Ext.hediff);
        Assert.True(StaticCollectionsClass.meat_gene.ContainsKey(p) && StaticCollectionsClass.leather_gene.ContainsKey(p));
    }

    [Fact]
    public void ButcheringGivesCustomProducts()
    {
        var p = MakePawn();
        p.genes.AddGene(TestGene(), true);
        var got = p.ButcherProducts(null, 1f).ToList();
        var vanilla = MakePawn(x: 12).ButcherProducts(null, 1f).ToList();
        Assert.Equal(new[] { Ext.customMeat, Ext.customLeather }, got.Select(t => t.def));
        Assert.Equal(new[] { ThingDefOf.Meat_Human, LoongDefOf.Leather_Human }, vanilla.Select(t => t.def));
        // Only the product defs change; stack counts match those of an ordinary pawn.
        Assert.Equal(vanilla.Select(t => t.stackCount), got.Select(t => t.stackCount));
    }

    [Fact]
    public void DragonBabyTakesMotherXenotype()
    {
        var mom = MakeDragon();
        var genes = new List<GeneDef> { LoongDefOf.NY_gene_ForgingDragonCB };
        // With the dragon in both parent slots the baby gets the NY_ForgingDragonCB xenotype and
        // is not hybrid. Putting a plain pawn in the first slot makes the baby hybrid.
        var baby = (Pawn)PregnancyUtility.ApplyBirthOutcome_NewTemp(genes, mom, mom);
        Assert.Same(LoongDefOf.NY_ForgingDragonCB, baby.genes.Xenotype);
        Assert.False(baby.genes.hybrid);
        Assert.True(((Pawn)PregnancyUtility.ApplyBirthOutcome_NewTemp(genes, MakePawn(x: 12), mom)).genes.hybrid);
    }

    [Fact]
    public void NoRelationsWithDragons()
    {
        Pawn d = MakeDragon(), a = MakePawn(x: 12), b = MakePawn(x: 14, faction: Find.FactionManager.AllFactionsListForReading.First(f => f != Faction.OfPlayer));
        var w = new PawnRelationWorker();
        // The generation chance is 0 whenever either pawn is a dragon. Two ordinary pawns in
        // different factions get 0.5.
        Assert.Equal(0f, w.BaseGenerationChanceFactor(d, a, null));
        Assert.Equal(0f, w.BaseGenerationChanceFactor(a, d, null));
        Assert.Equal(0.5f, w.BaseGenerationChanceFactor(a, b, null));
    }

    [Fact]
    public void GhoulDragon()
    {
        var ext = LoongDefOf.NY_gene_ForgingDragonCB.GetModExtension<DragonGene>();
        var d = MakeDragon();
        // GhoulDragon lives on the shared def extension, so the finally block always clears it for
        // other tests. Converting twice still leaves exactly one ghoul gene.
        ext.GhoulDragon = true;
        try
        {
            MutantUtility.SetPawnAsMutantInstantly(d, MutantDefOf.Ghoul);
            MutantUtility.SetPawnAsMutantInstantly(d, MutantDefOf.Ghoul);
        }
        finally
        {
            ext.GhoulDragon = false;
        }
        Assert.Single(d.genes.GenesListForReading, g => g.def == LoongDefOf.NY_gene_ForgingDragonGhoul);
        var h = d.health;
        var gd = HediffMaker.MakeHediff(HediffDefWith(typeof(HediffWithComps), new HCP_GhoulDragon()), d);
        h.AddHediff(gd);
        var tail = h.hediffSet.GetFirstHediffOfDef(LoongDefOf.NY_hediff_GhoulDragonTail);
        // The comp puts the tail hediff on the spine. The tail is removed here to see whether the
        // next cycle grows it back.
        Assert.Same(LoongDefOf.Spine, tail.Part.def);
        h.RemoveHediff(tail);
        var arm = h.hediffSet.GetNotMissingParts().First(r => r.def.defName == "Arm");
        h.AddHediff(new HediffDef { defName = "TestArm", countsAsAddedPartOrImplant = true, spawnThingOnRemoved = Def<ThingDef>("Steel") }, arm);
        d.needs.food.CurLevel = 0.8f;
        // After 2001 ticks at 0.8 food, severity is 2. The tail is back, the hair is
        // NY_ForgingDragonHair06, the added arm part is gone, its Steel and some slime lie on the
        // map, and two messages were sent.
        Tick(2001);
        Assert.Equal(2f, gd.Severity);
        Assert.Equal(LoongDefOf.Spine, h.hediffSet.GetFirstHediffOfDef(LoongDefOf.NY_hediff_GhoulDragonTail).Part.def);
        Assert.Same(LoongDefOf.NY_ForgingDragonHair06, d.story.hairDef);
        Assert.DoesNotContain(h.hediffSet.hediffs, x => x.def.defName == "TestArm");
        Assert.Contains(map.listerThings.AllThings, t => t.def.defName == "Steel");
        Assert.Contains(map.listerThings.AllThings, t => t.def == ThingDefOf.Filth_Slime);
        Assert.Equal(2, Messages.Sent.Count);
        d.needs.food.CurLevel = 0.5f;
        // At 0.5 food the next cycle sets severity to 1.
        Tick(2001);
        Assert.Equal(1f, gd.Severity);
    }
}
