/*
 * Static def references that RimWorld's DefOf mechanism fills at startup by matching each field
 * name to a def of that type and defName. Other code reads these fields instead of looking defs up
 * by string: xenotypes, genes, pawn kinds, head and body types, damage, sound, thought and thing
 * defs. The fields marked MayRequireAnomaly may stay null when the Anomaly expansion is not
 * loaded, so any code reading them must only do so while Anomaly content is active.
 */
using RimWorld;
using Verse;

namespace ForgingDragon
{
    [DefOf]
    public static class DragonDefOf
    {
        public static XenotypeDef NY_ForgingDragonCB;

        public static XenotypeDef NY_ForgingDragonBW;

        public static XenotypeDef NY_ForgingDragonWJ;

        public static XenotypeDef NY_ForgingDragonPC;

        public static GeneDef NY_gene_ForgingDragonCB;

        public static GeneDef NY_gene_ForgingDragonBW;

        public static GeneDef NY_gene_ForgingDragonWJ;

        public static GeneDef NY_gene_ForgingDragonPC;

        /// <summary>
        /// This field and the other MayRequireAnomaly fields are allowed to resolve to null without
        /// a startup error when Anomaly is missing.
        /// </summary>
        [MayRequireAnomaly]
        public static GeneDef NY_gene_ForgingDragonGhoul;

        public static PawnKindDef NY_DragonSlaveHuman;

        public static PawnKindDef NY_ForgingDragonSinner;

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

        public static SoundDef NY_Pipa_A;

        public static SoundDef NY_Pipa_B;

        public static ThoughtDef NY_thought_BeautyPC;

        public static ThoughtDef NY_thought_BeautyLookPC;

        public static ThingDef NY_FireGourdSpray;

        public static ThingDef NY_SuperPipaWave;

        // Misc

        public static ThingDef Leather_Human;

        /// <summary>
        /// CanPawnEquip treats apparel that covers this group as head-area gear, even when it sits
        /// on a body layer.
        /// </summary>
        public static BodyPartGroupDef Mouth;

        public static BodyPartDef Spine;
    }
}
