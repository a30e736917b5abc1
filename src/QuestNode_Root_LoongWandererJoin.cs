/*
 * Wanderer-join quest root that builds its joining pawn from a request stored in the quest slate
 * under overridePawnGenParams, which TC_JoinPawn fills. Without one, it falls back to an ancient
 * soldier. The pawn is registered as a world pawn unless it already is one.
 */
using RimWorld;
using RimWorld.Planet;
using RimWorld.QuestGen;
using Verse;

namespace ForgingDragon
{	
	public class QuestNode_Root_LoongWandererJoin : QuestNode_Root_WandererJoin_WalkIn
	{
        public override Pawn GeneratePawn()
        {
            if (!QuestGen.slate.TryGet<PawnGenerationRequest>("overridePawnGenParams", out var req))
            {
                req = new PawnGenerationRequest(PawnKindDefOf.AncientSoldier, null, PawnGenerationContext.NonPlayer, -1, true, false, false, false, false, 0f);
            }

            Pawn pawn = PawnGenerator.GeneratePawn(req);
            if (!pawn.IsWorldPawn())
            {
                Find.WorldPawns.PassToWorld(pawn);
            }

            return pawn;
        }
    }
}
