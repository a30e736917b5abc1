/*
 * Apparel comp that gives the wearer a configured ability on equip and takes it back on unequip. A
 * saved granted flag makes sure an ability the pawn already had before wearing the apparel is left
 * alone.
 */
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

    public class TC_ApparelAbility : ThingComp
    {
        private TCP_ApparelAbility Props => (TCP_ApparelAbility)props;

        /// <summary>
        /// True only while this apparel's equip added the ability. It is saved so the unequip rule
        /// still holds after loading.
        /// </summary>
        private bool granted;

        public override void Notify_Equipped(Pawn pawn)
        {
            // If the pawn already has the ability, granted stays false and a later unequip will
            // not remove it.
            if (Props.abilityDef != null && pawn.abilities.GetAbility(Props.abilityDef) == null)
            {
                pawn.abilities.GainAbility(Props.abilityDef);
                granted = true;
            }
        }

        public override void Notify_Unequipped(Pawn pawn)
        {
            // Unequipping removes only the ability that this apparel granted.
            if (granted && Props.abilityDef != null && pawn.abilities.GetAbility(Props.abilityDef) != null)
            {
                pawn.abilities.RemoveAbility(Props.abilityDef);
            }
            // Cleared on every unequip, so the next equip decides afresh.
            granted = false;
        }

        public override void PostExposeData()
        {
            Scribe_Values.Look(ref granted, "granted");
        }
    }
}
