/*
 * Ability effect that fully grows a targeted plant that is not yet mature.
 */
using RimWorld;
using Verse;

namespace ForgingDragon;

/// <summary>
///     催熟作物
/// </summary>
public class ACP_MaturePlant : CompProperties_AbilityEffect
{
    public ACP_MaturePlant()
    {
        compClass = typeof(AC_MaturePlant);
    }
}

public class AC_MaturePlant : CompAbilityEffect
{
    public override void Apply(LocalTargetInfo target, LocalTargetInfo dest)
    {
        base.Apply(target, dest);
        if (target.Thing is Plant { Growth: < 1.0f } plant)
        {
            //计算还需要生长多少 (growDays in days, Age in ticks)
            var growAge = (int)((1d - plant.Growth) * plant.def.plant.growDays * 60000);
            plant.Age += growAge;
            plant.Growth = 1.0f;
            var map = Find.CurrentMap;
            if (map != null)
            {
                // The map section at the target cell is redrawn so the plant's mature look appears
                // at once.
                map.mapDrawer.SectionAt(target.Cell).RegenerateAllLayers();
            }
        }
    }
}
