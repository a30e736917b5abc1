/*
 * Hediff comp that spreads its parent hediff between humanlike pawns. Every 1200 ticks, a carrier
 * that is spawned, alive, not fully immune and lacks the exclude gene rolls infection against each
 * nearby humanlike pawn. A carrier that has the exclude gene loses the hediff instead. Removing
 * the hediff can leave a follow-up hediff. A carrier that dies at severity 0.5 or more has its
 * corpse's rot pushed forward.
 */
using RimWorld;
using Verse;

namespace ForgingDragon
{
    public class HCP_Contagion : HediffCompProperties
    {
        public GeneDef excludeGene;
        public HediffDef leftHediff;

        public float Infectivity;

        public HCP_Contagion()
        {
            this.compClass = typeof(HC_Contagion);
        }
    }

    public class HC_Contagion : HediffComp
    {
        /// <summary>
        /// Counts ticks since the last spread check. This class saves nothing, so after a load the
        /// count starts again from zero.
        /// </summary>
        private int tick = 0;

        public new HCP_Contagion Props => (HCP_Contagion)this.props;

        public override void CompPostTick(ref float severityAdjustment)
        {
            this.tick++;
            // The counter must exceed 1200, so a check runs on the 1201st tick after each reset.
            if (tick > 1200)
            {
                tick = 0;

                if (this.Pawn.health == null || !this.Pawn.Spawned || this.Pawn.Dead)
                {
                    return;
                }

                HediffComp_Immunizable immunizable = base.parent.GetComp<HediffComp_Immunizable>();
                if (immunizable != null && immunizable.FullyImmune)
                {
                    return;
                }

                if (this.Props.excludeGene != null && this.Pawn.genes.HasActiveGene(this.Props.excludeGene))
                {
                    this.Pawn.health.RemoveHediff(this.parent);
                    return;
                }

                // This mod setting stops only the spreading; the immunity and exclude-gene checks
                // above still run.
                if (NYMod.NYForbidContagion) return;

                foreach (Thing thing in GenRadial.RadialDistinctThingsAround(this.Pawn.Position, this.Pawn.Map, 1, true))
                {
                    if (thing is Pawn pawn && pawn != this.Pawn && pawn.RaceProps.Humanlike && !pawn.Dead && !pawn.IsMutant)
                    {
                        // Infection needs both random rolls to pass and the target to lack this
                        // hediff. The new hediff goes on the same body part as the carrier's.
                        if (CanContagion(pawn) && pawn.health.hediffSet.GetFirstHediffOfDef(this.parent.def) == null && CanContagionTwice(pawn))
                        {
                            pawn.health.AddHediff(this.parent.def, this.parent.Part);
                            if ((pawn.IsColonist || pawn.IsSlaveOfColony) || pawn.IsPrisonerOfColony)
                            {
                                // Only colonists, colony slaves and colony prisoners trigger the
                                // message.
                                Messages.Message("NY_MessageContagionColony".Translate(this.Pawn.LabelShort, pawn.LabelShort, this.parent.Label), pawn, MessageTypeDefOf.NegativeEvent);
                            }
                        }
                    }
                }
            }
        }

        public override void CompPostPostRemoved()
        {
            if (this.Props.leftHediff != null)
            {
                // This runs on every removal of the parent hediff, including the exclude-gene
                // branch in CompPostTick, so that branch also grants leftHediff.
                this.Pawn.health.AddHediff(this.Props.leftHediff);
            }
        }

        public override void Notify_PawnDied(DamageInfo? dinfo, Hediff culprit = null)
        {
            if (this.Pawn.Corpse != null && this.parent.Severity >= 0.5f)
            {
                CompRottable comp = this.Pawn.Corpse.TryGetComp<CompRottable>();
                if (comp != null)
                {
                    // Adds a fixed 180000 to the corpse's rot progress at once.
                    comp.RotProgress += 180000;
                }
            }
        }

        protected bool CanContagion(Pawn pawn)
        {
            // The chance is Infectivity minus both stats. For example, Infectivity 1.5 with
            // immunity gain speed 1 and toxic resistance 0 gives 0.5. A result of zero or less
            // never infects.
            return Rand.Chance(this.Props.Infectivity - pawn.GetStatValue(StatDefOf.ImmunityGainSpeed) - pawn.GetStatValue(StatDefOf.ToxicEnvironmentResistance));
        }

        protected bool CanContagionTwice(Pawn pawn)
        {
            // This roll shrinks as the same two stats grow: a sum of 1 gives 0.45, and a sum of
            // 0.5 gives 0.9.
            return Rand.Chance(0.45f / (pawn.GetStatValue(StatDefOf.ImmunityGainSpeed) + pawn.GetStatValue(StatDefOf.ToxicEnvironmentResistance)));
        }
    }
}
