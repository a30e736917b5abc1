/*
 * Hediff comp that, every 300 ticks, acts on a spawned adult who is a colonist, slave, prisoner or
 * ghoul and wears no clothing covering the torso or legs. Unless it is a mutant, that pawn gets
 * the NY_thought_BeautyPC memory. Every other adult colonist, colony slave or prisoner with
 * thoughts within Props.radius gets the configured thought.
 */
using HarmonyLib;
using System.Collections.Generic;
using UnityEngine;
using Verse;
using RimWorld;

namespace ForgingDragon;

public class HCP_ThoughtBeauty : HediffCompProperties
{
    public ThoughtDef giveThought;
    public float radius = 3f;

    public HCP_ThoughtBeauty()
    {
        compClass = typeof(HC_ThoughtBeauty);
    }
}

public class HC_ThoughtBeauty : HediffComp
{
    private int tick;

    public new HCP_ThoughtBeauty Props => (HCP_ThoughtBeauty)props;

    public override void CompPostTick(ref float severityAdjustment)
    {
        tick++;
        if (tick >= 300)
        {
            tick = 0;
            // && binds tighter than ||, so the middle clause means "in none of colonist, slave,
            // prisoner or ghoul"; such a pawn is skipped.
            if (!Pawn.Spawned || Pawn.Map == null || Pawn.Dead || Pawn.DevelopmentalStage != DevelopmentalStage.Adult || !Pawn.IsColonist && !Pawn.IsSlaveOfColony && !Pawn.IsPrisonerOfColony && !Pawn.IsGhoul || !IsNude(Pawn))
            {
                return;
            }
            if (!Pawn.IsMutant && Pawn.needs?.mood?.thoughts != null)
            {
                Pawn.needs.mood.thoughts.memories.TryGainMemory(LoongDefOf.NY_thought_BeautyPC);
            }
            // The search includes the centre cell, so the pawn itself is found and then skipped by
            // the pawn != Pawn test.
            foreach (Thing thing in GenRadial.RadialDistinctThingsAround(Pawn.Position, Pawn.Map, Props.radius, true))
            {
                if (thing is Pawn pawn && pawn != Pawn && (pawn.IsColonist || pawn.IsSlaveOfColony || pawn.IsPrisonerOfColony) && pawn.needs?.mood?.thoughts != null && pawn.DevelopmentalStage == DevelopmentalStage.Adult)
                {
                    pawn.needs.mood.thoughts.memories.TryGainMemory(Props.giveThought);
                }
            }
        }
    }

    /// <summary>
    /// Only apparel flagged countsAsClothingForNudity is looked at, and one such item covering
    /// Torso or Legs makes the pawn non-nude; a pawn with no apparel tracker counts as nude.
    /// </summary>
    public bool IsNude(Pawn p)
    {
        if (p.apparel == null)
        {
            return true;
        }
        List<Apparel> wornApparel = p.apparel.WornApparel;
        for (int i = 0; i < wornApparel.Count; i++)
        {
            Apparel apparel = wornApparel[i];
            if (!apparel.def.apparel.countsAsClothingForNudity)
            {
                continue;
            }
            for (int j = 0; j < apparel.def.apparel.bodyPartGroups.Count; j++)
            {
                if (apparel.def.apparel.bodyPartGroups[j] == BodyPartGroupDefOf.Torso)
                {
                    return false;
                }
                if (apparel.def.apparel.bodyPartGroups[j] == BodyPartGroupDefOf.Legs)
                {
                    return false;
                }
            }
        }
        return true;
    }
}
