/*
 * Harmony postfix on the game's birth-outcome routine. When a birth yields a pawn and the genetic
 * mother has a loong gene, the newborn gets her xenotype set directly and loses the hybrid mark.
 */
using HarmonyLib;
using RimWorld;
using Verse;

namespace ForgingDragon
{
    [HarmonyPatch(typeof(PregnancyUtility), "ApplyBirthOutcome_NewTemp")]
    public class ApplyBirthOutcome_Patch
    {
        [HarmonyPostfix]
        public static void Postfix(Pawn geneticMother, ref Thing __result)
        {
            if (__result == null) return;
            if (__result is Pawn pawn && geneticMother?.genes?.Endogenes != null && geneticMother.genes.HasLoongGene())
            {
                pawn.genes.SetXenotypeDirect(geneticMother.genes.Xenotype);
                pawn.genes.hybrid = false;
            }
        }
    }
}
