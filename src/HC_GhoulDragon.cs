/*
 * Hediff comp for a ghoul form. When the hediff is made it adds the tail hediff on the spine.
 * Every 2001 ticks it checks a living, spawned ghoul and sets severity to 2 at 75% food or more,
 * or 1 below that. It also restores the tail hediff if missing, gives bald pawns the dragon hair,
 * and sheds one random outer implant or added part. The shed part drops its removal item and
 * leaves slime filth.
 */
using RimWorld;
using System.Collections.Generic;
using System.Linq;
using Verse;

namespace ForgingDragon
{
    public class HCP_GhoulDragon : HediffCompProperties
    {
        public HCP_GhoulDragon()
        {
            this.compClass = typeof(HC_GhoulDragon);
        }
    }
    public class HC_GhoulDragon : HediffComp
    {
        private int tick;
        public override void CompPostMake()
        {
            base.CompPostMake();

            // If the body has no spine record, the part is null and the tail goes on the whole
            // body instead.
            base.Pawn.health.AddHediff(LoongDefOf.NY_hediff_GhoulDragonTail, this.Pawn.health.hediffSet.GetBodyPartRecord(LoongDefOf.Spine));
        }

        public override void CompPostTick(ref float severityAdjustment)
        {
            this.tick++;
            // The counter must pass 2000, so checks run every 2001 ticks.
            if (this.tick > 2000)
            {
                this.tick = 0;
                if (!base.Pawn.Dead && base.Pawn.Spawned && base.Pawn.Map != null)
                {
                    if (base.Pawn.IsGhoul)
                    {
                        if (base.Pawn.needs.food.CurLevelPercentage >= 0.75)
                        {
                            this.parent.Severity = 2f;
                        }
                        else
                        {
                            this.parent.Severity = 1f;
                        }
                        HediffSet hediffSet = base.Pawn.health.hediffSet;
                        if (hediffSet.GetFirstHediffOfDef(LoongDefOf.NY_hediff_GhoulDragonTail) == null)
                        {
                            base.Pawn.health.AddHediff(LoongDefOf.NY_hediff_GhoulDragonTail, hediffSet.GetBodyPartRecord(LoongDefOf.Spine));
                            // The tail's label is appended after the translated message text.
                            Messages.Message("NY_GhoulDragonGrow".Translate(base.Pawn.Named("PAWN")) + LoongDefOf.NY_hediff_GhoulDragonTail.label, base.Pawn, MessageTypeDefOf.PositiveEvent);
                        }

                        if (base.Pawn.story.hairDef == HairDefOf.Bald)
                        {
                            base.Pawn.story.hairDef = LoongDefOf.NY_ForgingDragonHair06;
                            base.Pawn.Drawer.renderer.SetAllGraphicsDirty();
                        }

                        List<Hediff> list = (from hediff in hediffSet.hediffs
                                             where hediff.def.countsAsAddedPartOrImplant
                                             select hediff).ToList<Hediff>();
                        // At most one implant or added part is removed per check, picked at
                        // random; a whole-body one or one on an inside part ends this check
                        // without removing anything.
                        if (list.NullOrEmpty()) return;
                        Hediff implant = list.RandomElement<Hediff>();
                        if (implant.Part == null) return;
                        if (implant.Part.depth == BodyPartDepth.Inside) return;

                        if (implant.def.spawnThingOnRemoved != null)
                        {
                            GenSpawn.Spawn(implant.def.spawnThingOnRemoved, base.Pawn.Position, base.Pawn.Map);
                        }
                        Messages.Message("NY_RemoveFromGhoulDragon".Translate(base.Pawn.Named("PAWN"), implant.Named("HEDIFF")), base.Pawn, MessageTypeDefOf.PositiveEvent);
                        base.Pawn.health.RemoveHediff(implant);
                        FilthMaker.TryMakeFilth(base.Pawn.Position, base.Pawn.Map, ThingDefOf.Filth_Slime, 4, FilthSourceFlags.None);
                    }
                }
            }
        }
    }
}
