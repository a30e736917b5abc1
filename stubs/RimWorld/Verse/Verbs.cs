// Stand-in for the game: verbs, shooting, projectiles and the equipment comps that own them.
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse;
using UnityEngine;

namespace Verse
{
    public enum VerbState
    {
        Idle,
        Bursting
    }

    [Flags]
    public enum ProjectileHitFlags
    {
        None = 0,
        IntendedTarget = 1,
        NonTargetPawns = 2,
        All = -1
    }

    public class VerbProperties
    {
        public Type verbClass = typeof(Verb);
        public float range = 1.42f;
        public ThingDef defaultProjectile;
        public int burstShotCount = 1;
        public int ticksBetweenBurstShots = 10;
        public float defaultCooldownTime;
        public bool stopBurstWithoutLos = true;
    }

    public class ProjectileProperties
    {
        public float speed = 60f;
        public bool flyOverhead;
        public DamageDef damageDef;
        public int damageAmountBase = 10;
    }

    public abstract class Verb
    {
        public VerbProperties verbProps;
        public Thing caster;
        public ThingWithComps equipmentSource;
        public LocalTargetInfo currentTarget;
        public VerbState state;
        public Action castCompleteCallback;
        public int lastShotTick = -999999;
        protected int burstShotsLeft;
        protected int ticksToNextBurstShot;

        public Pawn CasterPawn => caster as Pawn;

        public bool CasterIsPawn => caster is Pawn;

        public ThingWithComps EquipmentSource => equipmentSource;

        public virtual ThingDef Projectile => verbProps.defaultProjectile;

        public virtual float EffectiveRange => verbProps.range;

        /// <summary>
        /// Fires the first shot at once, with no warmup, unlike the game, where a pawn caster first
        /// goes through a warmup stance.
        /// </summary>
        public bool TryStartCastOn(LocalTargetInfo castTarg, bool surpriseAttack = false, bool canHitNonTargetPawns = true, bool preventFriendlyFire = false, bool nonInterruptingSelfCast = false)
        {
            if (caster == null || !castTarg.IsValid)
            {
                return false;
            }
            currentTarget = castTarg;
            burstShotsLeft = verbProps.burstShotCount;
            state = VerbState.Bursting;
            TryCastNextBurstShot();
            return true;
        }

        public void VerbTick()
        {
            if (state == VerbState.Bursting && --ticksToNextBurstShot <= 0)
            {
                TryCastNextBurstShot();
            }
        }

        protected void TryCastNextBurstShot()
        {
            TryCastShot();
            burstShotsLeft--;
            ticksToNextBurstShot = verbProps.ticksBetweenBurstShots;
            if (burstShotsLeft <= 0)
            {
                state = VerbState.Idle;
                castCompleteCallback?.Invoke();
            }
        }

        protected virtual bool TryCastShot() => false;

        /// <summary>
        /// Checks only distance against EffectiveRange and ignores forceNormalBullet, unlike the
        /// game, which also needs line of sight and searches for a clear line.
        /// </summary>
        public bool TryFindShootLineFromTo(IntVec3 root, LocalTargetInfo targ, out ShootLine resultingLine, bool forceNormalBullet = false)
        {
            resultingLine = new ShootLine(root, targ.Cell);
            return root.DistanceTo(targ.Cell) <= EffectiveRange;
        }
    }

    public class Verb_LaunchProjectile : Verb
    {
        protected override bool TryCastShot()
        {
            if (currentTarget.HasThing && currentTarget.Thing.Map != caster.Map || Projectile == null)
            {
                return false;
            }
            TryFindShootLineFromTo(caster.Position, currentTarget, out ShootLine line);
            var projectile = (Projectile)GenSpawn.Spawn(Projectile, line.Source, caster.Map);
            projectile.Launch(caster, caster.DrawPos, currentTarget, currentTarget, ProjectileHitFlags.IntendedTarget, false, EquipmentSource);
            lastShotTick = Find.TickManager.TicksGame;
            return true;
        }
    }

    public class Verb_Shoot : Verb_LaunchProjectile
    {
        protected override bool TryCastShot()
        {
            bool shot = base.TryCastShot();
            if (shot && CasterIsPawn)
            {
                CasterPawn.records.Increment(RecordDefOf.ShotsFired);
            }
            return shot;
        }
    }

    public struct ShootLine
    {
        private IntVec3 source;
        private IntVec3 dest;

        public ShootLine(IntVec3 source, IntVec3 dest)
        {
            this.source = source;
            this.dest = dest;
        }

        public IntVec3 Source => source;

        public void ChangeDestToMissWild_NewTemp(float aimOnChance, bool flyOverhead, Map map)
        {
            if (!Rand.Chance(aimOnChance))
            {
                dest = CellFinder.RandomClosewalkCellNear(dest, map, 2);
            }
        }
    }

    public struct ShotReport
    {
        public float AimOnTargetChance_StandardTarget;

        /// <summary>
        /// Hit chance here depends only on distance, falling by 0.02 per cell to a floor of 0.1 (10
        /// cells gives 0.8, 45 or more gives 0.1). The game combines many factors, such as shooter
        /// skill, weather and cover.
        /// </summary>
        public static ShotReport HitReportFor(Thing caster, Verb verb, LocalTargetInfo target)
        {
            return new ShotReport { AimOnTargetChance_StandardTarget = Math.Max(0.1f, 1f - caster.Position.DistanceTo(target.Cell) / 50f) };
        }
    }

    public class Projectile : ThingWithComps
    {
        protected Vector3 origin;
        protected Vector3 destination;
        protected Thing launcher;
        protected LocalTargetInfo usedTarget;
        protected LocalTargetInfo intendedTarget;
        protected ThingDef equipmentDef;
        protected int ticksToImpact;
        private int startingTicksToImpact;

        protected float DistanceCoveredFraction => startingTicksToImpact <= 0 ? 1f : Math.Min(Math.Max(1f - (float)ticksToImpact / startingTicksToImpact, 0f), 1f);

        public Vector3 ExactPosition => origin + (destination - origin) * DistanceCoveredFraction;

        public Material DrawMat => new Material { texPath = def.graphicData?.texPath };

        public virtual void Launch(Thing launcher, Vector3 origin, LocalTargetInfo usedTarget, LocalTargetInfo intendedTarget, ProjectileHitFlags hitFlags, bool preventFriendlyFire = false, Thing equipment = null, ThingDef targetCoverDef = null)
        {
            this.launcher = launcher;
            this.origin = origin;
            this.usedTarget = usedTarget;
            this.intendedTarget = intendedTarget;
            equipmentDef = equipment?.def;
            destination = usedTarget.CenterVector3;
            startingTicksToImpact = Math.Max(1, (int)Math.Ceiling(Vector3.Distance(origin, destination) / (def.projectile.speed / 100f)));
            ticksToImpact = startingTicksToImpact;
        }

        public override void Tick()
        {
            base.Tick();
            ticksToImpact--;
            if (ticksToImpact <= 0)
            {
                Impact(usedTarget.Thing);
            }
        }

        public void Draw()
        {
            DrawAt(ExactPosition);
        }

        protected virtual void DrawAt(Vector3 drawPos, bool flip = false)
        {
        }

        protected virtual void Impact(Thing hitThing, bool blockedByShield = false)
        {
            Destroy();
        }
    }

    public class CompProperties_Equippable : CompProperties
    {
        public CompProperties_Equippable()
        {
            compClass = typeof(CompEquippable);
        }
    }

    public class CompEquippable : ThingComp
    {
        private List<Verb> verbs;

        public List<Verb> AllVerbs => verbs ??= parent.def.Verbs.Select(MakeVerb).ToList();

        public Verb PrimaryVerb => AllVerbs[0];

        private Verb MakeVerb(VerbProperties props)
        {
            var verb = (Verb)Activator.CreateInstance(props.verbClass);
            verb.verbProps = props;
            verb.equipmentSource = parent;
            return verb;
        }
    }

    public class CompMannable : ThingComp
    {
        public Pawn ManningPawn;
    }
}

namespace RimWorld
{
    public class Bullet : Projectile
    {
        protected override void Impact(Thing hitThing, bool blockedByShield = false)
        {
            base.Impact(hitThing, blockedByShield);
            hitThing?.TakeDamage(new DamageInfo(def.projectile.damageDef, def.projectile.damageAmountBase, 0f, -1f, launcher, null, equipmentDef));
        }
    }

    public class CompChangeableProjectile : ThingComp
    {
        public int loadedCount;

        public void Notify_ProjectileLaunched()
        {
            loadedCount--;
        }
    }

    public class CompApparelVerbOwner_Charged : ThingComp
    {
        public int remainingCharges;

        public void UsedOnce()
        {
            remainingCharges--;
        }
    }
}
