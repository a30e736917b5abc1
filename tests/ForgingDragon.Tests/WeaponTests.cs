/*
 * Exercises the mod's verbs and projectiles on test guns built by Gun, which fixes range 20 and a
 * 3-damage cutting bullet. The tests cover a charged fate shot, self damage gated by a gene check,
 * a tracing bullet that draws a trail, and a hediff-mounted turret that fires only while drafted
 * and keeps its gun through save/load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using UnityEngine;
using Verse;
using Xunit;

namespace ForgingDragon.Tests;

public class WeaponTests : ModTest
{
    private static ThingDef Gun(VerbProperties v, Type bullet = null)
    {
        v.range = 20f;
        v.defaultProjectile = new ThingDef { defName = "TestBullet", thingClass = bullet ?? typeof(Bullet), tickerType = TickerType.Normal, projectile = new ProjectileProperties { damageDef = DamageDefOf.Cut, damageAmountBase = 3 }, graphicData = new GraphicData { texPath = "Things/Bullet" } };
        return new ThingDef { defName = "TestGun", label = "test gun", verbs = new List<VerbProperties> { v }, comps = { new CompProperties_Equippable() } };
    }

    private static Verb Equip(Pawn p, ThingDef def)
    {
        var gun = (ThingWithComps)ThingMaker.MakeThing(def);
        // The caster is set by hand after equipping so the verb fires from this pawn.
        p.equipment.Primary = gun;
        Verb v = gun.GetComp<CompEquippable>().PrimaryVerb;
        v.caster = p;
        return v;
    }

    /// <summary>
    /// Detects any injury made by Cut damage, the damage type both the bullet and the self-damage
    /// verb use.
    /// </summary>
    private static bool Cut(Pawn p) => p.health.hediffSet.hediffs.Any(h => h.def == DamageDefOf.Cut.hediff);

    private List<Projectile> Shots(Map m) => m.listerThings.AllThings.OfType<Projectile>().ToList();

    [Fact]
    public void FateShotLaunchesAtTargetCountsAndUsesCharge()
    {
        Pawn p = MakePawn(), t = MakePawn(x: 15);
        ThingDef def = Gun(new VerbProperties { verbClass = typeof(Verb_FateShoot) });
        def.comps.Add(new CompProperties { compClass = typeof(CompApparelVerbOwner_Charged) });
        Verb v = Equip(p, def);
        // Firing must launch one projectile, record one shot and take charges from 3 to 2.
        v.EquipmentSource.GetComp<CompApparelVerbOwner_Charged>().remainingCharges = 3;
        v.TryStartCastOn(t);
        Assert.Single(Shots(map));
        Assert.Equal(1f, p.records.GetValue(RecordDefOf.ShotsFired));
        Assert.Equal(2, v.EquipmentSource.GetComp<CompApparelVerbOwner_Charged>().remainingCharges);
        Tick(10);
        Assert.Empty(Shots(map));
        Assert.True(Cut(t));
        // A target on another map gets no projectile and the shot count stays at 1.
        var other = new Map();
        Find.Maps.Add(other);
        v.TryStartCastOn(GenSpawn.Spawn(MakePawn(spawn: false), new IntVec3(12, 0, 10), other));
        Assert.Empty(Shots(map).Concat(Shots(other)));
        Assert.Equal(1f, p.records.GetValue(RecordDefOf.ShotsFired));
        // Casting at a bare cell still launches, and after one tick the projectile's x has moved
        // past 10 towards it.
        v.TryStartCastOn(new IntVec3(14, 0, 10));
        Tick(1);
        Assert.True(Shots(map).Single().ExactPosition.x > 10f);
        Assert.Equal(2f, p.records.GetValue(RecordDefOf.ShotsFired));
    }

    [Fact]
    public void SelfDamagingShotHurtsCasterUnlessDragonWithCheckGene()
    {
        Pawn t = MakePawn(x: 20);
        // Each tuple is (caster, checkGene, expected hurt). Only a dragon with checkGene on
        // escapes the 4 self damage, while a plain pawn, or a dragon without the check, is cut.
        foreach (var (p, check, hurt) in new[] { (MakePawn(), true, true), (MakeDragon(x: 5), true, false), (MakeDragon(x: 6), false, true) })
        {
            Equip(p, Gun(new VerbProperties_DamageSelf { verbClass = typeof(Verb_DamageSelf), checkGene = check, damageDef = DamageDefOf.Cut, damageAmount = 4f })).TryStartCastOn(t);
            Assert.Equal(1f, p.records.GetValue(RecordDefOf.ShotsFired));
            Assert.Equal(hurt, Cut(p));
        }
    }

    [Fact]
    public void SmartTraceTrailsAndDrawsFromTick4ThenHits()
    {
        Pawn p = MakePawn(x: 8), t = MakePawn(x: 27);
        Equip(p, Gun(new VerbProperties { verbClass = typeof(Verb_FateShoot) }, typeof(Bullet_SmartTrace))).TryStartCastOn(t);
        var b = (Bullet_SmartTrace)Shots(map).Single();
        int lines = FleckMaker.Lines.Count, drawn = Graphics.Drawn.Count;
        // No trail or draw happens for the first three ticks, then one of each per tick: tick 4
        // gives 1 and tick 6 gives 3, which is max(0, i - 3).
        for (int i = 1; i <= 6; i++)
        {
            Tick(1);
            b.Draw();
            Assert.Equal(Math.Max(0, i - 3), FleckMaker.Lines.Count - lines);
            Assert.Equal(Math.Max(0, i - 3), Graphics.Drawn.Count - drawn);
        }
        // The first trail line ends at the caster's draw position, and the bullet is drawn with
        // its own texture.
        Assert.Equal(p.DrawPos, FleckMaker.Lines[lines].end);
        Assert.Equal(LoongDefOf.NY_fleack_Trail, FleckMaker.Lines.Last().def);
        Assert.Equal("Things/Bullet", Graphics.Drawn.Last().material.texPath);
        Assert.NotEqual(10.5f, Graphics.Drawn.Last().position.z);
        // The target is still unhurt after six ticks, and 40 more ticks let the bullet arrive, hit
        // and be destroyed.
        Assert.False(Cut(t));
        Tick(40);
        Assert.True(b.Destroyed && Cut(t));
    }

    [Fact]
    public void TurretShootsWhileDraftedCoolsDownAndSurvivesSaveLoad()
    {
        Pawn p = MakePawn();
        // A hostile pawn gives the turret something to shoot at.
        MakePawn(faction: Faction.OfAncientsHostile, x: 16);
        ThingDef gun = Gun(new VerbProperties { verbClass = typeof(Verb_FateShoot), defaultCooldownTime = 2f });
        HediffDef hd = HediffDefWith(typeof(HediffWithComps), new HCP_TurretGun { turretDef = gun });
        // Both defs are registered so that the health tracker's save/load round trip can resolve
        // them by defName.
        DefDatabase<ThingDef>.Add(gun);
        DefDatabase<HediffDef>.Add(hd);
        p.health.AddHediff(hd);
        float Fired() => p.records.GetValue(RecordDefOf.ShotsFired);
        HC_TurretGun Turret() => p.health.hediffSet.hediffs.OfType<HediffWithComps>().Single(h => h.def == hd).GetComp<HC_TurretGun>();
        // Undrafted, the turret stays idle for 40 ticks, and once drafted it fires within 31.
        Tick(40);
        Assert.Equal(0f, Fired());
        p.drafter.Drafted = true;
        Tick(31);
        Assert.Equal(1f, Fired());
        Thing before = Turret().gun;
        // Reloading the health tracker builds a new gun instance that keeps the same
        // thingIDNumber.
        p.health = Scribe.LoadFromXml<Pawn_HealthTracker>(Scribe.SaveToXml(p.health), p);
        Assert.NotSame(before, Turret().gun);
        Assert.Equal(before.thingIDNumber, Turret().gun.thingIDNumber);
        // The 2-second cooldown is 120 ticks: the count is still 1 after 90 ticks and reaches 2
        // after 160.
        Tick(90);
        Assert.Equal(1f, Fired());
        Tick(70);
        Assert.Equal(2f, Fired());
        ((Command_Toggle)Turret().CompGetGizmos().Single()).toggleAction();
        Tick(200);
        Assert.Equal(2f, Fired());
    }
}
