using RimWorld;
using Verse;

namespace ForgingDragon
{
    public class TCP_ApparelAbility : CompProperties
    {
        public AbilityDef abilityDef;

        public TCP_ApparelAbility()
        {
            compClass = typeof(TC_ApparelAbility);
        }
    }

    /// <summary>
    /// Gives the wearer an ability while the apparel is worn.
    /// </summary>
    public class TC_ApparelAbility : ThingComp
    {
        private TCP_ApparelAbility Props => (TCP_ApparelAbility)props;

        public override void Notify_Equipped(Pawn pawn)
        {
            // The ability is granted only if the pawn doesn't already have it.
            if (Props.abilityDef != null && pawn.abilities.GetAbility(Props.abilityDef) == null)
            {
                pawn.abilities.GainAbility(Props.abilityDef);
            }
        }

        public override void Notify_Unequipped(Pawn pawn)
        {
            // Unequipping removes the ability by def, no matter where the pawn got it.
            if (Props.abilityDef != null && pawn.abilities.GetAbility(Props.abilityDef) != null)
            {
                pawn.abilities.RemoveAbility(Props.abilityDef);
            }
        }
    }
}
