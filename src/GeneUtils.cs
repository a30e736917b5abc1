/*
 * Applies and reverts the side effects declared by a gene's DragonGene extension: forced female
 * gender, one hediff, and registration for custom meat and leather with StaticCollectionsClass.
 * Both methods return early for a null gene or pawn, for genes without the extension, and while
 * Scribe is saving, loading vars or resolving cross-references. That way a game being loaded or
 * saved is not changed by them.
 */
using Verse;
using RimWorld;

namespace ForgingDragon
{
    public static class GeneUtils
    {
        // 应用基因效果
        public static void ApplyGeneEffects(Gene gene)
        {
            if (gene?.pawn == null) return;

            // 在加载游戏时不应用效果
            if (Scribe.mode == LoadSaveMode.ResolvingCrossRefs ||
                Scribe.mode == LoadSaveMode.LoadingVars ||
                Scribe.mode == LoadSaveMode.Saving)
            {
                return;
            }

            DragonGene dragonGeneExt = gene.def.GetModExtension<DragonGene>();

            if (dragonGeneExt == null) return;
            // Gender is only set here; RemoveGeneEffects leaves it as it is.
            if (dragonGeneExt.forceFemale) gene.pawn.gender = Gender.Female;

            // 添加核心的hediff效果
            if (dragonGeneExt.hediff != null)
            {
                HediffSet hediffSet = gene.pawn.health.hediffSet;
                // Skipping when the hediff is already present stops repeated calls from stacking
                // copies.
                if (hediffSet != null && !hediffSet.HasHediff(dragonGeneExt.hediff, false))
                {
                    // 如果需要添加到特定身体部位
                    if (dragonGeneExt.bodyPart != null && hediffSet.GetBodyPartRecord(dragonGeneExt.bodyPart) != null)
                    {
                        // If bodyPart is set but the pawn has no such part, neither branch runs
                        // and no hediff is added at all.
                        gene.pawn.health.AddHediff(dragonGeneExt.hediff, hediffSet.GetBodyPartRecord(dragonGeneExt.bodyPart));
                    }
                    // 否则添加到核心部位
                    else if (dragonGeneExt.bodyPart == null)
                    {
                        // A null part adds the hediff to the whole body.
                        gene.pawn.health.AddHediff(dragonGeneExt.hediff, null);
                    }


                }
            }

            // 添加自定义肉类产出
            if (dragonGeneExt.customMeat != null)
            {
                // 通过静态集合类来应对肉类来源的变更
                StaticCollectionsClass.AddMeatGenePawnToList(gene.pawn, dragonGeneExt.customMeat);
            }

            // 添加自定义皮革产出
            if (dragonGeneExt.customLeather != null)
            {
                // 通过静态集合类来应对皮革来源的变更
                StaticCollectionsClass.AddLeatherGenePawnToList(gene.pawn, dragonGeneExt.customLeather);
            }
        }

        // 移除基因效果
        public static void RemoveGeneEffects(Gene gene)
        {
            if (gene?.pawn == null) return;

            // 在加载游戏时不应用效果
            if (Scribe.mode == LoadSaveMode.ResolvingCrossRefs ||
                Scribe.mode == LoadSaveMode.LoadingVars ||
                Scribe.mode == LoadSaveMode.Saving)
            {
                return;
            }

            DragonGene dragonGeneExt = gene.def.GetModExtension<DragonGene>();

            if (dragonGeneExt == null) return;

            // 移除核心的hediff效果
            if (dragonGeneExt.hediff != null)
            {
                HediffSet hediffSet = gene.pawn.health.hediffSet;
                if (hediffSet != null && hediffSet.HasHediff(dragonGeneExt.hediff, false))
                {
                    // Only the first hediff of this def is removed; any other copies stay.
                    Hediff hediff = gene.pawn.health.hediffSet.GetFirstHediffOfDef(dragonGeneExt.hediff, false);
                    if (hediff != null)
                    {
                        gene.pawn.health.RemoveHediff(hediff);
                    }
                }
            }

            // 移除自定义肉类产出
            if (dragonGeneExt.customMeat != null)
            {
                // 从静态集合类中移除
                StaticCollectionsClass.RemoveMeatGenePawnFromList(gene.pawn);
            }

            // 移除自定义皮革产出
            if (dragonGeneExt.customLeather != null)
            {
                // 从静态集合类中移除
                StaticCollectionsClass.RemoveLeatherGenePawnFromList(gene.pawn);
            }
        }
    }
}
