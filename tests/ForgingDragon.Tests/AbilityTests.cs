/*
 * Tests the mod's ability comps by building a throwaway AbilityDef around one comp's properties
 * and granting it to a ModTest pawn. Each test then drives the comp through Activate, its
 * targeting checks, its gizmo state and its AI targeting. AbilityWith and Give make a fresh def
 * for every test, so no comp state carries from one test to the next. Click presses the comp's
 * single extra gizmo to switch its mode. The assertions read the game state that results (genes,
 * hediffs, food, plant growth) rather than the comps' fields.
 */
using System.Linq;
using RimWorld;
using RimWorld.Planet;
using Verse;
using Xunit;

namespace ForgingDragon.Tests;

public class AbilityTests : ModTest
{
    /// <summary>
    /// Every def carries an Ability_Duration stat, even at the default 0 seconds. Comps that size
    /// their effect by duration can then be checked in ticks.
    /// </summary>
    private static AbilityDef AbilityWith(AbilityCompProperties props, float secs = 0f) => new() { defName = "TestAbility", comps = { props }, statBases = new() { new StatModifier { stat = StatDefOf.Ability_Duration, value = secs } } };

    /// <summary>
    /// The cast depends on the def holding exactly one comp. Single throws if the granted ability
    /// has none or several.
    /// </summary>
    private static T Give<T>(Pawn p, AbilityCompProperties props, float secs = 0f) where T : CompAbilityEffect
    {
        var def = AbilityWith(props, secs);
        p.abilities.GainAbility(def);
        return (T)p.abilities.GetAbility(def).comps.Single();
    }

    /// <summary>
    /// The comp must expose exactly one extra gizmo and it must be a Command_Action. Running its
    /// action is how the tests flip a comp's mode.
    /// </summary>
    private static void Click(CompAbilityEffect c) => ((Command_Action)c.CompGetGizmosExtra().Single()).action();

    /// <summary>
    /// HediffComp_Disappears is always added last. Every hediff made here then has a countdown the
    /// tests can read as ticksToDisappear.
    /// </summary>
    private static HediffDef Timed(params HediffCompProperties[] more) => HediffDefWith(typeof(HediffWithComps), more.Append(new HediffCompProperties_Disappears()).ToArray());

    [Fact]
    public void GeneEditingAddsThenRemovesXenogermGenes()
    {
        var p = MakePawn();
        p.drafter.Drafted = true;
        var c = Give<AC_GeneEditing>(p, new ACP_GeneEditing());
        GeneDef a = new() { defName = "GA" }, b = new() { defName = "GB" };
        // Gene a is already a xenogene before the first implant. The later check expects exactly a
        // then b, so the overlapping gene does not end up twice.
        p.genes.AddGene(a, true);
        Xenogerm Germ()
        {
            var x = (Xenogerm)GenSpawn.Spawn(ThingDefOf.Xenogerm, new IntVec3(5, 0, 5), map);
            x.GeneSet.AddGene(a);
            x.GeneSet.AddGene(b);
            return x;
        }
        var g = Germ();
        Assert.True(c.CanApplyOn(new GlobalTargetInfo(g)));
        Assert.False(c.CanApplyOn(new GlobalTargetInfo(p)));
        Assert.False(c.AICanTargetNow(g));
        Assert.Equal(ThingDefOf.Mote_XenogermImplantation, c.CustomWarmupMotes(g).Single().def);
        // Activating on the germ destroys it and copies its gene set into the caster's xenogenes.
        c.parent.Activate(g, g);
        Assert.True(g.Destroyed);
        Assert.Equal(new[] { a, b }, p.genes.Xenogenes.Select(x => x.def));
        // A pawn target with an invalid destination must change nothing, which the count of 2
        // confirms.
        c.parent.Activate(MakePawn(x: 12), LocalTargetInfo.Invalid);
        Assert.Equal(2, p.genes.Xenogenes.Count);
        // After the click, the same kind of germ activation empties the xenogenes. The gizmo
        // therefore switches the comp from adding genes to removing them.
        Click(c);
        g = Germ();
        c.parent.Activate(g, g);
        Assert.True(g.Destroyed);
        Assert.Empty(p.genes.Xenogenes);
    }

    [Fact]
    public void GhoulBiteTargetsLabelsAndFeeds()
    {
        var p = MakePawn();
        var c = Give<AC_GhoulLoongBite>(p, new ACP_GhoulLoongBite());
        var own = MakePawn(x: 11);
        var wild = MakePawn(faction: Faction.OfAncientsHostile, x: 12);
        var mech = MakePawn(x: 13);
        // The replacement def has EntityMechanical flesh but the same body as an ordinary pawn.
        // This gives the third label case while hediffs can still land on real parts.
        mech.def = new ThingDef { race = new RaceProperties { body = own.RaceProps.body, fleshType = FleshTypeDefOf.EntityMechanical } };
        // The labels are compared in order: own-faction pawn, hostile pawn, mechanical pawn, each
        // against its own translated key.
        Assert.Equal(new[] { "NY_IsItFood", "NY_DeliciousThis", "NY_NoMeatForFood" }.Select(k => (string)k.Translate()), new[] { own, wild, mech }.Select(t => c.ExtraLabelMouseAttachment(t)));
        Assert.True(c.CanApplyOn(wild, wild));
        Assert.False(c.CanApplyOn(new IntVec3(1, 0, 1), null));
        p.needs.food.CurLevel = 0.2f;
        // The bite still injures the mechanical target but feeds nothing, so the food level stays
        // at 0.2.
        c.parent.Activate(mech, mech);
        Assert.NotEmpty(mech.health.hediffSet.hediffs);
        Assert.Equal(0.2f, p.needs.food.CurLevel);
        int n = Effecter.Made.Count;
        c.parent.Activate(wild, wild);
        var hit = wild.health.hediffSet.hediffs.Single().Part;
        // Food gained is the bitten part's max health divided by 100. For example, a part with max
        // health 10 raises 0.2 to 0.3.
        Assert.Equal(0.2f + hit.def.GetMaxHealth(wild) / 100f, p.needs.food.CurLevel, 4);
        // Only effecters created after index n are considered. Exactly one must come from the
        // bite, and it must be cleaned up.
        Assert.True(Effecter.Made.Single(e => Effecter.Made.IndexOf(e) >= n).cleanedUp);
        own.Kill(null);
        Assert.False(c.CanApplyOn(own, own));
        Assert.False(c.GizmoDisabled(out _));
        p.needs.food.CurLevel = 1f;
        // With food at 1 the gizmo is disabled and reports the translated reason.
        Assert.True(c.GizmoDisabled(out var why));
        Assert.Equal("NY_AbilityDisabledBecauseFull".Translate(), why);
    }

    [Fact]
    public void DualHediffFlipsWithGizmo()
    {
        var p = MakePawn();
        p.drafter.Drafted = true;
        HediffDef h1 = Timed(), h2 = Timed();
        // Ten seconds of duration becomes 600 ticks on the Disappears comp, at 60 ticks per
        // second.
        var c = Give<AC_GiveHediffDual>(p, new ACP_GiveHediffDual { hediff1 = h1, hediff2 = h2 }, 10f);
        var o = MakePawn(faction: Faction.OfAncientsHostile, x: 12);
        // In the first mode, targeting another pawn still puts hediff1 on the caster and leaves
        // the target untouched.
        c.parent.Activate(o, o);
        Assert.Equal(600, p.health.hediffSet.GetFirstHediffOfDef(h1).TryGetComp<HediffComp_Disappears>().ticksToDisappear);
        Assert.Empty(o.health.hediffSet.hediffs);
        Click(c);
        // After the click, hediff2 is the one applied.
        c.parent.Activate(p, p);
        Assert.NotNull(p.health.hediffSet.GetFirstHediffOfDef(h2));
        Assert.False(c.AICanTargetNow(o));
        // The same props are reused via c.Props. A hostile caster's AI may aim at the player pawn,
        // while the player-side caster may not aim at a hostile.
        Assert.True(Give<AC_GiveHediffDual>(o, c.Props).AICanTargetNow(p));
    }

    [Fact]
    public void LinkableHediffSelfOrLinkedOther()
    {
        var p = MakePawn();
        HediffDef h1 = Timed(), h2 = Timed(new HediffCompProperties { compClass = typeof(HediffComp_Link) });
        var c = Give<AC_GiveHediffLinkable>(p, new ACP_GiveHediffLinkable { hediff1 = h1, hediff2 = h2 }, 5f);
        var o = MakePawn(x: 12);
        // Self-casting gives hediff1 to the caster. Casting on another pawn gives it hediff2
        // linked back to the caster. Casting on the other pawn twice still leaves it a single
        // hediff.
        c.parent.Activate(p, p);
        c.parent.Activate(o, o);
        c.parent.Activate(o, o);
        Assert.Equal(h1, p.health.hediffSet.hediffs.Single().def);
        var h = (HediffWithComps)o.health.hediffSet.hediffs.Single();
        Assert.Equal(h2, h.def);
        Assert.Same(p, h.TryGetComp<HediffComp_Link>().other);
        // Five seconds becomes 300 ticks.
        Assert.Equal(300, h.TryGetComp<HediffComp_Disappears>().ticksToDisappear);
        Assert.False(c.AICanTargetNow(p));
        var e = Give<AC_GiveHediffLinkable>(MakePawn(faction: Faction.OfAncientsHostile, x: 14), c.Props);
        // A hostile caster's AI may target itself but not the player pawn.
        Assert.True(e.AICanTargetNow(e.parent.pawn) && !e.AICanTargetNow(p));
    }

    [Fact]
    public void TailBombSparesCaster()
    {
        var p = MakePawn();
        // The blast centres on the pawn at x 12 with radius 3. The pawn at x 20 lies outside it,
        // and the caster is spared.
        var c = Give<AC_TailBomb>(p, new ACP_TailBomb { radius = 3f, damageType = DamageDefOf.Cut, damageAmount = 5 });
        var near = MakePawn(x: 12);
        var far = MakePawn(x: 20);
        c.parent.Activate(near, near);
        Assert.NotEmpty(near.health.hediffSet.hediffs);
        Assert.Empty(p.health.hediffSet.hediffs);
        Assert.Empty(far.health.hediffSet.hediffs);
    }

    [Fact]
    public void MaturePlantGrowsFully()
    {
        var c = Give<AC_MaturePlant>(MakePawn(), new ACP_MaturePlant());
        var plant = (Plant)GenSpawn.Spawn(new ThingDef { defName = "TestPlant", thingClass = typeof(Plant), plant = new() { growDays = 2f } }, new IntVec3(5, 0, 5), map);
        plant.Growth = 0.5f;
        // The baseline lets the test demand exactly one map section regeneration caused by the
        // activation.
        int n = map.mapDrawer.sectionsRegenerated;
        // Starting from half growth, the ability sets Growth to 1 and Age to 60000.
        c.parent.Activate(plant, plant);
        Assert.Equal(1f, plant.Growth);
        Assert.Equal(60000, plant.Age);
        Assert.Equal(n + 1, map.mapDrawer.sectionsRegenerated);
    }

    [Fact]
    public void FoodCostPaidOrDisabled()
    {
        var p = MakePawn();
        var props = new ACP_PawnFoodCost { foodCost = 0.3f };
        var c = Give<AC_PawnFoodCost>(p, props);
        // The summary joins the translated label with the raw cost, so 0.3 prints as ": 0.3".
        Assert.Equal("NY_AbilityFoodCost".Translate() + ": 0.3", props.ExtraStatSummary().Single());
        Assert.False(c.GizmoDisabled(out _));
        Assert.True(c.AICanTargetNow(p));
        c.parent.Activate(p, p);
        // Paying 0.3 leaves 0.2, which means the test pawn starts at 0.5 food.
        Assert.Equal(0.2f, p.needs.food.CurLevel, 4);
        // With 0.2 left, below the 0.3 cost, the gizmo is disabled and the AI stops targeting.
        Assert.True(c.GizmoDisabled(out var why));
        Assert.Equal("NY_AbilityDisabledNoFood".Translate(p), why);
        Assert.False(c.AICanTargetNow(p));
    }

    [Fact]
    public void AITargetsOnlyHostilePawns()
    {
        var c = Give<AC_TargetForAI>(MakePawn(), new ACP_TargetForAI());
        var other = Find.FactionManager.FirstFactionOfDef(Def<FactionDef>("Ancients"));
        // The relation is set directly so only it decides the result. Neutral is refused, a
        // factionless pawn is refused, and once the relation is Hostile the pawn is accepted.
        other.SetRelationDirect(Faction.OfPlayer, FactionRelationKind.Neutral);
        var none = MakePawn(x: 14);
        none.SetFaction(null);
        Assert.True(c.AICanTargetNow(MakePawn(faction: Faction.OfAncientsHostile, x: 12)));
        Assert.False(c.AICanTargetNow(MakePawn(faction: other, x: 13)));
        Assert.False(c.AICanTargetNow(none));
        other.SetRelationDirect(Faction.OfPlayer, FactionRelationKind.Hostile);
        Assert.True(c.AICanTargetNow(MakePawn(faction: other, x: 15)));
    }

    [Fact]
    public void ApparelGivesAbilityWhileWorn()
    {
        var p = MakePawn();
        var ab = AbilityWith(new ACP_TargetForAI());
        // The apparel comp holds the ability def. Wearing the cape grants the ability and removing
        // it takes the ability away.
        var ap = (Apparel)ThingMaker.MakeThing(new ThingDef { defName = "TestCape", thingClass = typeof(Apparel), apparel = new(), comps = { new TCP_ApparelAbility { abilityDef = ab } } });
        p.apparel.Wear(ap);
        Assert.NotNull(p.abilities.GetAbility(ab));
        p.apparel.Remove(ap);
        Assert.Null(p.abilities.GetAbility(ab));
        // An ability the pawn owned before putting the cape on survives taking it off.
        p.abilities.GainAbility(ab);
        p.apparel.Wear(ap);
        p.apparel.Remove(ap);
        Assert.NotNull(p.abilities.GetAbility(ab));
    }

    [Fact]
    public void LoongJumpRangeFromMoveSpeed()
    {
        var p = MakePawn();
        // With a configured range of 2, the effective range comes from the caster's move speed and
        // is 4.9 for the test pawn. A configured 8 is returned unchanged.
        Assert.Equal(4.9f, new Verb_LoongJump { caster = p, verbProps = new() { range = 2f } }.EffectiveRange, 4);
        Assert.Equal(8f, new Verb_LoongJump { caster = p, verbProps = new() { range = 8f } }.EffectiveRange);
    }
}
