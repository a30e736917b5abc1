/*
 * The properties set the radius, which pawns may be targeted, the hediff to give, its duration in
 * ticks and an overlay mote. All work happens in CompPostPostAdd, so the pulse fires only when the
 * parent hediff is added.
 */
using RimWorld;
using UnityEngine;
using Verse;

namespace ForgingDragon
{
    public class HCP_RangeHediffOnce : HediffCompProperties
    {
        public float range;
        public TargetingParameters targetingParameters;
        public HediffDef hediff;
        public int duration;
        public ThingDef mote;

        public HCP_RangeHediffOnce()
        {
            this.compClass = typeof(HC_RangeHediffOnce);
        }
    }

    /// <summary>
    /// Gives nearby pawns a hediff in a single pulse when this hediff is added, then removes
    /// itself.
    /// </summary>
    public class HC_RangeHediffOnce : HediffComp
    {
        public new HCP_RangeHediffOnce Props => (HCP_RangeHediffOnce)this.props;

        public override void CompPostPostAdd(DamageInfo? dinfo)
        {
            // The pulse runs only for an awake, spawned pawn that has health and is not in pain
            // shock. Otherwise the removal below is skipped and the parent hediff stays.
            if (!(!Pawn.Awake() || Pawn.health == null || Pawn.health.InPainShock ||
                !Pawn.Spawned))
            {
                // A pawn with a faction reaches only spawned pawns of its own faction, itself
                // included. A factionless pawn scans every spawned pawn on the map.
                System.Collections.Generic.IReadOnlyList<Pawn> source = Pawn.Faction != null ? Pawn.Map.mapPawns.SpawnedPawnsInFaction(Pawn.Faction) : Pawn.Map.mapPawns.AllPawnsSpawned;

                foreach (Pawn pawn in source)
                {
                    if (pawn.health != null && !pawn.Dead && pawn.Position.DistanceTo(this.Pawn.Position) <= this.Props.range 
                        && this.Props.targetingParameters.CanTarget(pawn))
                    {
                        Hediff hediff = pawn.health.hediffSet.GetFirstHediffOfDef(this.Props.hediff);
                        // Pawns that already have the hediff are skipped, so an existing one keeps
                        // its remaining time instead of being refreshed.
                        if (hediff == null)
                        {
                            hediff = pawn.health.AddHediff(this.Props.hediff);
                            HediffComp_Disappears comp = hediff.TryGetComp<HediffComp_Disappears>();
                            if (comp != null)
                            {
                                // The configured duration replaces the disappear timer, but only
                                // when the given hediff has that comp.
                                comp.ticksToDisappear = this.Props.duration;
                            }
                            MoteMaker.MakeAttachedOverlay(pawn, this.Props.mote, Vector3.zero, 1f);
                        }
                    }
                }
                Pawn.health.RemoveHediff(this.parent);
            }
        }
    }
}
