/*
 * Hediff comp with its properties class: when the hediff is made, the pawn gains one trait picked
 * at random from the configured list, unless it already has that trait. When the hediff is removed
 * from a pawn that is outside the colony and off any map, the pawn takes a 999 cut to the head and
 * is killed if it survives.
 */
using HarmonyLib;
using RimWorld;
using System.Collections.Generic;
using UnityEngine;
using Verse;

namespace ForgingDragon;

public class HCP_SinnerTraits : HediffCompProperties
{
    public List<TraitDef> traits;

    public HCP_SinnerTraits()
    {
        compClass = typeof(HC_SinnerTraits);
    }
}

public class HC_SinnerTraits : HediffComp
{
    /// <summary>
    /// The cast throws if a def pairs this comp with a different properties type.
    /// </summary>
    public new HCP_SinnerTraits Props => (HCP_SinnerTraits)props;

    public override void CompPostMake()
    {
        base.CompPostMake();
        if (Props.traits != null)
        {
            TraitDef traitDef = Props.traits.RandomElement();
            if (traitDef != null && !Pawn.story.traits.HasTrait(traitDef))
            {
                Pawn.story.traits.GainTrait(new Trait(traitDef));
            }
        }
    }

    public override void CompPostPostRemoved()
    {
        base.CompPostPostRemoved();
        // Only pawns that are neither colonists nor colony slaves and have no map. A factionless
        // pawn is cut with no instigator.
        if (!Pawn.IsSlaveOfColony && !Pawn.IsColonist && Pawn.Map == null)
        {
            Pawn.TakeDamage(new DamageInfo(DamageDefOf.Cut, 999.0f, 1f, -1f, Pawn.Faction?.leader, Pawn.health.hediffSet.GetBodyPartRecord(BodyPartDefOf.Head)));
            if (!Pawn.Dead)
            {
                // Kill is the fallback for the case where the 999 cut leaves the pawn alive.
                Pawn.Kill(null);
            }
        }
    }
}
