/*
 * Gives the target pawn a timed hediff tied back to the caster. Casting on oneself uses hediff1,
 * casting on any other pawn uses hediff2. Any existing copy of that hediff is removed first, the
 * new one's lifetime is set from the ability duration, and a link comp is pointed at the caster
 * with a drawn connection.
 */
using RimWorld;
using Verse;

namespace ForgingDragon;

public class AC_GiveHediffLinkable : CompAbilityEffect_WithDuration
{
    public new ACP_GiveHediffLinkable Props => (ACP_GiveHediffLinkable)props;

    public override void Apply(LocalTargetInfo target, LocalTargetInfo dest)
    {
        var pawn = target.Pawn;
        if (pawn == null || pawn.health == null || Props.hediff1 == null || Props.hediff2 == null)
        {
            return;
        }

        HediffDef hediffDef;
        if (pawn == parent.pawn)
        {
            hediffDef = Props.hediff1;
        }
        else
        {
            hediffDef = Props.hediff2;
        }

        // Removing the first existing hediff of this def makes a recast refresh the effect instead
        // of stacking it.
        var oldHediff = pawn.health.hediffSet.GetFirstHediffOfDef(hediffDef);
        if (oldHediff != null)
        {
            pawn.health.RemoveHediff(oldHediff);
        }

        var hediff = HediffMaker.MakeHediff(hediffDef, pawn);
        if (hediff.TryGetComp<HediffComp_Disappears>() is { } disappears)
        {
            disappears.ticksToDisappear = GenTicks.SecondsToTicks(GetDurationSeconds(pawn));
        }

        // Each target's link points to the caster, so links from several targets all meet at the
        // one caster.
        if (hediff.TryGetComp<HediffComp_Link>() is { } link)
        {
            link.other = parent.pawn;
            link.drawConnection = true;
        }

        pawn.health.AddHediff(hediff);
    }


    /// <summary>
    /// AI use is allowed only for non-player casters, and only on themselves.
    /// </summary>
    public override bool AICanTargetNow(LocalTargetInfo target)
    {
        return parent.pawn.Faction != Faction.OfPlayer && target.Pawn == parent.pawn;
    }
}
