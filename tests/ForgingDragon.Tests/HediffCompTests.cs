/*
 * Tests the mod's hediff comps one at a time: each case adds a hediff built from one or two comp
 * property sets, then drives ticks, damage and save/load through the shared ModTest helpers.
 * Assertions read results the test harness records, such as explosions, effecters, sounds,
 * messages and spawned things. Several tests flip NYMod.settings and then restore them, so later
 * cases see the defaults again.
 */
using System.Linq;
using RimWorld;
using Verse;
using Xunit;

namespace ForgingDragon.Tests;

public class HediffCompTests : ModTest
{
    static ThingDef Steel => Def<ThingDef>("Steel");
    static EffecterDef Fx => Def<EffecterDef>("MeatExplosion");

    /// <summary>
    /// Builds a fresh HediffWithComps def from the given comp properties and adds it, so every call
    /// gets its own def that no other test shares.
    /// </summary>
    static HediffWithComps Add(Pawn p, params HediffCompProperties[] c) => (HediffWithComps)p.health.AddHediff(HediffDefWith(typeof(HediffWithComps), c));

    static void Hit(Pawn p, float amount) => p.TakeDamage(new DamageInfo(DamageDefOf.Cut, amount));

    /// <summary>
    /// Sums every steel stack within two cells of the pawn, so a drop that lands beside the pawn
    /// still counts.
    /// </summary>
    int Steels(Pawn p) => map.listerThings.AllThings.Where(t => t.def == Steel && t.Position.DistanceTo(p.Position) <= 2f).Sum(t => t.stackCount);

    static int Count(Pawn p, HediffDef d) => p.health.hediffSet.hediffs.Count(h => h.def == d);

    [Fact]
    public void AddThingDropsItemNearPawn()
    {
        var p = MakePawn();
        Add(p, new HCP_AddThing { thingDef = Steel });
        Assert.Equal(1, Steels(p));
    }

    [Fact]
    public void AddInjuryPermanentPainless()
    {
        var p = MakePawn();
        Add(p, new HCP_AddInjury { bodyPart = Def<BodyPartDef>("Leg"), damage = DamageDefOf.Cut, damageAmount = 7f });
        // Single() also proves the comp adds exactly one injury and no other damage.
        var i = p.health.hediffSet.hediffs.OfType<Hediff_Injury>().Single();
        Assert.Equal("Leg", i.Part.def.defName);
        Assert.Equal(7f, i.Severity);
        Assert.True(i.IsPermanent());
        Assert.Equal(0f, i.PainOffset);
    }

    [Fact]
    public void BloodExtracter()
    {
        var p = MakePawn();
        var def = HediffDefWith(typeof(HediffWithComps), new HCP_BloodExtracter { thing = Steel, needTime = 7500 });
        // The def is named and registered so that the save/load round trip below can resolve it by
        // defName.
        def.defName = "NY_BloodExtracterTest";
        DefDatabase<HediffDef>.Add(def);
        var h = p.health.AddHediff(def);
        // After 2600 ticks the blood loss severity is expected to be exactly 0.55.
        Tick(2600);
        Assert.Equal(0.55f, p.health.hediffSet.GetFirstHediffOfDef(HediffDefOf.BloodLoss).Severity);
        // The hediff is swapped for its reloaded copy partway through. needTime is 7500: 2600 +
        // 2402 = 5002 ticks gives no steel, while 5002 + 2501 = 7503 gives steel. A copy that
        // restarted at zero would reach only 4903 ticks, so this only passes if progress survives
        // the reload.
        var loaded = Scribe.LoadFromXml<HediffWithComps>(Scribe.SaveToXml(h));
        p.health.RemoveHediff(h);
        p.health.AddHediff(loaded);
        Tick(2402);
        Assert.Equal(0, Steels(p));
        Tick(2501);
        Assert.Equal(10, Steels(p));
        Assert.Contains(p.LabelShort, Messages.Sent.Single().text);
        // A fresh hediff with no needTime set is used to check that the tooltip reports the
        // remaining time.
        var tip = (HediffWithComps)HediffMaker.MakeHediff(HediffDefWith(typeof(HediffWithComps), new HCP_BloodExtracter { thing = Steel }), p);
        Assert.Equal("5 days left until steel.", tip.TipStringExtra);
    }

    [Fact]
    public void Contagion()
    {
        var a = MakePawn();
        var b = MakePawn(x: 11);
        var gene = new GeneDef { defName = "NY_ContagionExcludeGene", label = "contagion exclude" };
        var left = HediffDefWith(typeof(Hediff));
        var h = Add(a, new HCP_Contagion { Infectivity = 2f, excludeGene = gene, leftHediff = left }, new HediffCompProperties { compClass = typeof(HediffComp_Immunizable) });
        // With contagion forbidden for 12010 ticks, and then with the carrier fully immune for
        // another 12010 ticks, b must still be uninfected when checked.
        NYMod.settings.NYForbidContagion = true;
        Tick(12010);
        NYMod.settings.NYForbidContagion = false;
        var r = a.health.immunity.TryAddImmunityRecord(h.def);
        r.immunity = 1f;
        Tick(12010);
        Assert.Equal(0, Count(b, h.def));
        r.immunity = 0f;
        // Spread is checked once every 1201 ticks, for up to 20 checks, and the loop stops as soon
        // as b is infected.
        for (int k = 0; k < 20 && Count(b, h.def) == 0; k++)
        {
            Tick(1201);
        }
        Assert.Equal(1, Count(b, h.def));
        // Exactly one message is sent for the whole infection, not one per check.
        Assert.Single(Messages.Sent);
        a.genes.AddGene(gene, true);
        var c = MakePawn(x: 9);
        // With the exclude gene, each 1201-tick step removes a's hediff, adds one more leftHediff,
        // and never spreads to c. The hediff is re-added so that the next step repeats this.
        for (int k = 1; k <= 5; k++)
        {
            Tick(1201);
            Assert.Equal(0, Count(a, h.def) + Count(c, h.def));
            Assert.Equal(k, Count(a, left));
            a.health.AddHediff(h.def);
        }
        b.Kill(null);
        // The corpse of an infected pawn is expected to start with exactly 180000 rot progress.
        Assert.Equal(180000f, b.Corpse.GetComp<CompRottable>().RotProgress);
    }

    [Fact]
    public void DamageExplodeOncePerIntervalSparingPawn()
    {
        var p = MakePawn();
        var o = MakePawn(x: 11);
        Add(p, new HCP_DamageExplode { interval = 60, radius = 2f, damageType = DamageDefOf.Cut, damageAmount = 3 });
        // The count is taken as a baseline because GenExplosion.Explosions accumulates across the
        // run.
        int n = GenExplosion.Explosions.Count;
        Tick(1);
        // Two hits on the same tick give only one explosion. The bystander o takes the blast's 3
        // damage, while p carries only its own 10 points of injury, so the blast spares the pawn
        // that caused it.
        Hit(p, 5f);
        Hit(p, 5f);
        Assert.Equal(n + 1, GenExplosion.Explosions.Count);
        Assert.Equal(3f, o.health.hediffSet.hediffs.OfType<Hediff_Injury>().Sum(i => i.Severity));
        Assert.Equal(10f, p.health.hediffSet.hediffs.OfType<Hediff_Injury>().Sum(i => i.Severity));
        // Once 61 ticks have passed, beyond the 60-tick interval, one more hit explodes again.
        Tick(61);
        Hit(p, 5f);
        Assert.Equal(n + 2, GenExplosion.Explosions.Count);
    }

    [Fact]
    public void GhostKeepsOverlay()
    {
        var p = MakePawn();
        var md = Def<ThingDef>("Mote_XenogermImplantation");
        Add(p, new HCP_Ghost { mote = md, interval = 10 });
        Tick(10);
        var m = map.listerThings.AllThings.OfType<Mote>().Single(t => t.def == md);
        Assert.Same(p, m.link);
        // After the mote is destroyed, the comp must spawn a new one within 20 ticks and keep it
        // maintained on the current tick.
        m.Destroy();
        Tick(20);
        m = map.listerThings.AllThings.OfType<Mote>().Single(t => t.def == md);
        Assert.Equal(Find.TickManager.TicksGame, m.lastMaintainTick);
    }

    [Fact]
    public void HurtConsume()
    {
        var p = MakePawn();
        var s = new SoundDef();
        var h = Add(p, new HCP_HurtConsume { hitSound = s, hitEffect = Fx });
        h.Severity = 5f;
        int e = Effecter.Made.Count;
        // A single tick first, then three hits (5, 5, 0.5) take severity from 5 to 3. In that
        // window the effecter is triggered and cleaned up only once, and the sound plays only
        // once.
        Tick(1);
        Hit(p, 5f);
        Hit(p, 5f);
        Hit(p, 0.5f);
        Assert.Equal(3f, h.Severity);
        Assert.Equal(1, Effecter.Made.Skip(e).Count(x => x.triggered == 1 && x.cleanedUp));
        Assert.Equal(1, Verse.Sound.SoundStarter.Played.Count(x => x == s));
        // After 31 ticks the cooldown has passed, and a new hit makes one more effecter.
        Tick(31);
        Hit(p, 5f);
        Assert.Equal(e + 2, Effecter.Made.Count);
        // A comp with no sound or effect set still consumes severity: a single hit takes it from 5
        // to 4.
        var plain = Add(MakePawn(x: 12), new HCP_HurtConsume());
        plain.Severity = 5f;
        Hit(plain.pawn, 5f);
        Assert.Equal(4f, plain.Severity);
    }

    [Fact]
    public void HurtShareDamagesLinkedPawn()
    {
        var a = MakePawn();
        var b = MakePawn(x: 15);
        var h = Add(a, new HCP_HurtShare(), new HediffCompProperties { compClass = typeof(HediffComp_Link) });
        // The link comp's other field picks the pawn that receives the shared damage.
        h.GetComp<HediffComp_Link>().other = b;
        Hit(a, 4f);
        Assert.Equal(4f, b.health.hediffSet.hediffs.OfType<Hediff_Injury>().Sum(i => i.Severity));
    }

    [Fact]
    public void HurtIncrease()
    {
        var p = MakePawn();
        var d = HediffDefWith(typeof(Hediff));
        Add(p, new HCP_HurtIncrease { hediffDef = d, hitEffect = Fx });
        int e = Effecter.Made.Count;
        Tick(1);
        // Two hits on the same tick add only one instance of the hediff.
        Hit(p, 5f);
        Hit(p, 5f);
        Assert.Equal(1, Count(p, d));
        Tick(31);
        // After the 31-tick cooldown a 0.05 hit adds nothing, while a 5 hit adds a second instance
        // and makes a second effecter.
        Hit(p, 0.05f);
        Assert.Equal(1, Count(p, d));
        Hit(p, 5f);
        Assert.Equal(2, Count(p, d));
        Assert.Equal(e + 2, Effecter.Made.Count);
    }
}
