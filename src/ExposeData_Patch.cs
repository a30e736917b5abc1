/*
 * After each Gene.ExposeData, an active gene on a pawn that is not being generated has its effects
 * reapplied through GeneUtils.ApplyGeneEffects.
 */
using HarmonyLib;
using Verse;

namespace ForgingDragon;

[HarmonyPatch(typeof(Gene), nameof(Gene.ExposeData))]
public static class ExposeData_Patch
{
    [HarmonyPostfix]
    public static void Postfix(Gene __instance)
    {
        if (__instance.pawn != null && !PawnGenerator.IsBeingGenerated(__instance.pawn) && __instance.Active)
        {
            GeneUtils.ApplyGeneEffects(__instance);
        }
    }
}
