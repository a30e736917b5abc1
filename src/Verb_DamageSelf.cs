/*
 * Shooting verb that fires normally and, after each successful shot, damages its own caster. The
 * damage uses the configured def and amount and is credited to the weapon. With checkGene set,
 * casters that have a loong gene are spared.
 */
using RimWorld;
using Verse;

namespace ForgingDragon
{
    public class Verb_DamageSelf : Verb_Shoot
    {
        public new VerbProperties_DamageSelf VerbProps => (VerbProperties_DamageSelf)this.verbProps;

        protected override bool TryCastShot()
        {
            bool shotFired = base.TryCastShot();
            // This reduces to: damage when checkGene is off, or when the caster lacks a loong
            // gene.
            if (shotFired && ((VerbProps.checkGene && !this.CasterPawn.genes.HasLoongGene()) || !VerbProps.checkGene))
            {
                DamageInfo dinfo = new DamageInfo(VerbProps.damageDef, VerbProps.damageAmount, 0f, -1f, this.caster, null, this.EquipmentSource.def);
                this.CasterPawn.TakeDamage(dinfo);
            }
            return shotFired;
        }
    }

    public class VerbProperties_DamageSelf : VerbProperties
    {
        public bool checkGene;

        public DamageDef damageDef;

        public float damageAmount;
    }
}
