/*
 * Covers Recipe_LoongSurgery, PrettyTextForPart and the emoticon gene. The surgery checks which
 * pawns and body parts it is offered on, then applies it with a failing surgeon and a normal one.
 * The emoticon test ticks a dragon through blinking and sleep, and checks which pawns, settings
 * and emotions give no texture.
 */
using System.Linq;
using RimWorld;
using Verse;
using Xunit;

namespace ForgingDragon.Tests;

public class SurgeryEmoticonTests : ModTest
{
    [Fact]
    public void LoongSurgeryOfferedOnFreePartsAndApplied()
    {
        var hd = HediffDefWith(typeof(HediffWithComps));
        // incompatibleWithHediffTags makes any part that already carries a hediff tagged X
        // ineligible.
        var r = new RecipeDef { workerClass = typeof(Recipe_LoongSurgery), addsHediff = hd, appliedOnFixedBodyParts = { Def<BodyPartDef>("Eye") }, incompatibleWithHediffTags = new() { "X" } };
        var w = r.Worker;
        Pawn d = MakeDragon(), doc = MakePawn(x: 12);
        // The recipe is offered on a dragon but not on an ordinary pawn.
        Assert.True(w.AvailableOnNow(d));
        Assert.False(w.AvailableOnNow(doc));
        var eyes = w.GetPartsToApplyOn(d, r).ToList();
        Assert.Equal(2, eyes.Count);
        // A missing eye drops out of the candidates, and a tagged hediff on the remaining eye
        // removes it as well.
        d.health.AddHediff(HediffDefOf.MissingBodyPart, eyes[0]);
        Assert.Equal(new[] { eyes[1] }, w.GetPartsToApplyOn(d, r));
        var bad = d.health.AddHediff(new HediffDef { label = "bad", tags = new() { "X" } }, eyes[1]);
        Assert.Empty(w.GetPartsToApplyOn(d, r));
        d.health.RemoveHediff(bad);
        var human = doc.def;
        // Swapping in a def whose surgery success chance is 0 makes the operation fail, so no
        // hediff is added.
        doc.def = new ThingDef { statBases = new() { new StatModifier { stat = StatDefOf.MedicalSurgerySuccessChance, value = 0f } } };
        w.ApplyOnPawn(d, eyes[1], doc, null, null);
        Assert.DoesNotContain(d.health.hediffSet.hediffs, h => h.def == hd);
        doc.def = human;
        int tales = TaleRecorder.Recorded.Count;
        w.ApplyOnPawn(d, eyes[1], doc, null, null);
        Assert.Equal(eyes[1], d.health.hediffSet.hediffs.Single(h => h.def == hd).Part);
        Assert.Equal(tales + 1, TaleRecorder.Recorded.Count);
        // After a successful operation no eye is left: one is missing and the other now holds the
        // added hediff.
        Assert.Empty(w.GetPartsToApplyOn(d, r));
    }

    [Fact]
    public void HediffTextOnNoPartIsLabel()
    {
        var hd = HediffDefWith(typeof(Hediff));
        var eye = MakePawn().RaceProps.body.AllParts.First(p => p.def.defName == "Eye");
        Assert.Equal("test hediff", hd.PrettyTextForPart(null));
        Assert.Equal("test hediff (" + eye.Label + ")", hd.PrettyTextForPart(eye));
    }

    [Fact]
    public void EmoticonBlinksSleepsAndPicksTexture()
    {
        var gd = new GeneDef { geneClass = typeof(Gene_Emoticon), renderNodeProperties = new() { new PawnRenderNodeProperties_Emoticon { defaultEmoticon = "Open", blinkEmoticon = "Shut" } } };
        Pawn p = MakeDragon();
        var g = (Gene_Emoticon)p.genes.AddGene(gd, true);
        var r = p.Drawer.renderer;
        // Returns the texture path the emoticon node would draw for a pawn, or null when no
        // graphic applies.
        string Tex(Pawn q) => r.renderTree.nodes.OfType<PawnRenderNode_Emoticon>().Single().GraphicFor(q)?.path;
        int dirty = r.graphicsDirtied;
        // The default emoticon shows for the first 59 ticks, and the blink texture appears on tick
        // 60, dirtying the graphics exactly once. The next blink is then scheduled between 141 and
        // 541.
        Tick(59);
        Assert.Equal("Open", Tex(p));
        Tick(1);
        Assert.Equal("Shut", Tex(p));
        Assert.Equal(dirty + 1, r.graphicsDirtied);
        Assert.InRange(g.blinkData.nextBlink, 141, 541);
        Tick(60);
        Assert.Equal("Open", Tex(p));
        Tick(60);
        Assert.Equal(dirty + 2, r.graphicsDirtied);
        // While asleep the emoticon switches to Closed, which draws the blink texture with
        // CutoutSkin and the pawn's skin colour.
        p.asleep = true;
        Tick(60);
        Assert.Equal(EmoticonType.Closed, g.emoticonData.currentEmoticon);
        var gr = r.renderTree.nodes.OfType<PawnRenderNode_Emoticon>().Single().GraphicFor(p);
        Assert.Equal(("Shut", ShaderDatabase.CutoutSkin, p.story.SkinColor), (gr.path, gr.shader, gr.color));
        // A Happy emotion and a non-dragon race both give no texture.
        g.emoticonData.currentEmoticon = EmoticonType.Happy;
        Assert.Null(Tex(p));
        g.emoticonData.currentEmoticon = EmoticonType.Normal;
        Assert.Null(Tex(MakePawn("Rat", x: 14)));
        Pawn other = MakePawn(faction: Find.FactionManager.FirstFactionOfDef(Def<FactionDef>("Ancients")), x: 16);
        Assert.Equal("Open", Tex(other));
        // The settings are restored in finally so that a failing assertion cannot leak them into
        // other tests.
        try
        {
            // With only-player emoticons on, the other faction's pawn loses its texture and the
            // player's dragon keeps it. Turning emoticons off removes it for everyone.
            NYMod.settings.NYOnlyPlayerUseEmoticons = true;
            Assert.Null(Tex(other));
            Assert.Equal("Open", Tex(p));
            NYMod.settings.NYUseEmoticons = false;
            Assert.Null(Tex(p));
        }
        finally
        {
            NYMod.settings.NYOnlyPlayerUseEmoticons = false;
            NYMod.settings.NYUseEmoticons = true;
        }
        // A pawn with a mutant tracker gets no emoticon.
        p.mutant = new Pawn_MutantTracker();
        Assert.Null(Tex(p));
    }
}
