/*
 * Zeroes the base generation chance factor of every pawn relation when either pawn has one of the
 * listed dragon genes as an endogene.
 */
using HarmonyLib;
using RimWorld;
using Verse;

namespace ForgingDragon;

[HarmonyPatch(typeof(PawnRelationWorker), "BaseGenerationChanceFactor")]
public static class GenerationChanceFactor_Patch
{
    [HarmonyPostfix]
    public static void Postfix(Pawn generated, Pawn other, ref float __result)
    {
        if (LoongGenePatch.HasLoongGene(generated.genes)
            || LoongGenePatch.HasLoongGene(other.genes))
        {
            __result = 0;
        }
    }
}
