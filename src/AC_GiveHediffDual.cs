/*
 * Gives the casting pawn one of two timed hediffs; the target is not affected. A private flag
 * picks which one, and a gizmo flips it. Apply uses the flag to choose the def, then builds the
 * hediff. If the hediff has a disappears comp, its lifetime is set from the ability's duration
 * before the hediff is added. The AI may use it only for non-player casters aiming at a pawn.
 */
using System.Collections.Generic;
using RimWorld;
using Verse;

namespace ForgingDragon;

public class AC_GiveHediffDual : CompAbilityEffect_WithDuration
{
    private static readonly CachedTexture InvisibleModeIcon = new("UI/Abilities/NY_ChangeMode");
    private static readonly CachedTexture UnbreakableModeIcon = new("UI/Abilities/NY_ChangeModeAgain");

    /// <summary>
    /// False selects hediff1, true selects hediff2. Only the two gizmo actions change it.
    /// </summary>
    private bool changeHediff;

    public new ACP_GiveHediffDual Props => (ACP_GiveHediffDual)props;

    public override void Apply(LocalTargetInfo target, LocalTargetInfo dest)
    {
        // If either def is unset, nothing happens, even when the other def would have been chosen.
        if (Props.hediff1 == null || Props.hediff2 == null)
        {
            return;
        }

        HediffDef def;
        var pawn = parent.pawn;
        // Returns when the caster is null or has no health tracker.
        if (pawn is not { health: not null })
        {
            return;
        }

        if (!changeHediff)
        {
            def = Props.hediff1;
        }
        else
        {
            def = Props.hediff2;
        }

        var hediff = HediffMaker.MakeHediff(def, pawn);
        if (hediff.TryGetComp<HediffComp_Disappears>() is { } disappears)
        {
            // The duration is converted from seconds to ticks at 60 per second, so 10 seconds
            // gives 600 ticks.
            disappears.ticksToDisappear = GenTicks.SecondsToTicks(GetDurationSeconds(pawn));
        }

        // Applied to the caster, not to the target.
        pawn.health.AddHediff(hediff);
    }

    private void ChangeToInvisible()
    {
        changeHediff = true;
    }

    private void ChangeToUnbreakable()
    {
        changeHediff = false;
    }

    /// <summary>
    /// Shown only for a spawned, drafted player pawn. The label shows the mode the button switches
    /// to, and pressing it flips the flag.
    /// </summary>
    public override IEnumerable<Gizmo> CompGetGizmosExtra()
    {
        var pawn = parent.pawn;
        {
            if (pawn.Spawned && pawn.Drafted && pawn.Faction == Faction.OfPlayer)
            {
                if (!changeHediff)
                {
                    yield return new Command_Action
                    {
                        defaultLabel = "NY_CommandInvisibleMode".Translate(),
                        icon = InvisibleModeIcon.Texture,
                        action = ChangeToInvisible
                    };
                }
                else
                {
                    yield return new Command_Action
                    {
                        defaultLabel = "NY_CommandUnbreakableMode".Translate(),
                        icon = UnbreakableModeIcon.Texture,
                        action = ChangeToUnbreakable
                    };
                }
            }
        }
    }

    /// <summary>
    /// AI use is allowed only for casters outside the player faction and only when the target is a
    /// pawn.
    /// </summary>
    public override bool AICanTargetNow(LocalTargetInfo target)
    {
        return parent.pawn.Faction != Faction.OfPlayer && target.Pawn != null;
    }
}
