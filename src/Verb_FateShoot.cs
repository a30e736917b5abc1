/*
 * Shooting verb that launches one projectile per call. It stops without firing when the target is
 * on another map, when no projectile is defined, or when line of sight is missing and the verb
 * stops bursts without it. Otherwise it notifies the projectile and charge comps and handles
 * manned turrets. It then spawns the projectile and launches it at the current target.
 */
using RimWorld;
using UnityEngine;
using Verse;
using Verse.Sound;

namespace ForgingDragon
{
    public class Verb_FateShoot : Verb_Shoot
    {

        protected override bool TryCastShot()
        {
            if (this.currentTarget.HasThing && this.currentTarget.Thing.Map != this.caster.Map)
            {
                return false;
            }

            ThingDef projectileDef = this.Projectile;
            if (projectileDef == null)
            {
                return false;
            }

            // The shoot line is computed even when it is not needed for the early exit, because
            // its source cell is where the projectile spawns.
            bool hasLineOfSight = this.TryFindShootLineFromTo(this.caster.Position, this.currentTarget, out var resultingLine, forceNormalBullet: false);
            if (this.verbProps.stopBurstWithoutLos && !hasLineOfSight)
            {
                return false;
            }

            if (this.EquipmentSource != null)
            {
                // These comps are notified before the projectile exists, so a call that goes on to
                // launch nothing still counts as a use.
                this.EquipmentSource.GetComp<CompChangeableProjectile>()?.Notify_ProjectileLaunched();
                this.EquipmentSource.GetComp<CompApparelVerbOwner_Charged>()?.UsedOnce();
            }

            this.lastShotTick = Find.TickManager.TicksGame;
            Thing launcher = this.caster;
            Thing equipmentSource = this.EquipmentSource;
            CompMannable compMannable = this.caster.TryGetComp<CompMannable>();
            // On a manned turret, the manning pawn becomes the launcher and the turret itself
            // becomes the equipment source.
            if (compMannable?.ManningPawn != null)
            {
                launcher = compMannable.ManningPawn;
                equipmentSource = this.caster;
            }

            Vector3 drawPos = this.caster.DrawPos;
            // The projectile is spawned at the shoot line's source cell but launched from the
            // caster's draw position.
            Projectile projectile = (Projectile)GenSpawn.Spawn(projectileDef, resultingLine.Source, this.caster.Map);
            ShotReport shotReport = ShotReport.HitReportFor(this.caster, this, this.currentTarget);
            if (projectile != null)
            {
                resultingLine.ChangeDestToMissWild_NewTemp(shotReport.AimOnTargetChance_StandardTarget, projectile.def.projectile.flyOverhead, this.caster.Map);
                // Launch always uses currentTarget as both the used and the intended target, with
                // the intended-target hit flag.
                projectile.Launch(launcher, drawPos, this.currentTarget, this.currentTarget, ProjectileHitFlags.IntendedTarget, false, equipmentSource);
                if (this.CasterIsPawn)
                {
                    this.CasterPawn.records.Increment(RecordDefOf.ShotsFired);
                }
            }

            // Returns true whenever the early checks pass, even if no projectile was spawned.
            return true;
        }
    }
}
