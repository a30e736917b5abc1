/*
 * Holds static references to game definitions so the rest of the mod can use them directly instead
 * of searching the def database each time. RimWorld fills each field once defs have loaded,
 * matching the field's name to a def of the field's type, so code must not read these fields
 * before that binding has run.
 */
using RimWorld;
using Verse;

namespace ForgingDragon;

/// <summary>
/// This attribute triggers the name-based binding, so renaming a field breaks its lookup unless the
/// def is renamed to match.
/// </summary>
[DefOf]
public static class LoongDefOf
{
    public static XenotypeDef NY_ForgingDragonCB;

    public static XenotypeDef NY_ForgingDragonBW;

    public static XenotypeDef NY_ForgingDragonWJ;

    public static XenotypeDef NY_ForgingDragonPC;

    public static XenotypeDef NY_ForgingDragonGP;

    public static XenotypeDef NY_ForgingDragonMC;

    public static GeneDef NY_gene_ForgingDragonCB;

    public static GeneDef NY_gene_ForgingDragonBW;

    public static GeneDef NY_gene_ForgingDragonWJ;

    public static GeneDef NY_gene_ForgingDragonPC;

    public static GeneDef NY_gene_ForgingDragonGP;

    public static GeneDef NY_gene_ForgingDragonMC;

    /// <summary>
    /// Without the Anomaly expansion this field stays null instead of causing a load error, so
    /// callers need a null check before using it.
    /// </summary>
    [MayRequireAnomaly]
    public static GeneDef NY_gene_ForgingDragonGhoul;

    public static FactionDef NY_ForgingDragonUnion;

    public static PawnKindDef NY_DragonSlaveHuman;

    public static PawnKindDef NY_ForgingDragonSinner;

    public static PawnKindDef NY_DragonFarmer;

    public static PawnKindDef NY_DragonHermit;

    public static PawnKindDef NY_LoongFighterTurningGhoul;

    public static HediffDef NY_hediff_GhoulDragonTail;

    public static HeadTypeDef ForgingDragonHeadSkull;

    [MayRequireAnomaly]
    public static HeadTypeDef ForgingDragonHeadGhoul;

    [MayRequireAnomaly]
    public static BodyTypeDef ForgingDragonBodyGhoul;

    public static HairDef NY_ForgingDragonHair06;

    public static StyleItemCategoryDef NY_ForgingDragonHair;

    public static DamageDef NY_damage_ShockWave;

    public static DamageDef NY_damage_EvilBreak;

    public static FleckDef NY_fleack_Trail;

    public static StatDef NY_RegenerationHealAmount;

    public static SoundDef NY_Pipa_A;

    public static SoundDef NY_Pipa_B;

    public static ThoughtDef NY_thought_BeautyPC;

    public static ThingDef NY_FireGourdSpray;

    public static ThingDef NY_SuperPipaWave;

    public static ThingDef NY_LoongGroundSpawner;

    public static ThingSetMakerDef NY_Drop_ImmortalIron;

    /// <summary>
    /// These fields have no NY_ prefix but bind the same way, by exact def name.
    /// </summary>
    public static ThingDef Leather_Human;

    public static BodyPartGroupDef Mouth;

    public static BodyPartDef Spine;

    public static PawnKindDef Rat;

    public static ThingDef Mote_MechResurrectGlow;

    /// <summary>
    /// Both of these stay null when Anomaly is not active.
    /// </summary>
    [MayRequireAnomaly]
    public static HediffDef Regeneration;

    [MayRequireAnomaly]
    public static HediffDef ResurrectionComa;
}
