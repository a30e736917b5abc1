// Stand-in for the game: factions, stats, apparel, plants, rot and the DefOf classes the mod names.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using RimWorld.Planet;
using Verse;

namespace RimWorld
{
    [AttributeUsage(AttributeTargets.Class)]
    public class DefOf : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class MayRequireAnomalyAttribute : Attribute
    {
    }

    public class FactionDef : Def
    {
        public bool isPlayer;
        public bool humanlikeFaction;
        public bool permanentEnemy;
    }

    public enum FactionRelationKind
    {
        Hostile,
        Neutral,
        Ally
    }

    public class Faction : ILoadReferenceable
    {
        public FactionDef def;
        public Pawn leader;
        public int loadID;
        private readonly Dictionary<Faction, FactionRelationKind> relations = new();

        public static Faction OfPlayer => Find.FactionManager.OfPlayer;

        public static Faction OfAncientsHostile => Find.FactionManager.FirstFactionOfDef(FactionDefOf.AncientsHostile);

        public bool IsPlayer => def.isPlayer;

        public string Name => def.label;

        public void SetRelationDirect(Faction other, FactionRelationKind kind)
        {
            relations[other] = kind;
            other.relations[this] = kind;
        }

        public bool HostileTo(Faction other)
        {
            if (other == null || other == this)
            {
                return false;
            }
            if (relations.TryGetValue(other, out FactionRelationKind kind))
            {
                return kind == FactionRelationKind.Hostile;
            }
            return def.permanentEnemy || other.def.permanentEnemy;
        }

        public string GetUniqueLoadID() => "Faction_" + loadID;

        public override string ToString() => def.defName;
    }

    public class FactionManager
    {
        public List<Faction> AllFactionsListForReading = new();

        public FactionManager()
        {
            foreach (FactionDef def in DefDatabase<FactionDef>.AllDefs)
            {
                AllFactionsListForReading.Add(new Faction { def = def, loadID = AllFactionsListForReading.Count });
            }
        }

        public Faction OfPlayer => AllFactionsListForReading.First(f => f.IsPlayer);

        public Faction FirstFactionOfDef(FactionDef facDef) => AllFactionsListForReading.FirstOrDefault(f => f.def == facDef);
    }

    public class StatDef : Def
    {
        public float defaultBaseValue = 1f;
    }

    public class StatModifier
    {
        public StatDef stat;
        public float value;
    }

    public static class StatExtension
    {
        /// <summary>
        /// Reads only the def's stat base or the stat's default; the game also counts hediffs,
        /// equipment and stat parts and caches results, so applyPostProcess and
        /// cacheStaleAfterTicks do nothing here.
        /// </summary>
        public static float GetStatValue(this Thing thing, StatDef stat, bool applyPostProcess = true, int cacheStaleAfterTicks = -1)
        {
            return thing.def.statBases?.FirstOrDefault(m => m.stat == stat)?.value ?? stat.defaultBaseValue;
        }

        public static float GetStatValueAbstract(this AbilityDef def, StatDef stat, Pawn forPawn = null)
        {
            return def.statBases?.FirstOrDefault(m => m.stat == stat)?.value ?? stat.defaultBaseValue;
        }
    }

    public class FleshTypeDef : Def
    {
    }

    public class TaleDef : Def
    {
    }

    public static class TaleRecorder
    {
        public static readonly List<TaleDef> Recorded = new();

        public static void RecordTale(TaleDef def, params object[] args)
        {
            Recorded.Add(def);
        }
    }

    public static class RestUtility
    {
        public static bool Awake(this Pawn p) => p.health.capacities.CanBeAwake && !p.asleep;
    }

    public static class InvisibilityUtility
    {
        public static bool IsPsychologicallyInvisible(this Pawn pawn) => pawn.health.hediffSet.hediffs.Any(h => h.TryGetComp<HediffComp_Invisibility>() != null);
    }

    public static class MutantUtility
    {
        public static void SetPawnAsMutantInstantly(Pawn pawn, MutantDef mutant)
        {
            pawn.mutant = new Pawn_MutantTracker { Def = mutant };
            foreach (Gene gene in pawn.genes?.GenesListForReading ?? new List<Gene>())
            {
                gene.Reset();
            }
        }
    }

    public class ApparelProperties
    {
        public List<ApparelLayerDef> layers = new();
        public List<BodyPartGroupDef> bodyPartGroups = new();
        public bool countsAsClothingForNudity = true;

        public ApparelLayerDef LastLayer => layers.LastOrDefault();

        /// <summary>
        /// Checks only that the race is humanlike; the game's PawnCanWear tests the pawn's
        /// developmental stage and, unless ignoreGender is set, its gender.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool PawnCanWear(Pawn pawn, bool ignoreGender = false)
        {
            return pawn.RaceProps.Humanlike;
        }
    }

    public class Apparel : ThingWithComps
    {
        public Pawn Wearer;
    }

    public class Pawn_ApparelTracker
    {
        public Pawn pawn;
        private readonly List<Apparel> worn = new();

        public Pawn_ApparelTracker(Pawn pawn)
        {
            this.pawn = pawn;
        }

        public List<Apparel> WornApparel => worn;

        /// <summary>
        /// dropReplacedApparel and locked are ignored, and conflicting worn apparel stays on; the
        /// game's Wear first removes apparel that cannot be worn with the new piece.
        /// </summary>
        public void Wear(Apparel newApparel, bool dropReplacedApparel = true, bool locked = false)
        {
            if (newApparel.Spawned)
            {
                newApparel.DeSpawn();
            }
            worn.Add(newApparel);
            newApparel.Wearer = pawn;
            foreach (ThingComp comp in newApparel.AllComps)
            {
                comp.Notify_Equipped(pawn);
            }
        }

        public void Remove(Apparel ap)
        {
            if (worn.Remove(ap))
            {
                ap.Wearer = null;
                foreach (ThingComp comp in ap.AllComps)
                {
                    comp.Notify_Unequipped(pawn);
                }
            }
        }
    }

    public static class EquipmentUtility
    {
        /// <summary>
        /// Checks only apparel against a non-humanlike race and ignores checkBonded; the game's
        /// CanEquip also checks biocoding and bonds and gives a translated reason.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CanEquip(Thing thing, Pawn pawn, out string cantReason, bool checkBonded = true)
        {
            cantReason = null;
            if (thing.def.IsApparel && !pawn.RaceProps.Humanlike)
            {
                cantReason = "CannotWear";
                return false;
            }
            return true;
        }
    }

    public class JobGiver_OptimizeApparel
    {
        /// <summary>
        /// A fixed 0.1 per layer and per body part group, so 2 layers and 3 groups give 0.5; the
        /// game scores by the apparel's stats, condition and what is already worn.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static float ApparelScoreGain(Pawn pawn, Apparel ap, List<float> wornScoresCache)
        {
            return ap.def.apparel.layers.Count * 0.1f + ap.def.apparel.bodyPartGroups.Count * 0.1f;
        }
    }

    public class PlantProperties
    {
        public float growDays = 2f;
    }

    public class Plant : ThingWithComps
    {
        private float growthInt = 0.15f;
        private int ageInt;

        public virtual float Growth
        {
            get => growthInt;
            set => growthInt = Math.Min(Math.Max(value, 0f), 1f);
        }

        public int Age
        {
            get => ageInt;
            set => ageInt = value;
        }
    }

    public enum RotStage
    {
        Fresh,
        Rotting,
        Dessicated
    }

    public class CompProperties_Rottable : CompProperties
    {
        public float daysToRotStart = 2f;
        public float daysToDessicated = 10f;

        public CompProperties_Rottable()
        {
            compClass = typeof(CompRottable);
        }
    }

    public class CompRottable : ThingComp
    {
        public float RotProgress;

        private CompProperties_Rottable PropsRot => (CompProperties_Rottable)props;

        public RotStage Stage => RotProgress >= PropsRot.daysToDessicated * 60000f ? RotStage.Dessicated : RotProgress >= PropsRot.daysToRotStart * 60000f ? RotStage.Rotting : RotStage.Fresh;

        /// <summary>
        /// Adds one per tick at any temperature; the game scales rot progress by the temperature
        /// around the thing.
        /// </summary>
        public override void CompTick()
        {
            RotProgress += 1f;
        }
    }

    public class CompProperties_Refuelable : CompProperties
    {
        public CompProperties_Refuelable()
        {
            compClass = typeof(CompRefuelable);
        }
    }

    public class CompRefuelable : ThingComp
    {
        public float fuel;

        public bool HasFuel => fuel > 0f;

        /// <summary>
        /// No upper limit here; the game's Refuel caps fuel at the fuel capacity.
        /// </summary>
        public void Refuel(float amount)
        {
            fuel += amount;
        }
    }

    public class Xenogerm : ThingWithComps
    {
        public GeneSet geneSet = new();

        public GeneSet GeneSet => geneSet;
    }

    public class GeneSet
    {
        private readonly List<GeneDef> genes = new();

        public List<GeneDef> GenesListForReading => genes;

        public void AddGene(GeneDef gene)
        {
            genes.Add(gene);
        }
    }

    public class Filth : ThingWithComps
    {
    }

    public enum FilthSourceFlags
    {
        None = 0
    }

    public static class FilthMaker
    {
        /// <summary>
        /// Always spawns new filth and returns true; the game's TryMakeFilth can add to filth
        /// already on the cell, or fail where filth cannot go.
        /// </summary>
        public static bool TryMakeFilth(IntVec3 c, Map map, ThingDef filthDef, int count = 1, FilthSourceFlags additionalFlags = FilthSourceFlags.None)
        {
            Thing filth = ThingMaker.MakeThing(filthDef);
            filth.stackCount = count;
            GenSpawn.Spawn(filth, c, map);
            return true;
        }
    }

    public static class QuestUtility
    {
        public static bool IsQuestLodger(this Pawn p) => p.questTags?.Contains("Lodger") == true;

        public static Quest GenerateQuestAndMakeAvailable(QuestScriptDef root, QuestGen.Slate vars)
        {
            Quest quest = QuestGen.QuestGen.Generate(root, vars);
            Find.QuestManager.Add(quest);
            return quest;
        }
    }

    [DefOf]
    public static class ApparelLayerDefOf
    {
        public static ApparelLayerDef Belt;
        public static ApparelLayerDef Overhead;
    }

    [DefOf]
    public static class BodyPartDefOf
    {
        public static BodyPartDef Head;
    }

    [DefOf]
    public static class BodyPartGroupDefOf
    {
        public static BodyPartGroupDef Eyes;
        public static BodyPartGroupDef FullHead;
        public static BodyPartGroupDef Legs;
        public static BodyPartGroupDef Torso;
        public static BodyPartGroupDef UpperHead;
    }

    [DefOf]
    public static class BodyTypeDefOf
    {
        public static BodyTypeDef Male;
        public static BodyTypeDef Female;
        public static BodyTypeDef Child;
        public static BodyTypeDef Baby;
    }

    [DefOf]
    public static class DamageDefOf
    {
        public static DamageDef Bite;
        public static DamageDef Cut;
        public static DamageDef Stun;
    }

    [DefOf]
    public static class EffecterDefOf
    {
        public static EffecterDef MeatExplosion;
    }

    [DefOf]
    public static class FactionDefOf
    {
        public static FactionDef AncientsHostile;
    }

    [DefOf]
    public static class FleshTypeDefOf
    {
        [MayRequireAnomaly]
        public static FleshTypeDef EntityMechanical;
    }

    [DefOf]
    public static class HairDefOf
    {
        public static HairDef Bald;
    }

    [DefOf]
    public static class HediffDefOf
    {
        public static HediffDef BloodLoss;
        public static HediffDef Misc;
        public static HediffDef MissingBodyPart;
    }

    [DefOf]
    public static class LetterDefOf
    {
        public static LetterDef NegativeEvent;
        public static LetterDef PositiveEvent;
        public static LetterDef ThreatSmall;
    }

    [DefOf]
    public static class MentalStateDefOf
    {
        public static MentalStateDef Berserk;
    }

    [DefOf]
    public static class MessageTypeDefOf
    {
        public static MessageTypeDef NegativeEvent;
        public static MessageTypeDef PositiveEvent;
    }

    [DefOf]
    public static class MutantDefOf
    {
        [MayRequireAnomaly]
        public static MutantDef Ghoul;
    }

    [DefOf]
    public static class PawnKindDefOf
    {
        public static PawnKindDef AncientSoldier;
    }

    [DefOf]
    public static class RecordDefOf
    {
        public static RecordDef ShotsFired;
    }

    [DefOf]
    public static class StatDefOf
    {
        public static StatDef ImmunityGainSpeed;
        public static StatDef MoveSpeed;
        public static StatDef ToxicEnvironmentResistance;
        public static StatDef MedicalSurgerySuccessChance;
        public static StatDef Ability_Duration;
    }

    [DefOf]
    public static class TaleDefOf
    {
        public static TaleDef DidSurgery;
    }

    [DefOf]
    public static class ThingDefOf
    {
        public static ThingDef Filth_Slime;
        public static ThingDef Meat_Human;
        public static ThingDef Mote_XenogermImplantation;
        public static ThingDef Xenogerm;
    }
}

namespace RimWorld
{
    public class TargetingParameters
    {
        public bool canTargetPawns = true;
        public bool canTargetHumans = true;
        public bool canTargetAnimals = true;

        public bool CanTarget(TargetInfo targ)
        {
            return targ.Thing is Pawn pawn && canTargetPawns && (pawn.RaceProps.Humanlike ? canTargetHumans : canTargetAnimals);
        }
    }

    public class IngestionOutcomeDoer
    {
        public void DoIngestionOutcome(Pawn pawn, Thing ingested, int ingestedCount)
        {
            DoIngestionOutcomeSpecial(pawn, ingested, ingestedCount);
        }

        protected virtual void DoIngestionOutcomeSpecial(Pawn pawn, Thing ingested, int ingestedCount)
        {
        }
    }
}
