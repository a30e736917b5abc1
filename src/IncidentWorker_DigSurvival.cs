/*
 * An incident worker that picks a random spawned player pawn on the target map and spawns a ground
 * spawner at its position. The spawner is set with downed on, the union faction and two pawn
 * kinds, and then a negative letter pointing at it is sent. It fails when no map is given or the
 * player has no spawned pawns there.
 */
using RimWorld;
using System.Collections.Generic;
using Verse;
using Verse.AI.Group;

namespace ForgingDragon
{
    public class IncidentWorker_DigSurvival : IncidentWorker
    {
        protected override bool TryExecuteWorker(IncidentParms parms)
        {
            Map map = parms.target as Map;
            if (parms.target == null || map == null)
            {
                return false;
            }

            List<Pawn> pawns=map.mapPawns.SpawnedPawnsInFaction(Faction.OfPlayer);
            if (pawns != null && pawns.Count > 0)
            {
                // The spawner lands under a random player pawn, not at a chosen edge or open cell.
                IntVec3 cell = pawns.RandomElement().Position;

                LoongGroundSpawner spawner = (LoongGroundSpawner)ThingMaker.MakeThing(LoongDefOf.NY_LoongGroundSpawner);

                spawner.downed = true;
                spawner.faction = LoongDefOf.NY_ForgingDragonUnion;
                spawner.pawnKinds = new List<PawnKindDef>() { LoongDefOf.NY_DragonFarmer, LoongDefOf.NY_DragonHermit };


                GenSpawn.Spawn(spawner, cell, map);

                // Returning true only after the spawn and letter tells the storyteller the
                // incident fired.
                SendStandardLetter(this.def.letterLabel, this.def.letterText, LetterDefOf.NegativeEvent, parms, spawner);
                return true;
            }
            return false;
        }
    }
}
