/*
 * Ability properties that attach the bite effect component to an ability definition.
 */
using RimWorld;
using Verse;

namespace ForgingDragon;

public class ACP_GhoulLoongBite : CompProperties_AbilityEffect
{
    public ACP_GhoulLoongBite()
    {
        compClass = typeof(AC_GhoulLoongBite);
    }
}
