/*
 * Harmony patches that tailor vanilla apparel, body-type and graphics logic for pawns whose gene
 * tracker passes LoongGenePatch.HasLoongGene. Apparel is checked by CanPawnEquip at three points:
 * the equip check, the wear check and the outfit score. Body type comes from the DragonGene
 * extension of active endogenes, and head type may be re-rolled during the same call. The
 * GetBodyTypeFor postfix is reached again through the gene-change and life-stage patches. Head and
 * body graphics are swapped for desiccated, ghoul and DragonGeneBody cases. A transpiler rewrites
 * one body-type comparison in the story tracker's save/load code.
 */
using HarmonyLib;
using RimWorld;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using UnityEngine;
using Verse;

namespace ForgingDragon
{
    public static class DragonGenePatch
    {
        /// <summary>
        /// Head-area apparel is anything whose last layer is Overhead, or that covers the full
        /// head, upper head, eyes or mouth. It is checked against the head type; all other apparel
        /// is checked against the body type. Apparel with no DragonGeneApparel extension is refused
        /// on a DragonGeneBody head, or on a DragonGeneBody body unless it is a belt or
        /// NYAllowOriginalAppearl is set. Apparel with the extension is refused only when its
        /// allowed list exists and lacks the pawn's type. For example, a plain helmet on a
        /// DragonGeneBody head returns false.
        /// </summary>
        public static bool CanPawnEquip(ThingDef apparel, Pawn pawn)
        {
            BodyTypeDef bodyType = pawn.story.bodyType;
            HeadTypeDef headType = pawn.story.headType;
            DragonGeneApparel dragonApparelExt = apparel.GetModExtension<DragonGeneApparel>();
            if (!(apparel.apparel.LastLayer != ApparelLayerDefOf.Overhead && !apparel.apparel.bodyPartGroups.Contains(BodyPartGroupDefOf.FullHead) && !apparel.apparel.bodyPartGroups.Contains(BodyPartGroupDefOf.UpperHead) && !apparel.apparel.bodyPartGroups.Contains(BodyPartGroupDefOf.Eyes)) || apparel.apparel.bodyPartGroups.Contains(DragonDefOf.Mouth))
            {
                if (dragonApparelExt == null && headType.HasModExtension<DragonGeneBody>())
                {
                    return false;
                }
                if (dragonApparelExt != null && dragonApparelExt.allowedHeadTypes != null && headType != null && !dragonApparelExt.allowedHeadTypes.Contains(headType))
                {
                    return false;
                }
            }
            else
            {
                if (dragonApparelExt == null && bodyType.HasModExtension<DragonGeneBody>() && apparel.apparel.LastLayer != ApparelLayerDefOf.Belt && !NYMod.NYAllowOriginalAppearl)
                {
                    return false;
                }
                if (dragonApparelExt != null && dragonApparelExt.allowedBodyTypes != null && bodyType != null && !dragonApparelExt.allowedBodyTypes.Contains(bodyType))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// True only for the four listed xenotype defs; any other def, including null, gives false.
        /// </summary>
        public static bool IsLoongGirl(XenotypeDef def)
        {
            if (def == DragonDefOf.NY_ForgingDragonBW || def == DragonDefOf.NY_ForgingDragonCB || def == DragonDefOf.NY_ForgingDragonWJ || def == DragonDefOf.NY_ForgingDragonPC)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only endogenes are checked, so the same genes carried as xenogenes do not count.
        /// </summary>
        public static bool HasLoongGene(Pawn_GeneTracker genes)
        {
            if (genes == null) return false;
            if (genes.HasEndogene(DragonDefOf.NY_gene_ForgingDragonCB) || genes.HasEndogene(DragonDefOf.NY_gene_ForgingDragonBW) || genes.HasEndogene(DragonDefOf.NY_gene_ForgingDragonWJ) || genes.HasEndogene(DragonDefOf.NY_gene_ForgingDragonPC))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true on the first of the four dragon gene defs found in the list, so duplicates
        /// make no difference.
        /// </summary>
        public static bool LoongGeneInList(List<GeneDef> genes)
        {
            foreach (GeneDef geneDef in genes)
            {
                if (geneDef == DragonDefOf.NY_gene_ForgingDragonCB || geneDef == DragonDefOf.NY_gene_ForgingDragonBW || geneDef == DragonDefOf.NY_gene_ForgingDragonWJ || geneDef == DragonDefOf.NY_gene_ForgingDragonPC)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Caches, for each ApparelProperties object, the first ThingDef whose apparel field equals
        /// it under ==. This way the full def list is scanned only once per properties object.
        /// First throws if no def matches.
        /// </summary>
        static readonly Dictionary<ApparelProperties, ThingDef> apparelPropsToApparelDict = new();
        public static ThingDef GetApparelFromApparelProps(ApparelProperties props)
        {
            if (!apparelPropsToApparelDict.ContainsKey(props))
            {
                apparelPropsToApparelDict.Add(props, DefDatabase<ThingDef>.AllDefsListForReading.First((ThingDef td) => td.apparel == props));
            }
            return apparelPropsToApparelDict[props];
        }


        [HarmonyPatch(typeof(EquipmentUtility), nameof(EquipmentUtility.CanEquip), new[] { typeof(Thing), typeof(Pawn), typeof(string), typeof(bool) },
            new[] { ArgumentType.Normal, ArgumentType.Normal, ArgumentType.Out, ArgumentType.Normal })]
        public static class CanEquip_ForgingDragon
        {
            [HarmonyPostfix]
            public static void Postfix(ref Thing thing, ref Pawn pawn, ref string cantReason, ref bool __result)
            {
                // It only ever narrows a true result: apparel the vanilla check already refused
                // keeps its original reason.
                if (pawn != null && LoongGenePatch.HasLoongGene(pawn.genes) && (thing.def.IsApparel) && __result)
                {
                    __result = LoongGenePatch.CanPawnEquip(thing.def, pawn);
                    if (!__result)
                    {
                        cantReason = "NY_NotFitBody".Translate();
                    }
                }
            }
        }

        [HarmonyPatch(typeof(PawnGenerator), nameof(PawnGenerator.GetBodyTypeFor))]
        public static class GetBodyTypeForDragon
        {
            [HarmonyPostfix]
            public static void Postfix(ref Pawn pawn, ref BodyTypeDef __result)
            {
                // Walks active endogenes carrying a DragonGene extension. Each continue moves on
                // to the next gene, so when several genes force a body type for the same stage,
                // the last one in list order wins.
                if (pawn != null && LoongGenePatch.HasLoongGene(pawn.genes))
                {
                    List<Gene> geneList = pawn.genes.Endogenes;
                    foreach (Gene gene in geneList)
                    {
                        DragonGene dragonGeneExt = gene.def.GetModExtension<DragonGene>();
                        if (gene.def.HasModExtension<DragonGene>() && gene.Active)
                        {
                            // Unless emoticons are enabled, a head type outside the gene's forced
                            // list is replaced by a random entry. Range with int bounds excludes
                            // the maximum, so the index runs from 0 to Count-1. This changes the
                            // pawn's story inside a body-type query.
                            if (gene.def.forcedHeadTypes != null && !gene.def.forcedHeadTypes.Contains(pawn.story.headType) && !NYMod.NYUseEmoticons)
                            {
                                pawn.story.headType = gene.def.forcedHeadTypes[UnityEngine.Random.Range(0, gene.def.forcedHeadTypes.Count)];
                            }

                            // The gene's stage-specific body type is chosen by developmental
                            // stage. For example, a child with only forcedBodyType set keeps the
                            // vanilla result, because only the adult branch reads that field.
                            if (dragonGeneExt.forcedBodyTypeBaby != null && pawn.DevelopmentalStage == DevelopmentalStage.Baby)
                            {
                                __result = dragonGeneExt.forcedBodyTypeBaby;
                                continue;
                            }
                            if (dragonGeneExt.forcedBodyTypeChild != null && pawn.DevelopmentalStage == DevelopmentalStage.Child)
                            {
                                __result = dragonGeneExt.forcedBodyTypeChild;
                                continue;
                            }
                            if (dragonGeneExt.forcedBodyType != null && pawn.DevelopmentalStage == DevelopmentalStage.Adult)
                            {
                                __result = dragonGeneExt.forcedBodyType;
                                continue;
                            }
                        }
                    }
                }
            }
        }

        [HarmonyPatch(typeof(Pawn_GeneTracker), "Notify_GenesChanged")]
        public static class DragonGenesChanged
        {
            [HarmonyPostfix]
            public static void Notify_GenesChanged_Patch(ref Pawn ___pawn, ref GeneDef addedOrRemovedGene)
            {
                DragonGene dragonGeneExt = addedOrRemovedGene?.GetModExtension<DragonGene>();
                // Only genes whose extension forces some body type trigger a recompute. The pawn's
                // body is reset through GetBodyTypeFor, which runs the postfix above, and its
                // graphics are marked dirty so the change is redrawn.
                if (addedOrRemovedGene != null && dragonGeneExt != null && (dragonGeneExt.forcedBodyType != null || dragonGeneExt.forcedBodyTypeChild != null || dragonGeneExt.forcedBodyTypeBaby != null))
                {
                    ___pawn.story.bodyType = PawnGenerator.GetBodyTypeFor(___pawn);
                    ___pawn.Drawer.renderer.SetAllGraphicsDirty();
                }
            }
        }

        [HarmonyPatch(typeof(LifeStageWorker), nameof(LifeStageWorker.Notify_LifeStageStarted))]
        public static class DragonLifeStageStarted
        {
            [HarmonyPrefix]
            public static void Notify_LifeStageStarted_Patch(ref Pawn pawn, ref LifeStageDef previousLifeStage)
            {
                // A null previous stage is skipped, so the first life stage a pawn gets never
                // triggers a reassignment here.
                if (previousLifeStage == null)
                    return;
                if (pawn != null && LoongGenePatch.HasLoongGene(pawn.genes))
                {
                    // The head type is captured before GetBodyTypeFor runs because that call may
                    // re-roll it. Comparing the old value lets a head change alone also count as a
                    // difference.
                    HeadTypeDef headTypeDef = pawn.story.headType;
                    BodyTypeDef bodyTypeDef = PawnGenerator.GetBodyTypeFor(pawn);
                    if (bodyTypeDef != pawn.story.bodyType || headTypeDef != pawn.story.headType)
                    {
                        pawn.story.bodyType = bodyTypeDef;
                    }
                }
            }
        }

        [HarmonyPatch(typeof(HeadTypeDef))]
        [HarmonyPatch("GetGraphic")]
        [HarmonyPatch(new[] { typeof(Pawn), typeof(Color) })]
        public static class HeadGraphicForDragon
        {
            [HarmonyPostfix]
            public static void GraphicFor_Patch(HeadTypeDef __instance, Pawn pawn, ref Graphic __result)
            {
                // Only the pawn's own head is replaced, so the replacement's GetGraphic is left alone.
                if (__instance != pawn.story.headType)
                    return;
                // A desiccated pawn with a DragonGeneBody head is drawn with the skull head. The
                // return means this takes priority over the ghoul case below. A null vanilla
                // result is left alone, so a hidden head stays hidden.
                if (__result != null && pawn.Drawer.renderer.CurRotDrawMode == RotDrawMode.Dessicated && pawn.story.headType.HasModExtension<DragonGeneBody>())
                {
                    __result = LoongDefOf.ForgingDragonHeadSkull.GetGraphic(pawn, Color.white);
                    return;
                }
                // For ghouls this test uses the body type's extension, not the head type's, before
                // switching to the ghoul head graphic.
                if (__result != null && pawn.IsGhoul && pawn.story.bodyType.HasModExtension<DragonGeneBody>())
                {
                    __result = LoongDefOf.ForgingDragonHeadGhoul.GetGraphic(pawn, Color.white);
                }
            }
        }

        [HarmonyPatch(typeof(PawnRenderNode_Body))]
        [HarmonyPatch(nameof(PawnRenderNode_Body.GraphicFor))]
        public static class BodyGraphicForDragon
        {
            [HarmonyPostfix]
            public static void GraphicFor_Patch(Pawn pawn, ref Graphic __result)
            {
                // Desiccated pawns keep the vanilla body graphic; every other draw mode of a
                // DragonGeneBody body is rebuilt here from a naked-body texture path.
                if (pawn.story.bodyType.GetModExtension<DragonGeneBody>() != null && pawn.Drawer.renderer.CurRotDrawMode != RotDrawMode.Dessicated)
                {
                    string bodyNakedGraphicPath;
                    // The Anomaly check comes before the ghoul body def is read, because that def
                    // may be null without the expansion.
                    if (ModsConfig.AnomalyActive && pawn.IsGhoul)
                    {
                        bodyNakedGraphicPath = LoongDefOf.ForgingDragonBodyGhoul.bodyNakedGraphicPath;
                    }
                    else
                    {
                        bodyNakedGraphicPath = pawn.story.bodyType.bodyNakedGraphicPath;
                    }
                    Color skinColor = pawn.story.SkinColor;
                    Color hairColor = pawn.story.HairColor;
                    // Rotting bodies use the plain Cutout shader tinted with the rotten skin
                    // colour. Otherwise CutoutComplex is used, with hair colour as the second mask
                    // colour.
                    if (pawn.Drawer.renderer.CurRotDrawMode == RotDrawMode.Rotting)
                    {
                        __result = GraphicDatabase.Get<Graphic_Multi>(bodyNakedGraphicPath, ShaderDatabase.Cutout, Vector2.one, PawnRenderUtility.GetRottenColor(skinColor));
                        return;
                    }
                    __result = GraphicDatabase.Get<Graphic_Multi>(bodyNakedGraphicPath, ShaderDatabase.CutoutComplex, Vector2.one, skinColor, hairColor);
                }
            }
        }

        [HarmonyPatch]
        [HarmonyPatch(typeof(ApparelProperties))]
        [HarmonyPatch(nameof(ApparelProperties.PawnCanWear))]
        [HarmonyPatch(new[] { typeof(Pawn), typeof(bool) }, new[] { ArgumentType.Normal, ArgumentType.Normal })]
        public static class DragonCanWear
        {
            [HarmonyPostfix]
            public static void PawnCanWear_Patch(ApparelProperties __instance, Pawn pawn, ref bool __result)
            {
                if (pawn != null && LoongGenePatch.HasLoongGene(pawn.genes) && __result)
                {
                    // ApparelProperties has no link back to its ThingDef, so the cache lookup
                    // finds the owning def before CanPawnEquip can check it.
                    __result = LoongGenePatch.CanPawnEquip(GetApparelFromApparelProps(__instance), pawn);
                }
            }
        }

        [HarmonyPatch(typeof(JobGiver_OptimizeApparel))]
        [HarmonyPatch(nameof(JobGiver_OptimizeApparel.ApparelScoreGain))]
        [HarmonyPatch(new[] { typeof(Pawn), typeof(Apparel), typeof(List<float>) })]
        public static class DragonApparelScoreGain
        {
            [HarmonyPostfix]
            public static void ApparelScoreGain_Patch(ref Pawn pawn, ref Apparel ap, ref float __result)
            {
                // This is not gated by the gene check: CanPawnEquip runs for any pawn. A
                // non-negative score for refused apparel is forced to -1001 so outfit optimisation
                // does not pick it; scores already negative stay as they are.
                if (pawn != null && !LoongGenePatch.CanPawnEquip(ap.def, pawn) && __result >= 0f)
                {
                    __result = -1001f;
                }
            }
        }

        [HarmonyPatch(typeof(Pawn_StoryTracker), nameof(Pawn_StoryTracker.ExposeData))]
        public static class DisableLoadChildBodyFailsafe_Patch
        {
            public static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
            {
                Log.Message("[ForgingDragon] Transpiling Pawn_StoryTracker.ExposeData");

                bool found = false;
                List<CodeInstruction> instructionsList = new List<CodeInstruction>(instructions);
                int i = 0;
                // The loop stops one short of the end so that i+1 is always a valid index. It
                // matches a field load followed by a static load whose operand prints as the Child
                // body type.
                for (; i < instructionsList.Count - 1; i++)
                {
                    if (instructionsList[i].opcode == OpCodes.Ldfld)
                    {
                        if (instructionsList[i + 1].opcode == OpCodes.Ldsfld && instructionsList[i + 1].operand.ToString() == "RimWorld.BodyTypeDef Child")
                        {
                            found = true;
                            break;
                        }
                    }
                }

                if (found)
                {

                    // The match and its neighbours are rewritten in place. The instruction before
                    // the field load, the field load and the static load become Nop, and the next
                    // instruction becomes an unconditional Br that keeps its operand. The
                    // comparison's operands are then never pushed and the branch is always taken.
                    // This keeps the stack balanced only if the instruction before pushes exactly
                    // the object the field load used.
                    instructionsList[i].opcode = OpCodes.Nop;
                    instructionsList[i - 1].opcode = OpCodes.Nop;
                    instructionsList[i + 1].opcode = OpCodes.Nop;
                    instructionsList[i + 2].opcode = OpCodes.Br;


                    Log.Message("[ForgingDragon] Transpile success.");
                }
                else
                {
                    Log.Message("[ForgingDragon] Transpile failed.");
                }

                // When no match is found the list is returned unchanged, so ExposeData keeps its
                // vanilla behaviour.
                return instructionsList.AsEnumerable();
            }
        }
    }
}
