/*
 * Ingestion outcome that removes the first instance of the configured hediff from the eater. It
 * does nothing when no hediff is configured or the pawn lacks it.
 */
using RimWorld;
using System.Collections.Generic;
using Verse;

namespace ForgingDragon
{
    public class IngestionOutcomeDoer_Remove : IngestionOutcomeDoer
    {
        public HediffDef hediff;

        protected override void DoIngestionOutcomeSpecial(Pawn pawn, Thing ingested, int ingestedCount)
		{
            HediffSet hediffSet = pawn.health.hediffSet;
            Hediff hediff = hediffSet.GetFirstHediffOfDef(this.hediff);

            if (this.hediff != null && hediff != null)
            {
                pawn.health.RemoveHediff(hediff);
            }
        }
    }
}
