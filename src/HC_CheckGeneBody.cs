/*
 * Hediff comp that, every 3001 ticks, re-checks its pawn if it is spawned, alive and humanlike. A
 * ghoul lacking the forging-dragon ghoul gene gets that gene added once, remembered in a saved
 * flag. A pawn whose body type lacks DragonGeneBody has its body type recomputed and its graphics
 * marked dirty.
 */
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;

namespace ForgingDragon;

public class HC_CheckGeneBody : HediffComp
{
    private int tick;

    private bool turnGhoulLoong = false;

    public override void CompPostTick(ref float severityAdjustment)
    {
        tick++;
        // The counter is incremented before the test, so the check fires on the 3001st tick; tick
        // is not saved, so the count restarts at zero after loading.
        if (tick > 3000)
        {
            tick = 0;
            if (!Pawn.Spawned || Pawn.Dead || !Pawn.RaceProps.Humanlike)
            {
                return;
            }
            // 食尸鬼NY强行转型，防止转型前的关闭会员导致无法转型的问题
            if (!turnGhoulLoong && Pawn.IsGhoul && !Pawn.genes.HasActiveGene(LoongDefOf.NY_gene_ForgingDragonGhoul))
            {
                Pawn.genes.AddGene(LoongDefOf.NY_gene_ForgingDragonGhoul, false);
                turnGhoulLoong = true;
            }
            if (!Pawn.story.bodyType.HasModExtension<DragonGeneBody>())
            {
                Pawn.story.bodyType = PawnGenerator.GetBodyTypeFor(Pawn);
                Pawn.Drawer.renderer.SetAllGraphicsDirty();
            }
        }
    }

    public override void CompExposeData()
    {
        base.CompExposeData();
        Scribe_Values.Look(ref turnGhoulLoong, "turnGhoulLoong", false, false);
    }
}
