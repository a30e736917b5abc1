/*
 * A hediff comp that strikes back when a player-faction pawn dies. The target is the pawn that
 * dealt the killing damage. Failing that, it is the first spawned pawn on the corpse's map that
 * has no faction or is hostile to the player. The target is stunned by a small explosion and loses
 * a random body part whose health is above ten times its race's health scale, and a message names
 * both pawns and the part.
 */
using System.Linq;
using Verse;
using RimWorld;
using System.Collections.Generic;

namespace ForgingDragon
{
    public class HCP_TaoWu : HediffCompProperties
    {

        public HCP_TaoWu()
        {
            this.compClass = typeof(HC_TaoWu);
        }

    }
    public class HC_TaoWu : HediffComp
    {
        public override void Notify_PawnDied(DamageInfo? dinfo, Hediff culprit = null)
        {
            // Only pawns of the player's faction trigger revenge.
            if (Pawn.Faction is null || Pawn.Faction != Faction.OfPlayer) { return; }
            if (dinfo.HasValue && dinfo.Value.Instigator != null && dinfo.Value.Instigator is Pawn p)
            {
                Revenge(p);
            }
            else
            {
                // Without a pawn instigator, the corpse's map is searched; a corpse that is not on
                // a map ends the search here.
                if (Pawn.Corpse?.Map == null) return;
                foreach (Pawn pawn in Pawn.Corpse.Map.mapPawns.AllPawnsSpawned)
                {
                    if (pawn.Faction is null || pawn.Faction.HostileTo(Faction.OfPlayer))
                    {
                        Revenge(pawn);
                        // Only the first matching pawn in the map's list is punished.
                        break;
                    }
                }
            }
        }

        public void Revenge(Pawn pawn)
        {
            if (!pawn.Spawned || pawn.Dead) return;
            if (pawn.Map != null)
                GenExplosion.DoExplosion(pawn.Position, pawn.Map, 1f, DamageDefOf.Stun, parent.pawn);
            HediffSet hediffSet = pawn.health.hediffSet;
            // Parts at or below ten times the health scale are left out; with a health scale of 1,
            // only parts above 10 health can be taken.
            float minPartHealth = pawn.RaceProps.baseHealthScale * 10f;
            List<BodyPartRecord> largeParts = (from part in hediffSet.GetNotMissingParts()
                                               where hediffSet.GetPartHealth(part) > minPartHealth
                                               select part).ToList();
            // When no part qualifies, the stun has still happened, but nothing is removed and no
            // message is sent.
            if (largeParts.Count == 0) return;
            BodyPartRecord rec = largeParts.RandomElement();
            Hediff missingPart = HediffMaker.MakeHediff(HediffDefOf.MissingBodyPart, pawn, rec);
            pawn.health.AddHediff(missingPart, rec);
            Messages.Message("NY_RemovePartByTaoWu".Translate(Pawn.Named("PAWN"), pawn.Named("ENEMY"), rec.def.label), pawn, MessageTypeDefOf.PositiveEvent);
        }
    }
}
