/*
 * Postfix that rewrites a pawn's butcher products as they are enumerated. Human meat and human
 * leather stacks are swapped for the defs that StaticCollectionsClass.meat_gene and leather_gene
 * hold for that pawn, with the same stack count, and all other products pass through unchanged.
 */
using HarmonyLib;
using RimWorld;
using System.Collections.Generic;
using UnityEngine;
using Verse;

namespace ForgingDragon;

[HarmonyPatch(typeof(Pawn))]
[HarmonyPatch("ButcherProducts")]
public static class ButcherProducts_Patch
{
    [HarmonyPostfix]
    public static IEnumerable<Thing> Postfix(IEnumerable<Thing> __result, Pawn __instance)
    {
        foreach (Thing thing in __result)
        {
            if (StaticCollectionsClass.meat_gene.ContainsKey(__instance) && thing.def == ThingDefOf.Meat_Human)
            {
                Thing thingReplacing = ThingMaker.MakeThing(StaticCollectionsClass.meat_gene[__instance]);
                thingReplacing.stackCount = thing.stackCount;
                yield return thingReplacing;
            }
            else if (StaticCollectionsClass.leather_gene.ContainsKey(__instance) && thing.def == LoongDefOf.Leather_Human)
            {
                Thing thingReplacing = ThingMaker.MakeThing(StaticCollectionsClass.leather_gene[__instance]);
                thingReplacing.stackCount = thing.stackCount;
                yield return thingReplacing;
            }
            else
            {
                yield return thing;
            }
        }
    }
}
