/*
 * Ability properties with duration holding the two hediffs the linkable effect gives: one for the
 * caster, one for any other pawn.
 */
using RimWorld;
using Verse;

namespace ForgingDragon;

public class ACP_GiveHediffLinkable : CompProperties_AbilityEffectWithDuration
{
    public HediffDef hediff1;
    public HediffDef hediff2;

    public ACP_GiveHediffLinkable()
    {
        compClass = typeof(AC_GiveHediffLinkable);
    }
}
