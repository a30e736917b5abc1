/*
 * Harmony postfixes run after Gene.PostAdd and Gene.PostRemove and pass the gene to GeneUtils to
 * apply or remove its effects.
 */
using HarmonyLib;
using Verse;

namespace ForgingDragon;

[HarmonyPatch(typeof(Gene), nameof(Gene.PostAdd))]
public static class PostAdd_Patch
{
    [HarmonyPostfix]
    public static void Postfix(Gene __instance)
    {
        GeneUtils.ApplyGeneEffects(__instance);
    }
}

[HarmonyPatch(typeof(Gene), nameof(Gene.PostRemove))]
public static class PostRemove_Patch
{
    [HarmonyPostfix]
    public static void Postfix(Gene __instance)
    {
        GeneUtils.RemoveGeneEffects(__instance);
    }
}
