/*
 * Thing set maker that generates a single pawn of its pawn kind in the NY_ForgingDragonUnion
 * faction, optionally downed. If generation leaves the pawn standing, it is damaged until downed.
 * The parms argument is not used.
 */
using RimWorld;
using System.Collections.Generic;
using Verse;

namespace ForgingDragon
{
    public class ThingSetMaker_PawnSpecial : ThingSetMaker_Pawn
    {
        public bool downed;

        protected override void Generate(ThingSetMakerParams parms, List<Thing> outThings)
        {
            Pawn newPawn = PawnGenerator.GeneratePawn(new PawnGenerationRequest(this.pawnKind, Find.FactionManager.FirstFactionOfDef(LoongDefOf.NY_ForgingDragonUnion), PawnGenerationContext.NonPlayer, -1, false, false, downed));
            if (downed && !newPawn.health.Downed)
            {
                HealthUtility.DamageUntilDowned(newPawn);
            }
            outThings.Add(newPawn);
        }
    }
}
