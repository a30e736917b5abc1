/*
 * Hediff comp that every 300 ticks sets its hediff's severity to 2 while the pawn stands in
 * darkness or is psychologically invisible, and to 1 otherwise.
 */
using RimWorld;
using Verse;

namespace ForgingDragon;

public class HCP_DarkPower : HediffCompProperties
{
    public HCP_DarkPower()
    {
        compClass = typeof(HC_DarkPower);
    }
}

public class HC_DarkPower : HediffComp
{
    private int tick;

    public override void CompPostTick(ref float severityAdjustment)
    {
        tick++;
        if (tick >= 300)
        {
            tick = 0;
            // Off-map pawns give a null glow, so they get 1 unless they are invisible.
            var map = Pawn.MapHeld;
            var psychGlow = map?.glowGrid.PsychGlowAt(Pawn.PositionHeld);
            var isInvisible = Pawn.IsPsychologicallyInvisible();

            if (psychGlow == PsychGlow.Dark || isInvisible)
            {
                // Between checks the severity keeps its last set value, so a change can take up to
                // 300 ticks to show.
                parent.Severity = 2f;
            }
            else
            {
                // 否则重置为正常状态
                parent.Severity = 1f;
            }
        }
    }
}
