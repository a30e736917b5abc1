/*
 * A hediff comp that warns once and then triggers an incident when it is removed. On the first
 * tick the pawn is spawned on a map, it posts the configured text as a negative message. When the
 * hediff is removed while the pawn is still on a map, it forces the configured incident on that
 * map, with the pawn's position as the infestation location.
 */
using RimWorld;
using Verse;

namespace ForgingDragon
{
    public class HCP_RaidComing : HediffCompProperties
    {
        public IncidentDef raid;
        public string text;

        public HCP_RaidComing()
        {
            this.compClass = typeof(HC_RaidComing);
        }

    }
    public class HC_RaidComing : HediffComp
    {
        public HCP_RaidComing Props
        {
            get
            {
                return (HCP_RaidComing)this.props;
            }
        }

        /// <summary>
        /// This flag is not written to the save, so it starts false again after loading and the
        /// message is shown once more.
        /// </summary>
        private bool hasSpoken = false;

        public override void CompPostTick(ref float severityAdjustment)
        {
            if (Pawn.Spawned && Pawn.Map != null)
            {
                if (Props.text != null && !hasSpoken)
                {
                    Messages.Message(Props.text, Pawn, MessageTypeDefOf.NegativeEvent);
                    hasSpoken = true;
                }
            }
        }

        public override void CompPostPostRemoved()
        {
            if (Pawn.Spawned && Pawn.Map != null)
            {
                if (Props.raid != null)
                {
                    IncidentParms parms = new IncidentParms();
                    parms.target = Pawn.Map;
                    parms.infestationLocOverride = Pawn.Position;
                    parms.forced = true;
                    // Raises whatever points the new parms hold to at least 100 before running the
                    // incident.
                    if (parms.points < 100)
                    {
                        parms.points = 100;
                    }
                    Props.raid.Worker.TryExecute(parms);
                }
            }
        }
    }
}
