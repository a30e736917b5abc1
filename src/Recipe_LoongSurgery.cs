/*
 * Surgery recipe offered only on pawns with a loong gene. It adds the recipe's hediff to the
 * chosen part. Valid parts are the recipe's fixed parts that are present and have no added part on
 * themselves or an ancestor. They must also carry no hediff of the same def and none the recipe is
 * incompatible with.
 */
using RimWorld;
using System.Collections.Generic;
using System.Linq;
using Verse;

namespace ForgingDragon
{
    public class Recipe_LoongSurgery : Recipe_Surgery
    {
        public override bool AvailableOnNow(Thing thing, BodyPartRecord part = null)
        {
            // The gene check comes before the base availability check, so pawns without genes
            // never reach it.
            return thing is Pawn pawn && pawn.genes != null && pawn.genes.HasLoongGene() && base.AvailableOnNow(thing, part);
        }

        public override IEnumerable<BodyPartRecord> GetPartsToApplyOn(Pawn pawn, RecipeDef recipe)
		{
			return MedicalRecipesUtility.GetFixedPartsToApplyOn(recipe, pawn, (BodyPartRecord record) =>
			{
                return pawn.health.hediffSet.GetNotMissingParts().Contains(record) && !pawn.health.hediffSet.PartOrAnyAncestorHasDirectlyAddedParts(record) && !pawn.health.hediffSet.hediffs.Any((Hediff x) => x.Part == record && (x.def == recipe.addsHediff || !recipe.CompatibleWithHediff(x.def)));
			});
		}

		public override void ApplyOnPawn(Pawn pawn, BodyPartRecord part, Pawn billDoer, List<Thing> ingredients, Bill bill)
		{
			// Without a surgeon, the failure check and the tale are skipped and the hediff is
			// always added.
			if (billDoer != null)
			{
				if (CheckSurgeryFail(billDoer, pawn, ingredients, part, bill))
				{
					return;
				}
				TaleRecorder.RecordTale(TaleDefOf.DidSurgery, billDoer, pawn);
			}
			pawn.health.AddHediff(recipe.addsHediff, part);
		}
	}
}
