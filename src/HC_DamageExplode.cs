/*
 * A hediff comp that sets off an explosion centred on the pawn after it takes damage. Radius,
 * damage type and amount, sound, spawned things, gas and fire chance all come from the properties.
 * A cooldown in game ticks lets at most one blast happen per interval, however many hits land.
 */
using System.Collections.Generic;
using Verse;

namespace ForgingDragon
{
    public class HCP_DamageExplode : HediffCompProperties
    {
        public int interval;
        public float radius;
        public DamageDef damageType;
        public int damageAmount = -1;
        public float penetration = -1;
        public SoundDef sound = null;
        public ThingDef thingCreated = null;
        public float thingCreatedChance = 0;
        /// <summary>
        /// When true, the pawn goes into the explosion's ignored list so its own blast does not hit
        /// it.
        /// </summary>
        public bool ignoreSelf = true;
        public GasType? gas;
        public float chanceToStartFire = 0;
        public HCP_DamageExplode()
        {
            this.compClass = typeof(HC_DamageExplode);
        }
    }
    //Explode when attacked
    public class HC_DamageExplode : HediffComp
    {
        private int nextHitTick;
        public HCP_DamageExplode Props
        {
            get
            {
                return (HCP_DamageExplode)this.props;
            }
        }
        public override void Notify_PawnPostApplyDamage(DamageInfo dinfo, float totalDamageDealt)
        {
                // The test is strictly greater, so with an interval of 60, a hit at tick 1000
                // blocks until tick 1060, and a hit on tick 1060 itself still does nothing.
                if (Find.TickManager.TicksGame > this.nextHitTick)
                {
                    this.nextHitTick = Find.TickManager.TicksGame + Props.interval;
                List<Thing> ignoredThings = null;
                if (Props.ignoreSelf)
                {
                    ignoredThings=new List<Thing>() { Pawn };
                }
                // The pawn is passed as instigator, so the blast's damage is credited to it.
                GenExplosion.DoExplosion(Pawn.Position, Pawn.Map, Props.radius, Props.damageType, Pawn, Props.damageAmount, Props.penetration, Props.sound, null, null, null, Props.thingCreated, Props.thingCreatedChance,1,Props.gas,false,null,0,1,Props.chanceToStartFire,false,null,ignoredThings);
                }
        }
    }
}
