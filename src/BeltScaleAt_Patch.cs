/*
 * Postfix on WornGraphicData.BeltScaleAt: for body types carrying the DragonGeneBody extension,
 * the computed belt scale is multiplied by the female entry's scale.
 */
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;

namespace ForgingDragon;

[HarmonyPatch(typeof(WornGraphicData))]
[HarmonyPatch("BeltScaleAt")]
public static class BeltScaleAt_Patch
{
    [HarmonyPostfix]
    public static void Postfix(WornGraphicData __instance, BodyTypeDef bodyType, ref Vector2 __result)
    {
        if (bodyType.HasModExtension<DragonGeneBody>())
        {
            __result *= __instance.female.Scale;
        }
    }
}
