/*
 * A hediff comp that, on a living, humanlike, non-mutant pawn, keeps blood loss held at a fixed
 * severity and now and then drops a stack of a configured item next to the pawn. Every 2500 ticks
 * it replaces the blood loss hediff and counts down a saved wait. When the wait runs out, it
 * refills the wait from the properties, spawns the item and, for player pawns, posts a message.
 * The tooltip shows the wait left in days, and both counters are saved with the game.
 */
using UnityEngine;
using Verse.AI;
using Verse;
using RimWorld;

namespace ForgingDragon
{
    public class HCP_BloodExtracter : HediffCompProperties
    {
        public ThingDef thing;
        /// <summary>
        /// Wait in ticks between drops; at the 60000 ticks per day the tooltip divides by, 300000
        /// gives five days.
        /// </summary>
        public int needTime = 300000;


        public HCP_BloodExtracter()
        {
            this.compClass = typeof(HC_BloodExtracter);
        }

    }


    public class HC_BloodExtracter : HediffComp
    {


        private int tick;

        private int tickwait;

        public HCP_BloodExtracter Props
        {
            get
            {
                return (HCP_BloodExtracter)this.props;
            }
        }

        public override void CompPostMake()
        {
            base.CompPostMake();
            // Seeds the countdown only when the hediff is created; a loaded comp takes tickwait
            // from the save instead.
            tickwait = Props.needTime;
        }


        public override void CompPostTick(ref float severityAdjustment)
        {
            tick++;
            if (tick > 2500)
            {
                tick = 0;
                if (Pawn.Spawned && Pawn.Map != null&& HasBlood()) 
                {
                    // Time only runs down while the pawn is spawned on a map and passes HasBlood,
                    // so a dead, mutant or unspawned pawn pauses the countdown.
                    tickwait -= 2500;

                    Hediff h =Pawn.health.hediffSet.GetFirstHediffOfDef(HediffDefOf.BloodLoss);

                    if (h != null) 
                    {
                       Pawn.health.RemoveHediff(h);
                    }

                    // Removing and re-adding gives a fresh BloodLoss that is set to exactly 0.55
                    // on each pass, whatever severity the old one had reached.
                    h = Pawn.health.AddHediff(HediffDefOf.BloodLoss);

                    h.Severity = 0.55f;

                    if (tickwait <= 0)
                    {
                        tickwait = Props.needTime;
                        Thing thing = ThingMaker.MakeThing(Props.thing);
                        thing.stackCount = 10;
                        GenPlace.TryPlaceThing(thing, Pawn.Position, Pawn.Map, ThingPlaceMode.Near);
                        if (Pawn.Faction==Faction.OfPlayer)
                        Messages.Message("NY_MessageMakeBloodEssence".Translate(Pawn.Named("PAWN")),thing, MessageTypeDefOf.PositiveEvent, false);
                    }


                }
           
            }
        }

        public bool HasBlood()
        {
            if (!this.Pawn.Dead && !Pawn.IsMutant&& Pawn.RaceProps.Humanlike) 
            {

                return true;
            }
            return false;
        }
        public override string CompTipStringExtra
        {
            get
            {
                if(HasBlood())
                return "NY_DaysLeft".Translate(Mathf.RoundToInt(tickwait/60000f), Props.thing.label);
                return base.CompTipStringExtra;
            }
        }

        public override void CompExposeData()
        {
            base.CompExposeData();
            Scribe_Values.Look(ref tick, "tick",0);
            Scribe_Values.Look(ref tickwait, "tickwait",0);
        }
    }
}
