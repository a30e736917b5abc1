/*
 * A hediff comp that gives the pawn a built-in gun, which fires on its own while the pawn is
 * drafted, awake and able, and fire at will is on. On creation it makes the gun from the
 * properties and binds each verb to the pawn, with a callback that starts the cooldown after a
 * cast. Each tick it advances the primary verb. Between bursts it counts down warm-up and
 * cooldown, and every 30 ticks with no cooldown it looks for a threat, waiting one tick before
 * casting. The comp serves as the target searcher, and the gun, counters, target and toggle are
 * saved.
 */
using System.Collections.Generic;
using UnityEngine;
using Verse;
using Verse.AI;
using RimWorld;

namespace ForgingDragon
{
    public class HCP_TurretGun : HediffCompProperties
    {
        public ThingDef turretDef;
        public HCP_TurretGun()
        {
            compClass = typeof(HC_TurretGun);
        }
    }

    public class HC_TurretGun : HediffComp, IAttackTargetSearcher
    {
        private static readonly CachedTexture Icon = new CachedTexture("UI/Abilities/PiercingSpine");
        /// <summary>
        /// The gun is not spawned here; it only supplies the equippable comp and its verbs, and it
        /// is saved deeply with the hediff.
        /// </summary>
        public Thing gun;

        private bool fireAtWill = true;

        /// <summary>
        /// Ticks until a found target is fired on; it is set to 1 when a target is found, so the
        /// cast starts on the next tick.
        /// </summary>
        private int burstWarmupTicksLeft;

        /// <summary>
        /// Set from the verb's cooldown when a cast finishes; no new target is searched while it is
        /// above zero.
        /// </summary>
        private int burstCooldownTicksLeft;

        protected LocalTargetInfo currentTarget = LocalTargetInfo.Invalid;

        private int lastAttackTargetTick;

        private LocalTargetInfo lastAttackedTarget = LocalTargetInfo.Invalid;

        public Thing Thing => Pawn;

        public Verb CurrentEffectiveVerb => AttackVerb;

        public LocalTargetInfo LastAttackedTarget => lastAttackedTarget;

        public int LastAttackTargetTick => lastAttackTargetTick;

        public HCP_TurretGun Props
        {
            get
            {
                return (HCP_TurretGun)this.props;
            }
        }

        public override void CompPostMake()
        {
            base.CompPostMake();
            MakeGun();
        }
        private void MakeGun()
        {
            gun = ThingMaker.MakeThing(Props.turretDef);
            UpdateGunVerbs();
        }
        private void UpdateGunVerbs()
        {
            foreach (Verb verb in GunCompEq.AllVerbs)
            {
                verb.caster = Pawn;
                // This callback is what starts the cooldown: a finished cast sets it to the
                // cooldown in seconds converted to ticks, so 2 seconds becomes 120 at 60 ticks per
                // second.
                verb.castCompleteCallback = delegate
                {
                    burstCooldownTicksLeft = AttackVerb.verbProps.defaultCooldownTime.SecondsToTicks();
                };
            }
        }



        /// <summary>
        /// Read from the gun on every access rather than kept in a field.
        /// </summary>
        public CompEquippable GunCompEq => gun.TryGetComp<CompEquippable>();

        public Verb AttackVerb => GunCompEq.PrimaryVerb;
        public override void CompPostTick(ref float severityAdjustment)
        {
            if (!CanShoot)
                return;
            // The verb is ticked before the state check so that a running burst keeps firing its
            // shots.
            AttackVerb.VerbTick();

            // While a burst runs, warm-up, cooldown and search are all paused.
            if (AttackVerb.state != VerbState.Bursting)
            {
                //开始预热阶段
                if (burstWarmupTicksLeft > 0)
                {
                    burstWarmupTicksLeft--;
                    if (burstWarmupTicksLeft == 0)
                    {
                        AttackVerb.TryStartCastOn(currentTarget);
                        // Records the attack for the searcher interface's last-target properties.
                        lastAttackTargetTick = Find.TickManager.TicksGame;
                        lastAttackedTarget = currentTarget;
                    }

                    // Returning during warm-up keeps the cooldown from counting and the search
                    // from replacing the target.
                    return;
                }

                if (burstCooldownTicksLeft > 0) // 正常情况下，这就是个冷却时间计数器
                {
                    burstCooldownTicksLeft--;
                }

                // 只在没有冷却时间，且没有燃烧时间的时，才开始搜索有敌人没有
                if (burstCooldownTicksLeft <= 0 && Pawn.IsHashIntervalTick(30))
                {
                    // With the comp as searcher, the finder works from its Thing, which is the
                    // pawn, and its CurrentEffectiveVerb, which is the gun's primary verb.
                    currentTarget = (Thing)
                        AttackTargetFinder
                            .BestShootTargetFromCurrentPosition(
                                this,
                                TargetScanFlags.NeedThreat | TargetScanFlags.NeedAutoTargetable,
                                null);
                    if (currentTarget.IsValid)
                        burstWarmupTicksLeft = 1;
                    else
                        currentTarget = LocalTargetInfo.Invalid;
                }
            }
        }

        //开火条件
        private bool CanShoot
        {
            get
            {
                // Because drafting is required, an undrafted pawn never fires, and all counters
                // stop until it is drafted again.
                if (!Pawn.Spawned || Pawn.Dead || Pawn.Downed || !Pawn.Awake() || !Pawn.Drafted || Pawn.Map == null || !fireAtWill)
                {
                    return false;
                }
                return true;
            }
        }

        public override IEnumerable<Gizmo> CompGetGizmos()
        {
            yield return new Command_Toggle
            {
                defaultLabel = "FakePawnHaloFiresAtWill".Translate(),
                defaultDesc = "FakePawnHaloFiresAtWillDesc".Translate(),
                icon = Icon.Texture,
                isActive = () => fireAtWill,
                toggleAction = delegate
                {
                    // Flipping this off makes CanShoot false, which stops every tick step,
                    // including the cooldown count.
                    fireAtWill = !fireAtWill;
                }
            };
        }
        public override void CompExposeData()
        {
            base.CompExposeData();
            Scribe_Values.Look(ref burstCooldownTicksLeft, "burstCooldownTicksLeft", 0);
            Scribe_Values.Look(ref burstWarmupTicksLeft, "burstWarmupTicksLeft", 0);
            Scribe_TargetInfo.Look(ref currentTarget, "currentTarget");
            Scribe_Deep.Look(ref gun, "gun");
            Scribe_Values.Look(ref fireAtWill, "fireAtWill", true);
            // A save without a gun gets a new one, logged as an error, because the verbs are read
            // from it.
            if (Scribe.mode == LoadSaveMode.PostLoadInit&&gun==null)
            {
                Log.Error("[ForgingDragon]  Gun is null after load. ");
                MakeGun();
            }
            else if (Scribe.mode == LoadSaveMode.PostLoadInit)
            {
                // The verbs' caster and callback are not saved, so a loaded gun's verbs are rebound.
                UpdateGunVerbs();
            }
        }
    }
}
