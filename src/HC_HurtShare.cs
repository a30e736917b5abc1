/*
 * A hediff comp that mirrors damage taken by the pawn onto the other pawn of the hediff's link
 * comp. It uses the same damage def, the damage actually dealt and the def's default armour
 * penetration, with this pawn as instigator.
 */
using RimWorld;
using Verse;
using Verse.AI;

namespace ForgingDragon
{
    public class HCP_HurtShare : HediffCompProperties
    {
        public HCP_HurtShare()
        {
            this.compClass = typeof(HC_HurtShare);
        }

    }
    public class HC_HurtShare : HediffComp
    {
        public override void Notify_PawnPostApplyDamage(DamageInfo dinfo, float totalDamageDealt)
        {
            // Hits that dealt no damage, or that have no def, are not passed on.
            if (totalDamageDealt > 0 && dinfo.Def != null)
            {
                HediffComp_Link link = parent.TryGetComp<HediffComp_Link>();
                if (link != null)
                {
                    Pawn otherPawn=link.OtherPawn;
                    // The linked pawn is only hurt while it is spawned and alive.
                    if (otherPawn.Spawned && !otherPawn.Dead)
                    {
                        otherPawn.TakeDamage(new DamageInfo(dinfo.Def, totalDamageDealt, dinfo.Def.defaultArmorPenetration, -1, parent.pawn));
                    }
                }
            }
        }
    }
}
