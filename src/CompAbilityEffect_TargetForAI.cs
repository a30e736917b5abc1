/*
 * Ability effect that only limits AI use: it allows the AI to target a pawn only when both
 * factions exist and the caster's faction is hostile to the target's.
 */
using RimWorld;
using Verse;

namespace ForgingDragon;

public class ACP_TargetForAI : CompProperties_AbilityEffect
{
    public ACP_TargetForAI()
    {
        compClass = typeof(AC_TargetForAI);
    }
}

public class AC_TargetForAI : CompAbilityEffect
{
    public override bool AICanTargetNow(LocalTargetInfo target)
    {
        var pawn = target.Pawn;
        if (pawn == null)
        {
            return false;
        }
        else {
            // A factionless caster or target is never chosen by the AI.
            if (parent.pawn.Faction != null && pawn.Faction != null && parent.pawn.Faction.HostileTo(pawn.Faction))
                return true;
        }

        return false;
    }
}
