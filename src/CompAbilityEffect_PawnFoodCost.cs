/*
 * Ability effect that charges the caster a fixed amount of food per use. The properties list the
 * cost in the ability stats when it is positive. The component disables the gizmo and blocks AI
 * use while food is short, then deducts the cost on Apply. Pawns with no food need count as always
 * having enough and are never charged.
 */
using System.Collections.Generic;
using RimWorld;
using Verse;

namespace ForgingDragon;

public class ACP_PawnFoodCost : CompProperties_AbilityEffect
{
    public float foodCost;

    public ACP_PawnFoodCost()
    {
        compClass = typeof(AC_PawnFoodCost);
    }

    public override IEnumerable<string> ExtraStatSummary()
    {
        if (foodCost > 0f)
        {
            yield return "NY_AbilityFoodCost".Translate() + ": " + foodCost;
        }
    }
}

public class AC_PawnFoodCost : CompAbilityEffect
{
    private ACP_PawnFoodCost Props => (ACP_PawnFoodCost)props;

    private bool EnoughFood()
    {
        // True when there is no food need. Otherwise the current level must be at least the cost:
        // with cost 0.3, a level of 0.3 passes and 0.29 does not.
        return parent.pawn.needs?.food == null || parent.pawn.needs.food.CurLevel >= Props.foodCost;
    }

    public override bool GizmoDisabled(out string reason)
    {
        if (!EnoughFood())
        {
            reason = "NY_AbilityDisabledNoFood".Translate(parent.pawn);
            return true;
        }

        reason = null;
        return false;
    }

    public override bool AICanTargetNow(LocalTargetInfo target)
    {
        return EnoughFood();
    }

    public override void Apply(LocalTargetInfo target, LocalTargetInfo dest)
    {
        base.Apply(target, dest);
        var food = parent.pawn.needs?.food;
        if (food != null)
        {
            // Only the fixed cost is subtracted; any other effect of the ability comes from
            // base.Apply or other comps.
            food.CurLevel -= Props.foodCost;
        }
    }
}
