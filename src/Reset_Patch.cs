/*
 * Harmony postfix on Gene.Reset. Outside pawn generation, an active gene whose DragonGene
 * extension has GhoulDragon set gives a ghoul pawn the ghoul dragon gene as an endogene. It skips
 * pawns where that gene is already active, so repeated resets do not add duplicates.
 */
using HarmonyLib;
using Verse;

namespace ForgingDragon
{
    [HarmonyPatch(typeof(Gene), nameof(Gene.Reset))]
    public static class Reset_Patch
    {
        [HarmonyPostfix]
        public static void Postfix(Gene __instance)
        {
            if (!PawnGenerator.IsBeingGenerated(__instance.pawn) && __instance.Active)
            {
                DragonGene dragonGeneExt = __instance.def.GetModExtension<DragonGene>();
                if (dragonGeneExt != null && dragonGeneExt.GhoulDragon && __instance.pawn.IsGhoul && !__instance.pawn.genes.HasActiveGene(LoongDefOf.NY_gene_ForgingDragonGhoul))
                {
                    __instance.pawn.genes.AddGene(LoongDefOf.NY_gene_ForgingDragonGhoul, false);
                }
            }
        }
    }
}
