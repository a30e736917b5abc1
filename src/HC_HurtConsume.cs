/*
 * Hediff comp that wears its parent hediff down as the pawn is hit. Each damage instance dealing
 * more than 1 lowers severity by 1. The configured sound and effect play at most once every 30
 * ticks.
 */
using RimWorld;
using Verse;
using Verse.Sound;

namespace ForgingDragon
{
    public class HCP_HurtConsume : HediffCompProperties
    {
        public SoundDef hitSound;
        public EffecterDef hitEffect;

        public HCP_HurtConsume()
        {
            this.compClass = typeof(HC_HurtConsume);
        }
    }

    public class HC_HurtConsume : HediffComp
    {
        /// <summary>
        /// The game tick after which the next sound and effect may play. It is not saved.
        /// </summary>
        private int nextHitTick;
        public new HCP_HurtConsume Props => (HCP_HurtConsume)this.props;

        public override void Notify_PawnPostApplyDamage(DamageInfo dinfo, float totalDamageDealt)
        {
            if (totalDamageDealt > 1f)
            {
                if (Find.TickManager.TicksGame > nextHitTick)
                {
                    this.nextHitTick = Find.TickManager.TicksGame + 30;
                    this.Props.hitSound?.PlayOneShot(new TargetInfo(this.Pawn.PositionHeld, this.Pawn.MapHeld));
                    Effecter effecter = this.Props.hitEffect?.Spawn();
                    effecter?.Trigger(this.Pawn, this.Pawn);
                    effecter?.Cleanup();
                }
                // Severity drops even when the sound is throttled, so two hits in the same tick
                // both count.
                this.parent.Severity -= 1f;
            }
        }
    }
}
