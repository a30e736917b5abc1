/*
 * Lets the casting pawn use a xenogerm either to gain its genes as xenogenes or to lose the genes
 * it lists, consuming the xenogerm both ways. A private mode flag picks the branch inside Apply. A
 * gizmo shown only for a drafted, spawned player pawn flips that flag. Targeting is limited to
 * xenogerm things, and the AI never uses the ability.
 */
using System.Collections.Generic;
using RimWorld;
using RimWorld.Planet;
using UnityEngine;
using Verse;

namespace ForgingDragon;

/// <summary>
///     基因编辑
/// </summary>
public class AC_GeneEditing : CompAbilityEffect
{
    private static readonly CachedTexture AddGeneIcon = new("UI/Abilities/NY_AddGene");
    private static readonly CachedTexture RemoveGeneIcon = new("UI/Abilities/NY_RemoveGene");

    /// <summary>
    /// False makes Apply add the xenogerm's genes, true makes it remove them. Only the two gizmo
    /// actions change it.
    /// </summary>
    private bool changeMode;

    /// <summary>
    /// Accepts only targets holding a Thing whose def is the xenogerm def.
    /// </summary>
    public override bool CanApplyOn(GlobalTargetInfo target)
    {
        return target.HasThing && target.Thing.def == ThingDefOf.Xenogerm;
    }

    public override void Apply(LocalTargetInfo target, LocalTargetInfo dest)
    {
        var thing = target.Thing;
        // A non-xenogerm target or one with no genes returns early, so nothing is changed and the
        // item is kept.
        if (thing is not Xenogerm xenogerm || xenogerm.GeneSet.GenesListForReading.NullOrEmpty())
        {
            return;
        }
        else
        {
            var xenogermGenes = xenogerm.GeneSet.GenesListForReading;
            var genes = parent.pawn.genes;
            // Add branch: genes the pawn already has as xenogenes are skipped, so a gene already
            // present is not added twice.
            if (!changeMode)
            {
                for (var i = 0; i < xenogermGenes.Count; i++)
                {
                    if (!genes.HasXenogene(xenogermGenes[i]))
                    {
                        genes.AddGene(xenogermGenes[i], true);
                    }
                }
            }
            else
            {
                // Remove branch: each listed def the pawn carries is removed; defs it lacks are
                // ignored.
                for (var j = 0; j < xenogermGenes.Count; j++)
                {
                    var gene = genes.GetGene(xenogermGenes[j]);
                    if (gene != null)
                    {
                        genes.RemoveGene(gene);
                    }
                }
            }

            // The xenogerm is destroyed after either branch, even if no gene was actually added or
            // removed.
            thing.Destroy();
        }
    }

    private void ChangeToAddGene()
    {
        changeMode = true;
    }

    private void ChangeToRemoveGene()
    {
        changeMode = false;
    }

    /// <summary>
    /// Only one toggle is offered at a time, chosen by the current mode; pressing it flips the
    /// mode, so the next Apply does the other operation.
    /// </summary>
    public override IEnumerable<Gizmo> CompGetGizmosExtra()
    {
        var pawn = parent.pawn;
        if (pawn.Spawned && pawn.Drafted && pawn.Faction == Faction.OfPlayer)
        {
            if (!changeMode)
            {
                yield return new Command_Action
                {
                    defaultLabel = "NY_CommandAddGeneMode".Translate(),
                    icon = AddGeneIcon.Texture,
                    action = ChangeToAddGene
                };
            }
            else
            {
                yield return new Command_Action
                {
                    defaultLabel = "NY_CommandRemoveGeneMode".Translate(),
                    icon = RemoveGeneIcon.Texture,
                    action = ChangeToRemoveGene
                };
            }
        }
    }

    /// <summary>
    /// During warmup, shows the xenogerm implantation mote attached to the caster, shifted 0.3
    /// along z.
    /// </summary>
    public override IEnumerable<Mote> CustomWarmupMotes(LocalTargetInfo target)
    {
        yield return MoteMaker.MakeAttachedOverlay(parent.pawn, ThingDefOf.Mote_XenogermImplantation,
            new Vector3(0f, 0f, 0.3f), 1f);
    }

    /// <summary>
    /// The AI never casts this ability.
    /// </summary>
    public override bool AICanTargetNow(LocalTargetInfo target)
    {
        return false;
    }
}
