/*
 * Tests the mod's hediff comps and ingestion outcome doers. Each comp is attached to a def made by
 * HediffDefWith, and then the map is ticked, a pawn is killed, or the hediff is removed.
 * RaidWorker is a stub incident worker that keeps the last parms it received in a static field, so
 * a test can inspect them after the comp fires. Assertions look at visible outcomes: messages,
 * hediffs on nearby pawns, healing, stuns, mutant state, severity, traits, memories and immunity.
 */
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse;
using Xunit;

namespace ForgingDragon.Tests;

public class HediffCompAndIngestionTests : ModTest
{
    private class RaidWorker : IncidentWorker
    {
        /// <summary>
        /// Got is static and shared, so the test clears it just before the removal that should fill
        /// it.
        /// </summary>
        public static IncidentParms Got;

        /// <summary>
        /// Returning true reports success without creating anything on the map.
        /// </summary>
        protected override bool TryExecuteWorker(IncidentParms parms)
        {
            Got = parms;
            return true;
        }
    }

    private static ThingDef Mote => Def<ThingDef>("Mote_XenogermImplantation");

    private static HediffDef Plain(string name) => new HediffDef { defName = name, label = name };

    private Pawn Hostile(int x = 10, bool spawn = true) => MakePawn("AncientSoldier", faction: Faction.OfAncientsHostile, x: x, spawn: spawn);

    [Fact]
    public void RaidComing_MessageOnceThenRaidOnRemoval()
    {
        var p = MakePawn();
        var raid = new IncidentDef { defName = "TestRaid", workerClass = typeof(RaidWorker) };
        var h = p.health.AddHediff(HediffDefWith(typeof(HediffWithComps), new HCP_RaidComing { raid = raid, text = "coming" }));
        // Within three ticks the message is sent exactly once.
        Tick(3);
        Assert.Single(Messages.Sent, m => m.text == "coming");
        RaidWorker.Got = null;
        p.health.RemoveHediff(h);
        var g = RaidWorker.Got;
        // Removing the hediff fires the raid at the map, forced, with 100 points and located at
        // the pawn's position.
        Assert.True(g.target == map && g.forced && g.points == 100f && g.infestationLocOverride == p.Position);
    }

    [Fact]
    public void RangeHediffOnce_PulsesFactionInRangeThenGoes()
    {
        var given = HediffDefWith(typeof(HediffWithComps), new HediffCompProperties_Disappears());
        var p = MakePawn();
        Pawn near = MakePawn(x: 12), far = MakePawn(x: 20), foe = Hostile(11), rat = MakePawn("Rat", x: 9);
        // Range 3 around the source excludes the pawn at x 20. canTargetAnimals false excludes the
        // rat, and the hostile pawn is skipped as well.
        var props = new HCP_RangeHediffOnce { range = 3f, hediff = given, duration = 500, mote = Mote, targetingParameters = new TargetingParameters { canTargetAnimals = false } };
        var def = HediffDefWith(typeof(HediffWithComps), props);
        p.health.AddHediff(def);
        Assert.Equal(500, near.health.hediffSet.GetFirstHediffOfDef(given).TryGetComp<HediffComp_Disappears>().ticksToDisappear);
        Assert.Contains(map.listerThings.AllThings, t => t is Mote m && m.link == near);
        Assert.True(new[] { far, foe, rat }.All(x => !x.health.hediffSet.HasHediff(given)));
        // The pulse runs as soon as the hediff is added, and the source hediff then removes
        // itself, so it fires only once.
        Assert.False(p.health.hediffSet.HasHediff(def));
    }

    [Fact]
    public void Regeneration_HealsByBudgetThenRegrowsPart()
    {
        var p = MakePawn();
        var hs = p.health.hediffSet;
        var parts = p.RaceProps.body.AllParts;
        var hand = parts.First(x => x.def.defName == "Hand");
        p.health.AddHediff(HediffDefOf.MissingBodyPart, hand);
        p.TakeDamage(new DamageInfo(DamageDefOf.Cut, 2f, hitPart: parts.First(x => x.def.defName == "Leg")));
        p.TakeDamage(new DamageInfo(DamageDefOf.Cut, 2f, hitPart: parts.First(x => x.def.defName == "Jaw")));
        var regen = new HCP_Regeneration { healPerSecond = 6f, showHealAmount = true };
        // The injuries total 4 (two cuts of 2). At 6 per second, 30 ticks is half a second, so 3
        // points heal and 1 remains while the hand is still missing.
        var h = (HediffWithComps)p.health.AddHediff(HediffDefWith(typeof(HediffWithComps), regen));
        Tick(30);
        Assert.Equal(1f, hs.hediffs.OfType<Hediff_Injury>().Sum(i => i.Severity), 3);
        Assert.True(hs.PartIsMissing(hand));
        Tick(30);
        // The next 30 ticks finish the injuries and regrow the hand with health between 1 and 2.
        Assert.False(hs.PartIsMissing(hand));
        Assert.InRange(hs.GetPartHealth(hand), 1f, 2f);
        Assert.Equal("Heals 6 per second.", h.TipStringExtra);
        var stats = p.def.statBases;
        // With the stat worth 4, keepAlone true ignores it and shows 6. keepAlone false adds it,
        // showing 6 + 4 = 10. statBases is restored afterwards.
        p.def.statBases = new List<StatModifier> { new() { stat = LoongDefOf.NY_RegenerationHealAmount, value = 4f } };
        string alone = h.TipStringExtra;
        regen.keepAlone = false;
        string both = h.TipStringExtra;
        p.def.statBases = stats;
        Assert.Equal("Heals 6 per second.", alone);
        Assert.Equal("Heals 10 per second.", both);
    }

    [Fact]
    public void TaoWu_RevengeOnKillerElseFirstHostile()
    {
        var def = HediffDefWith(typeof(HediffWithComps), new HCP_TaoWu());
        Pawn first = Hostile(20), killer = Hostile(5), a = MakePawn(), b = MakePawn(x: 12);
        a.health.AddHediff(def);
        b.health.AddHediff(def);
        // Killed by a known instigator, the comp takes a part from the killer and stuns it, and
        // the farther hostile is spared.
        a.Kill(new DamageInfo(DamageDefOf.Cut, 10f, instigator: killer));
        Assert.True(killer.health.hediffSet.hediffs.Any(h => h is Hediff_MissingPart) && killer.stances.stunner.Stunned);
        Assert.DoesNotContain(first.health.hediffSet.hediffs, h => h is Hediff_MissingPart);
        // With no instigator, the revenge falls on the first hostile pawn instead.
        b.Kill(null);
        Assert.Contains(first.health.hediffSet.hediffs, h => h is Hediff_MissingPart);
        var away = MakePawn(spawn: false);
        away.health.AddHediff(def);
        // An unspawned pawn dies without revenge, so only two revenge messages are sent.
        away.Kill(null);
        Assert.True(away.Dead);
        Assert.Equal(2, Messages.Sent.Count(m => m.text.Contains("took revenge")));
    }

    [Fact]
    public void TurnGhoul_AtOneBecomesPlayersGhoul()
    {
        var after = Plain("AfterGhoul");
        var def = HediffDefWith(typeof(HediffWithComps), new HCP_TurnGhoul { hediff = after, mote = Mote }, new HediffCompProperties { compClass = typeof(HediffComp_TendDuration) });
        def.maxSeverity = 1f;
        Pawn p = Hostile(), mutant = MakePawn(x: 12), tended = MakePawn(x: 14);
        p.health.AddHediff(after);
        // A severity of 0.999 against a max of 1 reaches 1 within 300 ticks. The hostile pawn then
        // becomes the player's ghoul, and both hediffs are removed.
        p.health.AddHediff(def).Severity = 0.999f;
        MutantUtility.SetPawnAsMutantInstantly(mutant, MutantDefOf.Ghoul);
        mutant.health.AddHediff(def);
        ((HediffWithComps)tended.health.AddHediff(def)).GetComp<HediffComp_TendDuration>().tendTicksLeft = 1;
        Tick(300);
        Assert.True(p.IsGhoul && p.Faction == Faction.OfPlayer);
        Assert.False(p.health.hediffSet.HasHediff(def) || p.health.hediffSet.HasHediff(after));
        // A pawn that is already a ghoul loses def without gaining the after hediff.
        Assert.False(mutant.health.hediffSet.HasHediff(def) || mutant.health.hediffSet.HasHediff(after));
        Assert.True(tended.health.hediffSet.HasHediff(after) && !tended.health.hediffSet.HasHediff(def));
    }

    [Fact]
    public void DarkPower_TwoInDarkOrInvisibleElseOne()
    {
        var p = MakePawn();
        var h = p.health.AddHediff(HediffDefWith(typeof(HediffWithComps), new HCP_DarkPower()));
        // Severity is rechecked every 300 ticks. Darkness gives 2, full light gives 1, and
        // invisibility gives 2 even in full light.
        map.glowGrid.glowAt[p.Position] = 0f;
        Tick(300);
        Assert.Equal(2f, h.Severity);
        map.glowGrid.glowAt[p.Position] = 1f;
        Tick(300);
        Assert.Equal(1f, h.Severity);
        p.health.AddHediff(HediffDefWith(typeof(HediffWithComps), new HediffCompProperties { compClass = typeof(HediffComp_Invisibility) }));
        Tick(300);
        Assert.Equal(2f, h.Severity);
    }

    [Fact]
    public void SinnerTraits_TraitWhenMadeOffMapRemovalKillsOutsider()
    {
        var trait = new TraitDef { defName = "TestSinner" };
        var def = HediffDefWith(typeof(HediffWithComps), new HCP_SinnerTraits { traits = new List<TraitDef> { trait } });
        // Both pawns are unspawned and still gain the trait. On removal the hostile pawn dies and
        // the player pawn lives.
        Pawn own = MakePawn(spawn: false), outsider = Hostile(spawn: false);
        var h1 = own.health.AddHediff(def);
        var h2 = outsider.health.AddHediff(def);
        Assert.True(own.story.traits.HasTrait(trait) && outsider.story.traits.HasTrait(trait));
        own.health.RemoveHediff(h1);
        outsider.health.RemoveHediff(h2);
        Assert.False(own.Dead);
        Assert.True(outsider.Dead);
        outsider = Hostile(spawn: false);
        // A factionless pawn is also killed when the hediff is removed.
        outsider.SetFaction(null);
        outsider.health.RemoveHediff(outsider.health.AddHediff(def));
        Assert.True(outsider.Dead);
    }

    [Fact]
    public void ThoughtBeauty_NudeGivesMemoriesClothedNone()
    {
        var thought = new ThoughtDef { defName = "TestAdmire" };
        var def = HediffDefWith(typeof(HediffWithComps), new HCP_ThoughtBeauty { giveThought = thought });
        Pawn nude = MakePawn(), near = MakePawn(x: 11), clothed = MakePawn(x: 20), near2 = MakePawn(x: 21);
        var shirt = new ThingDef { defName = "TestShirt", thingClass = typeof(Apparel), apparel = new ApparelProperties { bodyPartGroups = { BodyPartGroupDefOf.Torso } } };
        clothed.apparel.Wear((Apparel)ThingMaker.MakeThing(shirt));
        nude.health.AddHediff(def);
        clothed.health.AddHediff(def);
        Tick(300);
        // The nude pawn records NY_thought_BeautyPC and its neighbour at x 11 records the given
        // thought. The clothed pawn and its neighbour get no memories.
        Assert.Equal(new[] { LoongDefOf.NY_thought_BeautyPC }, nude.needs.mood.thoughts.memories.Memories);
        Assert.Equal(new[] { thought }, near.needs.mood.thoughts.memories.Memories);
        Assert.Empty(clothed.needs.mood.thoughts.memories.Memories.Concat(near2.needs.mood.thoughts.memories.Memories));
    }

    [Fact]
    public void Ingestion_ImmunityAndRemoval()
    {
        var p = MakePawn();
        HediffDef flu = Plain("TestFlu"), plague = Plain("TestPlague");
        var im = p.health.immunity;
        im.TryAddImmunityRecord(flu);
        im.TryAddImmunityRecord(plague);
        p.health.AddHediff(flu);
        // With a disease set, immunity becomes 1 only for a disease the pawn has. Flu, which the
        // pawn has, reaches 1, while plague, which it lacks, stays 0.
        new IngestionOutcomeDoer_MakeImmune { disease = plague }.DoIngestionOutcome(p, null, 1);
        new IngestionOutcomeDoer_MakeImmune { disease = flu }.DoIngestionOutcome(p, null, 1);
        Assert.Equal(new[] { 1f, 0f }, new[] { im.GetImmunity(flu), im.GetImmunity(plague) });
        // With no disease set, the plague record also reaches 1.
        new IngestionOutcomeDoer_MakeImmune().DoIngestionOutcome(p, null, 1);
        Assert.Equal(1f, im.GetImmunity(plague));
        new IngestionOutcomeDoer_Remove { hediff = flu }.DoIngestionOutcome(p, null, 1);
        Assert.False(p.health.hediffSet.HasHediff(flu));
        // Removing a contagion hediff leaves its leftHediff, flu, on the pawn.
        var sick = HediffDefWith(typeof(HediffWithComps), new HCP_Contagion { leftHediff = flu });
        p.health.AddHediff(sick);
        new IngestionOutcomeDoer_Remove { hediff = sick }.DoIngestionOutcome(p, null, 1);
        Assert.True(p.health.hediffSet.HasHediff(flu));
    }
}
