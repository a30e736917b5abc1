/*
 * A hediff comp that slowly turns an adult pawn into a player-faction ghoul. Every 300 ticks it
 * raises the parent's severity, faster while the pawn cannot be awake. At severity 1 it makes the
 * pawn a ghoul, shows a mote, removes the configured hediff, moves the pawn to the player's
 * faction and removes its own hediff. A pawn that is already a mutant just loses the hediff. On
 * removal, the configured hediff is added if the parent's tend duration comp reports that it
 * should be removed.
 */
using RimWorld;
using Verse;
using UnityEngine;


namespace ForgingDragon
{
    public class HCP_TurnGhoul : HediffCompProperties
    {
        public HediffDef hediff;
        public ThingDef mote;
        public HCP_TurnGhoul()
        {
            compClass = typeof(HC_TurnGhoul);
        }
    }
    public class HC_TurnGhoul : HediffComp
    {
        private int tick;

        public HCP_TurnGhoul Props
        {
            get
            {
                return (HCP_TurnGhoul)this.props;
            }
        }

        public override void CompPostPostRemoved()
        {
            HediffComp_TendDuration tendDuration = this.parent.GetComp<HediffComp_TendDuration>();
            if (tendDuration != null && tendDuration.CompShouldRemove)
            {
                Pawn.health.AddHediff(Props.hediff);
            }
        }

        public override void CompPostTick(ref float severityAdjustment)
        {
            tick++;
            if (tick >= 300)
            {
                tick = 0;
                // Children, dead pawns and unspawned pawns make no progress, but the tick counter
                // still cycles.
                if (Pawn.Spawned && !Pawn.Dead && Pawn.ageTracker.Adult)
                {
                    if (Pawn.IsMutant)
                    {
                        Pawn.health.RemoveHediff(parent);
                        return;
                    }
                    float add = 0.4f;
                    if (!Pawn.health.capacities.CanBeAwake)
                    {
                        add = 0.5f;
                    }
                    // Each step adds 0.4 / 200 = 0.002, or 0.0025 when the pawn can't be awake;
                    // from 0 that takes 500 steps of 300 ticks (150000 ticks), or 400 steps
                    // (120000 ticks) without waking.
                    this.parent.Severity += add/200;
                    if (parent.Severity == 1)
                    {
                        MutantUtility.SetPawnAsMutantInstantly(Pawn, MutantDefOf.Ghoul);
                        MoteMaker.MakeAttachedOverlay(Pawn, Props.mote, Vector3.zero);
                        Hediff hediff=Pawn.health.hediffSet.GetFirstHediffOfDef(Props.hediff);
                        if (hediff != null)
                        {
                            Pawn.health.RemoveHediff(hediff);
                        }
                        // A pawn from any other faction, or with none, is moved to the player's.
                        if (Pawn.Faction != Faction.OfPlayer)
                        {
                            Pawn.SetFaction(Faction.OfPlayer);
                        }
                        // Removing the parent also runs the removal hook above.
                        Pawn.health.RemoveHediff(parent);
                    }
                }
            }
        }
    }
}
