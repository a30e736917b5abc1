/*
 * Ability properties with duration holding the two hediffs that the dual-mode effect component
 * chooses between.
 */
using RimWorld;
using Verse;

namespace ForgingDragon;

public class ACP_GiveHediffDual : CompProperties_AbilityEffectWithDuration
{
    public HediffDef hediff1;
    public HediffDef hediff2;

    public ACP_GiveHediffDual()
    {
        compClass = typeof(AC_GiveHediffDual);
    }
}
