/*
 * Hediff comp that, when its hediff is created, drops one item of a set def near the pawn.
 */
using Verse;

namespace ForgingDragon;

public class HCP_AddThing : HediffCompProperties
{
    public ThingDef thingDef;

    public HCP_AddThing()
    {
        compClass = typeof(HC_AddThing);
    }
}

public class HC_AddThing : HediffComp
{
    public HCP_AddThing Props => (HCP_AddThing)props;

    public override void CompPostMake()
    {
        base.CompPostMake();
        // Nothing is placed if the def is unset or the pawn is not spawned on a map.
        if (Props.thingDef != null && Pawn.Spawned && Pawn.Map != null)
        {
            var item = ThingMaker.MakeThing(Props.thingDef);
            item.stackCount = 1;
            GenPlace.TryPlaceThing(item, Pawn.Position, Pawn.Map,
                ThingPlaceMode.Near);
        }
    }
}
