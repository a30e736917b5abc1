using System.Collections.Generic;
using RimWorld;
using Verse;

namespace ForgingDragon;

public class DragonGene : DefModExtension
{
    public BodyTypeDef forcedBodyType;
    public BodyTypeDef forcedBodyTypeChild;
    public BodyTypeDef forcedBodyTypeBaby;
    public bool forceFemale;
    public HediffDef hediff;
    public BodyPartDef bodyPart;
    public ThingDef customMeat;
    public ThingDef customLeather;
    public bool GhoulDragon;
}

/// <summary>
/// Marks a body or head type as a dragon one.
/// </summary>
public class DragonGeneBody : DefModExtension
{
}

public class DragonGeneApparel : DefModExtension
{
    public List<HeadTypeDef> allowedHeadTypes;
    public List<BodyTypeDef> allowedBodyTypes;
}

/// <summary>
/// The custom meat and leather each pawn gives when butchered, set by its genes.
/// </summary>
public static class StaticCollectionsClass
{
    public static Dictionary<Pawn, ThingDef> meat_gene = new();
    public static Dictionary<Pawn, ThingDef> leather_gene = new();

    public static void AddMeatGenePawnToList(Pawn pawn, ThingDef meat)
    {
        meat_gene[pawn] = meat;
    }

    public static void AddLeatherGenePawnToList(Pawn pawn, ThingDef leather)
    {
        leather_gene[pawn] = leather;
    }

    public static void RemoveMeatGenePawnFromList(Pawn pawn)
    {
        meat_gene.Remove(pawn);
    }

    public static void RemoveLeatherGenePawnFromList(Pawn pawn)
    {
        leather_gene.Remove(pawn);
    }
}
