/*
 * Ability properties that attach the gene editing effect component to an ability definition.
 */
using RimWorld;
using Verse;

namespace ForgingDragon;

public class ACP_GeneEditing : CompProperties_AbilityEffect
{
    public ACP_GeneEditing()
    {
        compClass = typeof(AC_GeneEditing);
    }
}
