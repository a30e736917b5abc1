/*
 * A hediff comp that keeps a configured mote attached as an overlay on the pawn, checking once
 * every interval ticks. When no mote exists yet or the last one was destroyed, it makes a new one,
 * and each check calls Maintain on the current one so it stays alive.
 */
using RimWorld;
using UnityEngine;
using Verse;

namespace ForgingDragon
{
    public class HCP_Ghost : HediffCompProperties
    {
        public ThingDef mote;
        public int interval;
        public HCP_Ghost()
        {
            compClass = typeof(HC_Ghost);
        }
    }
    public class HC_Ghost : HediffComp
    {
        private int tick;
        private Mote mote;
        public HCP_Ghost Props
        {
            get
            {
                return (HCP_Ghost)this.props;
            }
        }
        public override void CompPostTick(ref float severityAdjustment)
        {
            tick++;
            if (tick >= Props.interval) 
            {
                tick = 0;
                if (Props.mote!=null&&(mote==null||mote.Destroyed))
                mote=MoteMaker.MakeAttachedOverlay(Pawn, Props.mote, Vector3.zero);
                mote?.Maintain();
            }
        }
    }
}
