/*
 * Ground spawner that, when it emerges, generates one pawn per listed pawn kind in the first
 * faction of the configured def. Each pawn is placed on a random walkable cell within 2 of the
 * spawn point. If raid is set, all spawned pawns join one lord that assaults the colony.
 */
using RimWorld;
using Verse.AI.Group;
using Verse;
using System.Collections.Generic;

namespace ForgingDragon
{
    [StaticConstructorOnStartup]
    public class LoongGroundSpawner : GroundSpawner
    {
        public bool downed;
        public bool raid;

        public FactionDef faction;
        public List<Pawn> pawns;

        public List<PawnKindDef> pawnKinds;

        protected override void Spawn(Map map, IntVec3 loc)
        {
            Faction f = null;
            List<Pawn> newPawns = new List<Pawn>();
            if (this.faction != null)
            {
                // Without a faction def, f stays null and the pawns are generated without a
                // faction.
                f = Find.FactionManager.FirstFactionOfDef(this.faction);
            }

            if (this.pawnKinds != null && this.pawnKinds.Count > 0)
            {
                for (int i = 0; i < this.pawnKinds.Count; i++)
                {
                    Pawn newPawn = PawnGenerator.GeneratePawn(new PawnGenerationRequest(this.pawnKinds[i], f, PawnGenerationContext.NonPlayer, -1, false, false, downed));
                    // The downed flag also goes into the generation request. A pawn that still
                    // comes out standing is damaged until downed.
                    if (downed && !newPawn.health.Downed)
                    {
                        HealthUtility.DamageUntilDowned(newPawn);
                    }
                    GenSpawn.Spawn(newPawn, CellFinder.RandomClosewalkCellNear(loc, map, 2), map);
                    newPawns.Add(newPawn);
                }
            }

            // The lord is only made when at least one pawn was spawned; with no pawn kinds listed
            // the spawner creates nothing.
            if (newPawns.Any() && raid)
            {
                LordMaker.MakeNewLord(f, new LordJob_AssaultColony(f, true, false, false, false, true), map, newPawns);
            }
        }
    }
}
