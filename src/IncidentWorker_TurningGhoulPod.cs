/*
 * An incident worker that drops a single berserk fighter in a drop pod near a raid drop centre and
 * sends a small-threat letter about it. The fighter comes from the union faction, or from the
 * hostile ancients when that faction is absent. A close drop centre is tried first, with a distant
 * one as the fallback, and the worker fails only when no map is given or the cell is invalid.
 */
using System.Collections.Generic;
using RimWorld;
using Verse;

namespace ForgingDragon
{
    public class IncidentWorker_TurningGhoulPod : IncidentWorker
    {
        protected override bool TryExecuteWorker(IncidentParms parms)
        {
            Map map = parms.target as Map;
            if (parms.target == null||map==null)
            {
                return false;
            }
            IntVec3 dropCell;
            if (!DropCellFinder.TryFindRaidDropCenterClose(out dropCell, map))
            {
                dropCell = DropCellFinder.FindRaidDropCenterDistant(map);
            }
            if (dropCell.IsValid)
            {
                // FirstFactionOfDef gives null when no faction of that def exists in the world, so
                // the ancients are used instead.
                Faction faction = Find.FactionManager.FirstFactionOfDef(LoongDefOf.NY_ForgingDragonUnion)??Faction.OfAncientsHostile;

                PawnGenerationRequest request = new PawnGenerationRequest(LoongDefOf.NY_LoongFighterTurningGhoul, faction, PawnGenerationContext.NonPlayer, -1, false, false,false,true, false, 1f, false);
                Pawn pawn = PawnGenerator.GeneratePawn(request);
                List<Pawn> pawns = new List<Pawn>() { pawn };
                // 110 is the pod's open delay in ticks, and false keeps the pod from being skipped
                // in favour of spawning the pawn directly.
                DropPodUtility.DropThingsNear(dropCell, map, pawns, 110, false);

                // The berserk state is started on the generated pawn straight after the pod is
                // dropped.
                pawn.mindState.mentalStateHandler.TryStartMentalState(MentalStateDefOf.Berserk);

                SendStandardLetter(this.def.letterLabel, this.def.letterText, LetterDefOf.ThreatSmall, parms, pawn);
                return true;
            }
            return false;
        }
    }
}
