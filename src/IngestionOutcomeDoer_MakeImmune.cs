/*
 * Ingestion outcome that sets immunity to full. With a disease configured, this happens only if
 * the pawn has that disease and already has an immunity record for it. With no disease configured,
 * every immunity record the pawn holds is set to full.
 */
using RimWorld;
using System.Collections.Generic;
using Verse;

namespace ForgingDragon
{
    public class IngestionOutcomeDoer_MakeImmune : IngestionOutcomeDoer
    {
        public HediffDef disease;

        protected override void DoIngestionOutcomeSpecial(Pawn pawn, Thing ingested, int ingestedCount)
		{
            HediffSet hediffSet = pawn.health.hediffSet;
            Hediff hediff = hediffSet.GetFirstHediffOfDef(this.disease);
            List<ImmunityRecord> immunityList = pawn.health.immunity.ImmunityListForReading;

            // Only the first matching record changes. If the pawn has the disease but no record
            // for it yet, nothing changes.
            if (this.disease != null && hediff != null)
            {
                for (int i = 0; i < immunityList.Count; i++)
                {
                    if (immunityList[i].hediffDef == this.disease)
                    {
                        immunityList[i].immunity = 1f;
                        break;
                    }
                }
            }
            else if (this.disease == null)
            {
                for (int i = 0; i < immunityList.Count; i++)
                {
                    immunityList[i].immunity = 1f;
                }
            }
        }
    }
}
