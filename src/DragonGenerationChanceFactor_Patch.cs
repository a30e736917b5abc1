/*
 * Sets the relation generation chance factor to zero whenever LoongGenePatch.HasLoongGene accepts
 * either the generated pawn's or the other pawn's genes.
 */
using HarmonyLib;
using RimWorld;
using Verse;

namespace ForgingDragon
{
    [HarmonyPatch(typeof(PawnRelationWorker), "BaseGenerationChanceFactor")]
    public static class DragonGenerationChanceFactor_Patch
    {
        [HarmonyPostfix]
        public static void Postfix(Pawn generated, Pawn other, ref float __result)
        {
            if (LoongGenePatch.HasLoongGene(generated.genes))
            {
                __result = 0f;
            }
            if (LoongGenePatch.HasLoongGene(other.genes))
            {
                __result = 0f;
            }
        }
    }
}
