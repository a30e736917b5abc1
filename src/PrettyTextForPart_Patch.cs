/*
 * Harmony prefix on a hediff def's per-part text. With no body part, it returns the def's plain
 * label and skips the original method; otherwise the original runs.
 */
using HarmonyLib;
using Verse;

namespace ForgingDragon
{
    [HarmonyPatch(typeof(HediffDef), "PrettyTextForPart")]
    public static class PrettyTextForPart_Patch
    {
        public static bool Prefix(HediffDef __instance, BodyPartRecord bodyPart, ref string __result)
        {
            if (bodyPart == null)
            {
                __result = __instance.label;
                return false;
            }
            return true;
        }
    }
}
