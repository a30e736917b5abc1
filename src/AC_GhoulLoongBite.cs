/*
 * A bite ability for the casting pawn that deals one heavy bite to a living pawn. If real damage
 * lands on a flesh target, it turns that damage into food for the caster and plays a meat burst.
 * The cursor label tells the player how the target counts as food. The gizmo is disabled while the
 * caster has no food need or is already full, so the bite can only be used when hungry.
 */
using RimWorld;
using Verse;

namespace ForgingDragon;

public class AC_GhoulLoongBite : CompAbilityEffect
{
    /// <summary>
    /// Only a pawn that is present and alive is a valid target; cells and other things are refused.
    /// </summary>
    public override bool CanApplyOn(LocalTargetInfo target, LocalTargetInfo dest)
    {
        var pawn = target.Pawn;
        if (pawn == null || pawn.Dead)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Flesh targets that belong to the player, are hosted by the player, or are quest lodgers get
    /// one label; other flesh targets get another.
    /// </summary>
    public override string ExtraLabelMouseAttachment(LocalTargetInfo target)
    {
        var pawn = target.Pawn;
        if (pawn != null)
        {
            string result = null;
            if (pawn.RaceProps.IsFlesh)
            {
                if (pawn.Faction?.IsPlayer == true || pawn.HostFaction?.IsPlayer == true ||
                    pawn.IsQuestLodger())
                {
                    result = "NY_IsItFood".Translate();
                }
                else
                {
                    result = "NY_DeliciousThis".Translate();
                }
            }

            // Checked after the flesh branch, so a mechanoid or mechanical entity always ends with
            // this label. A target that is neither flesh nor mechanical gets null, meaning no
            // label.
            if (pawn.RaceProps.IsMechanoid || pawn.RaceProps.FleshType == FleshTypeDefOf.EntityMechanical)
            {
                result = "NY_NoMeatForFood".Translate();
            }

            return result;
        }

        return base.ExtraLabelMouseAttachment(target);
    }

    /// <summary>
    /// Disabled when the caster has no food need or CurLevel has reached MaxLevel, so the bite
    /// cannot be used by a full pawn.
    /// </summary>
    public override bool GizmoDisabled(out string reason)
    {
        var food = parent.pawn.needs.food;
        if (food == null || food.CurLevel >= food.MaxLevel)
        {
            reason = "NY_AbilityDisabledBecauseFull".Translate();
            return true;
        }

        reason = null;
        return false;
    }

    public override void Apply(LocalTargetInfo target, LocalTargetInfo dest)
    {
        base.Apply(target, dest);
        var pawn = target.Pawn;
        if (pawn == null)
        {
            return;
        }

        // Bite of 500 damage with armor penetration 99, angle -1, and the caster as instigator.
        var damageResult = pawn.TakeDamage(
            new DamageInfo(DamageDefOf.Bite, 500f, 99f, -1f, parent.pawn));
        // Food is gained only from damage actually dealt, and only from flesh targets.
        if (damageResult.totalDamageDealt > 0f && pawn.RaceProps.IsFlesh)
        {
            if (parent.pawn.needs.food != null)
            {
                var food = parent.pawn.needs.food;
                // Damage is scaled by 1/100: a bite that deals 80 damage adds 0.8 to the caster's
                // food level.
                food.CurLevel = food.CurLevel + (damageResult.totalDamageDealt / 100f);
            }

            // The burst is placed on the target thing when there is one, otherwise on the target
            // cell, on the caster's map.
            Effecter effecter;
            if (target.HasThing)
            {
                effecter = EffecterDefOf.MeatExplosion.Spawn(target.Thing, parent.pawn.Map);
            }
            else
            {
                effecter = EffecterDefOf.MeatExplosion.Spawn(target.Cell, parent.pawn.Map);
            }

            // The effecter is cleaned up at once after spawning instead of being kept and ticked.
            effecter.Cleanup();
        }
    }
}
