/*
 * Holds the central rules for the dragon xenotypes. It lists the xenotypes and endogenes that mark
 * a dragon pawn, and decides from a pawn's head and body types and each apparel's
 * DragonGeneApparel extension which apparel that pawn may wear. The game's equip, wear and
 * apparel-scoring checks are patched to go through that single test. Other patches force head and
 * body types from active DragonGene extensions whenever a body type is computed, recompute them
 * when such genes change or a life stage begins, and swap head and body graphics for desiccated,
 * rotting and ghoul states. A transpiler also removes a child body-type check from
 * Pawn_StoryTracker.ExposeData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;

namespace ForgingDragon;

public static class LoongGenePatch
{
    /// <summary>
    /// Membership list read by IsLoongGirl.
    /// </summary>
    public static readonly XenotypeDef[] Xenotypes =
    [
        LoongDefOf.NY_ForgingDragonBW,
        LoongDefOf.NY_ForgingDragonCB,
        LoongDefOf.NY_ForgingDragonWJ,
        LoongDefOf.NY_ForgingDragonPC,
        LoongDefOf.NY_ForgingDragonGP,
        LoongDefOf.NY_ForgingDragonMC
    ];
    /// <summary>
    /// A pawn counts as a dragon in HasLoongGene only when it has one of these as an endogene;
    /// xenogenes are not checked there, while LoongGeneInList tests a plain def list.
    /// </summary>
    public static readonly GeneDef[] GeneDefs =
    [
        LoongDefOf.NY_gene_ForgingDragonCB,
        LoongDefOf.NY_gene_ForgingDragonBW,
        LoongDefOf.NY_gene_ForgingDragonWJ,
        LoongDefOf.NY_gene_ForgingDragonPC,
        LoongDefOf.NY_gene_ForgingDragonGP,
        LoongDefOf.NY_gene_ForgingDragonMC
    ];

    /// <summary>
    /// Maps an ApparelProperties object back to the ThingDef that owns it; filled lazily by
    /// GetApparelFromApparelProps and kept for the whole session.
    /// </summary>
    private static readonly Dictionary<ApparelProperties, ThingDef> apparelPropsToApparelDict = new Dictionary<ApparelProperties, ThingDef>();
    /// <summary>
    /// Defaults to allowing: pawns without a story tracker pass. Head apparel (the overhead layer,
    /// or covering full head, upper head, eyes or Mouth) is judged against the head type, and all
    /// other apparel against the body type. Apparel without a DragonGeneApparel extension is
    /// refused on a DragonGeneBody head or body unless the original-appearance setting is on, with
    /// belts exempt on the body. With an extension, an allowed-types list, when present, must
    /// contain the pawn's type. Any exception is logged and the apparel allowed.
    /// </summary>
    public static bool CanPawnEquip(ThingDef apparel, Pawn pawn)
    {
        try
        {
            if (pawn?.story == null)
            {
                return true;
            }
            BodyTypeDef bodyType = pawn.story.bodyType;
            HeadTypeDef headType = pawn.story.headType;
            DragonGeneApparel dragonApparelExt = apparel.GetModExtension<DragonGeneApparel>();
            // == true turns the null that ?. gives for missing bodyPartGroups into false.
            bool isHeadApparel = apparel.apparel.LastLayer == ApparelLayerDefOf.Overhead || apparel.apparel.bodyPartGroups?.Any(g => g == BodyPartGroupDefOf.FullHead || g == BodyPartGroupDefOf.UpperHead || g == BodyPartGroupDefOf.Eyes || g == LoongDefOf.Mouth) == true;

            if (isHeadApparel)
            {
                if (dragonApparelExt == null && headType.HasModExtension<DragonGeneBody>() && !NYMod.NYAllowOriginalAppearl)
                {
                    return false;
                }
                // With no extension, or an extension without a head list, every head type that
                // reaches this line is allowed.
                return dragonApparelExt?.allowedHeadTypes == null || dragonApparelExt.allowedHeadTypes.Contains(headType);
            }

            // 身体装备检查
            if (dragonApparelExt == null && bodyType.HasModExtension<DragonGeneBody>() && apparel.apparel.LastLayer != ApparelLayerDefOf.Belt && !NYMod.NYAllowOriginalAppearl)
            {
                return false;
            }

            // Example: a shirt without the extension on a DragonGeneBody body type is refused
            // above, while a shirt whose extension lists only other body types is refused here.
            return dragonApparelExt?.allowedBodyTypes == null || dragonApparelExt.allowedBodyTypes.Contains(bodyType);
        }
        catch (Exception ex)
        {
            Log.Error($"Error in CanPawnEquip for {apparel?.defName} on {pawn?.Label}: {ex}");
            return true;
        }
    }

    public static bool IsLoongGirl(XenotypeDef def)
    {
        return Xenotypes.Contains(def);
    }

    public static bool HasLoongGene(this Pawn_GeneTracker genes)
    {
        // A null tracker counts as having no dragon gene, so callers can pass pawn.genes directly.
        return genes != null && GeneDefs.Any(genes.HasEndogene);
    }

    public static bool LoongGeneInList(List<GeneDef> genes)
    {
        return genes != null && GeneDefs.Any(genes.Contains);
    }

    /// <summary>
    /// Scans all ThingDefs once for the one whose apparel field is this exact object and caches it;
    /// First throws if no def owns these properties.
    /// </summary>
    public static ThingDef GetApparelFromApparelProps(ApparelProperties props)
    {
        if (!apparelPropsToApparelDict.ContainsKey(props))
        {
            apparelPropsToApparelDict.Add(props, (from td in DefDatabase<ThingDef>.AllDefsListForReading
                                                  where td.apparel == props
                                                  select td).First());
        }
        return apparelPropsToApparelDict[props];
    }

    /// <summary>
    /// The argument-type array selects the CanEquip overload whose third parameter is an out
    /// string.
    /// </summary>
    [HarmonyPatch(typeof(EquipmentUtility))]
    [HarmonyPatch(nameof(EquipmentUtility.CanEquip), [typeof(Thing), typeof(Pawn), typeof(string), typeof(bool)], [ArgumentType.Normal, ArgumentType.Normal, ArgumentType.Out, ArgumentType.Normal])]
    public static class CanEquip_ForgingDragon
    {
        /// <summary>
        /// Only narrows a result that is already true, for dragon pawns and apparel; when
        /// CanPawnEquip refuses, the translated NY_NotFitBody text becomes the reason.
        /// </summary>
        [HarmonyPostfix]
        public static void Postfix(ref Thing thing, ref Pawn pawn, ref string cantReason, ref bool __result)
        {
            if (pawn != null && HasLoongGene(pawn.genes) && thing.def.IsApparel && __result)
            {
                __result = CanPawnEquip(thing.def, pawn);
                if (!__result)
                {
                    cantReason = "NY_NotFitBody".Translate();
                }
            }
        }
    }

    [HarmonyPatch(typeof(PawnGenerator))]
    [HarmonyPatch("GetBodyTypeFor")]
    public static class GetBodyTypeForLoong
    {
        /// <summary>
        /// For dragon pawns, walks the active genes that have a DragonGene extension, in list
        /// order. Each such gene with forced head types replaces a head type outside its list with
        /// a random one, a side effect of merely computing the body type. The first gene giving a
        /// body type for the pawn's stage (baby, child or adult) sets the result and ends the walk.
        /// If none does, the vanilla result stays.
        /// </summary>
        [HarmonyPostfix]
        public static void Postfix(ref Pawn pawn, ref BodyTypeDef __result)
        {
            if (pawn?.genes == null || !HasLoongGene(pawn.genes))
            {
                return;
            }
            List<Gene> genesListForReading = pawn.genes.GenesListForReading;
            DevelopmentalStage developmentalStage = pawn.DevelopmentalStage;
            foreach (Gene gene in from g in genesListForReading
                                  where g.Active && g.def.HasModExtension<DragonGene>()
                                  select g)
            {
                DragonGene dragonGeneExtension = gene.def.GetModExtension<DragonGene>();

                if (gene.def.forcedHeadTypes != null && !gene.def.forcedHeadTypes.Contains(pawn.story.headType))
                {
                    pawn.story.headType = gene.def.forcedHeadTypes.RandomElement();
                }

                switch (developmentalStage)
                {
                    case DevelopmentalStage.Baby:
                        if (dragonGeneExtension.forcedBodyTypeBaby == null)
                        {
                            // continue moves on to the next gene, so a later gene can still supply
                            // a body type for this stage.
                            continue;
                        }
                        __result = dragonGeneExtension.forcedBodyTypeBaby;
                        return;
                    case DevelopmentalStage.Child:
                        if (dragonGeneExtension.forcedBodyTypeChild == null)
                        {
                            continue;
                        }
                        __result = dragonGeneExtension.forcedBodyTypeChild;
                        return;
                    case DevelopmentalStage.Adult:
                        if (dragonGeneExtension.forcedBodyType == null)
                        {
                            continue;
                        }
                        __result = dragonGeneExtension.forcedBodyType;
                        return;
                }
            }
        }
    }

    [HarmonyPatch(typeof(Pawn_GeneTracker))]
    [HarmonyPatch("Notify_GenesChanged")]
    public static class DragonGenesChanged
    {
        [HarmonyPostfix]
        public static void Notify_GenesChanged_Patch(ref Pawn ___pawn, ref GeneDef addedOrRemovedGene)
        {
            // Runs whether the gene was added or removed. Only a DragonGene extension that forces
            // a body type for some stage triggers the recompute, which goes through GetBodyTypeFor
            // and so through the postfix above. Graphics are then dirtied so the new body is
            // drawn.
            DragonGene dragonGeneExtension = addedOrRemovedGene?.GetModExtension<DragonGene>();
            if (addedOrRemovedGene != null && dragonGeneExtension != null)
            {
                if (dragonGeneExtension.forcedBodyType != null || dragonGeneExtension.forcedBodyTypeChild != null || dragonGeneExtension.forcedBodyTypeBaby != null)
                {
                    ___pawn.story.bodyType = PawnGenerator.GetBodyTypeFor(___pawn);
                    ___pawn.Drawer.renderer.SetAllGraphicsDirty();
                }
            }
        }
    }    

    [HarmonyPatch(typeof(LifeStageWorker), nameof(LifeStageWorker.Notify_LifeStageStarted))]
    public static class LoongLifeStageStarted
    {
        /// <summary>
        /// Runs before the vanilla handler and is skipped for a pawn's first life stage, when there
        /// is no previous one. Graphics are not marked dirty here.
        /// </summary>
        [HarmonyPrefix]
        public static void Notify_LifeStageStarted_Patch(ref Pawn pawn, ref LifeStageDef previousLifeStage)
        {
            if (previousLifeStage == null)
            {
                return;
            }
            if (pawn != null && HasLoongGene(pawn.genes))
            {
                HeadTypeDef headType = pawn.story.headType;
                BodyTypeDef bodyType = PawnGenerator.GetBodyTypeFor(pawn);
                // headType is read before anything changes, so only the body-type difference can be
                // true here.
                if (bodyType != pawn.story.bodyType || headType != pawn.story.headType)
                {
                    pawn.story.bodyType = bodyType;
                }
            }
        }
    }

    [HarmonyPatch(typeof(HeadTypeDef), "GetGraphic")]
    public static class HeadGraphicForLoong
    {
        [HarmonyPostfix]
        public static void GraphicFor_Patch(HeadTypeDef __instance, Pawn pawn, ref Graphic __result)
        {
            // Only the pawn's current head type is replaced; a graphic requested from any other
            // HeadTypeDef keeps the vanilla result.
            if (__result == null || pawn.story?.headType == null || __instance != pawn.story.headType)
                return;
            // A desiccated dragon head becomes the skull graphic; otherwise a ghoul with a dragon
            // body gets the ghoul head. Both are drawn in white, not skin color.
            if (pawn.story.headType.HasModExtension<DragonGeneBody>() &&
                pawn.Drawer.renderer.CurRotDrawMode == RotDrawMode.Dessicated)
            {
                __result = LoongDefOf.ForgingDragonHeadSkull.GetGraphic(pawn, Color.white);
            }
            else if (pawn.story.bodyType.HasModExtension<DragonGeneBody>() && pawn.IsGhoul)
            {
                __result = LoongDefOf.ForgingDragonHeadGhoul.GetGraphic(pawn, Color.white);
            }
        }
    }

    [HarmonyPatch(typeof(PawnRenderNode_Body), nameof(PawnRenderNode_Body.GraphicFor))]
    public static class BodyGraphicForLoong
    {
        [HarmonyPostfix]
        public static void GraphicFor_Patch(Pawn pawn, ref Graphic __result)
        {
            // Applies to dragon body types that are not desiccated, which keep the vanilla
            // graphic. With Anomaly active, ghouls use the ghoul body texture and everyone else
            // their body type's naked texture, tinted by skin color. A rotting body uses the
            // Cutout shader with the rotten tint, and a fresh one uses CutoutComplex.
            DragonGeneBody dragonBody = pawn.story?.bodyType?.GetModExtension<DragonGeneBody>();
            if (dragonBody != null && pawn.Drawer.renderer.CurRotDrawMode != RotDrawMode.Dessicated)
            {
                string path;
                if (ModsConfig.AnomalyActive && pawn.IsGhoul)
                {
                    path = LoongDefOf.ForgingDragonBodyGhoul.bodyNakedGraphicPath;
                }
                else
                {
                    path = pawn.story.bodyType.bodyNakedGraphicPath;
                }
                Color skinColor = pawn.story.SkinColor;
                if (pawn.Drawer.renderer.CurRotDrawMode == RotDrawMode.Rotting)
                {
                    __result = GraphicDatabase.Get<Graphic_Multi>(path, ShaderDatabase.Cutout, Vector2.one, PawnRenderUtility.GetRottenColor(skinColor));
                }
                else
                {
                    __result = GraphicDatabase.Get<Graphic_Multi>(path, ShaderDatabase.CutoutComplex, Vector2.one, skinColor);
                }
            }
        }
    }

    [HarmonyPatch(typeof(ApparelProperties))]
    [HarmonyPatch("PawnCanWear")]
    public static class LoongCanWear
    {
        [HarmonyPostfix]
        public static void PawnCanWear_Patch(ApparelProperties __instance, Pawn pawn, ref bool __result)
        {
            if (pawn != null && HasLoongGene(pawn.genes)
                && __result)
            {
                __result = CanPawnEquip(GetApparelFromApparelProps(__instance), pawn);
            }
        }
    }

    [HarmonyPatch(typeof(JobGiver_OptimizeApparel))]
    [HarmonyPatch("ApparelScoreGain")]
    public static class LoongApparelScoreGain
    {
        [HarmonyPostfix]
        public static void ApparelScoreGain_Patch(ref Pawn pawn, ref Apparel ap, ref float __result)
        {
            if (pawn != null && !CanPawnEquip(ap.def, pawn) && __result >= 0)
            {
                __result = -1001f;
            }
        }
    }

    [HarmonyPatch(typeof(Pawn_StoryTracker), nameof(Pawn_StoryTracker.ExposeData))]
    public static class DisableLoadChildBodyFailsafe_Patch
    {
        /// <summary>
        /// Finds the first ldfld directly followed by a ldsfld of BodyTypeDef Child. The
        /// instruction before it, the ldfld and the ldsfld become nops, and the instruction after
        /// becomes an unconditional branch. Operands are untouched, so the branch keeps its
        /// original target and the comparison against Child is no longer made. With no match, the
        /// instructions are returned unchanged and a failure is logged.
        /// </summary>
        public static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            Log.Message("[ForgingDragon] Transpiling Pawn_StoryTracker.ExposeData");
            var success = false;
            var instList = new List<CodeInstruction>(instructions);
            int idx = 0;
            // The loop stops one short of the end because each step also reads the next
            // instruction.
            for (; idx < instList.Count - 1; idx++)
            {
                if (instList[idx].opcode == OpCodes.Ldfld && instList[idx + 1].opcode == OpCodes.Ldsfld && instList[idx + 1].operand.ToString() == "RimWorld.BodyTypeDef Child")
                {
                    success = true;
                    break;
                }
            }
            if (success)
            {
                instList[idx].opcode = OpCodes.Nop;
                instList[idx - 1].opcode = OpCodes.Nop;
                instList[idx + 1].opcode = OpCodes.Nop;
                instList[idx + 2].opcode = OpCodes.Br;
                Log.Message("[ForgingDragon] Transpile success.");
            }
            else
            {
                Log.Message("[ForgingDragon] Transpile failed.");
            }
            return instList.AsEnumerable();
        }
    }
         
}
