/*
 * Hediff comp that adds a permanent, painless injury to its pawn when its parent hediff is
 * created. The properties choose the body part, the damage type whose hediff is used, and the
 * severity. Nothing is added when no part is configured.
 */
using RimWorld;
using Verse;

namespace ForgingDragon
{
    public class HCP_AddInjury : HediffCompProperties
    {
        public BodyPartDef bodyPart;
        public DamageDef damage;
        public float damageAmount = 5f;

        public HCP_AddInjury()
        {
            this.compClass = typeof(HC_AddInjury);
        }
    }

    public class HC_AddInjury : HediffComp
    {
        public new HCP_AddInjury Props => (HCP_AddInjury)this.props;

        public override void CompPostMake()
        {
            base.CompPostMake();
            if (this.Props.bodyPart == null) return;
            // If the pawn's body has no record for the configured part def, the lookup gives null
            // and no injury is added.
            BodyPartRecord record = this.Pawn.health.hediffSet.GetBodyPartRecord(this.Props.bodyPart);
            if (record != null)
            {
                Hediff hediff = HediffMaker.MakeHediff(this.Props.damage.hediff, this.Pawn, record);
                // The severity comes straight from damageAmount, which defaults to 5.
                hediff.Severity = Props.damageAmount;
                HediffComp_GetsPermanent comp = hediff.TryGetComp<HediffComp_GetsPermanent>();
                comp.IsPermanent = true;
                comp.SetPainCategory(PainCategory.Painless);
                this.Pawn.health.AddHediff(hediff);
            }
        }
    }
}
