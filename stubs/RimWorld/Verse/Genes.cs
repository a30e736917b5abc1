// Stand-in for the game: genes, the gene tracker, the story tracker and the pawn generator.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using RimWorld;
using Verse;
using UnityEngine;
using Verse.AI;

namespace Verse
{
    public class GeneDef : Def
    {
        public Type geneClass = typeof(Gene);
        public List<HeadTypeDef> forcedHeadTypes;
        public List<PawnRenderNodeProperties> renderNodeProperties;
    }

    public class Gene : IExposable
    {
        public GeneDef def;
        public Pawn pawn;

        /// <summary>
        /// Always true here, where the game treats a gene as inactive in some cases, such as when
        /// another gene overrides it.
        /// </summary>
        public virtual bool Active => true;

        public string Label => def.label;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void PostAdd()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void PostRemove()
        {
        }

        public virtual void Tick()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Reset()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void ExposeData()
        {
            Scribe_Defs.Look(ref def, "def");
        }
    }

    public class Pawn_GeneTracker : IExposable
    {
        private Pawn pawn;
        private List<Gene> endogenes = new();
        private List<Gene> xenogenes = new();
        private XenotypeDef xenotype;
        public bool hybrid;

        public Pawn_GeneTracker(Pawn pawn)
        {
            this.pawn = pawn;
        }

        public List<Gene> Endogenes => endogenes;

        public List<Gene> Xenogenes => xenogenes;

        public List<Gene> GenesListForReading => endogenes.Concat(xenogenes).ToList();

        public XenotypeDef Xenotype => xenotype;

        public bool HasEndogene(GeneDef geneDef) => endogenes.Any(g => g.def == geneDef);

        public bool HasXenogene(GeneDef geneDef) => xenogenes.Any(g => g.def == geneDef);

        public bool HasActiveGene(GeneDef geneDef) => geneDef != null && GenesListForReading.Any(g => g.def == geneDef && g.Active);

        public Gene GetGene(GeneDef geneDef) => GenesListForReading.FirstOrDefault(g => g.def == geneDef);

        public void SetXenotypeDirect(XenotypeDef xenotype)
        {
            this.xenotype = xenotype;
        }

        public void SetXenotype(XenotypeDef xenotype)
        {
            this.xenotype = xenotype;
            foreach (GeneDef geneDef in xenotype.genes)
            {
                AddGene(geneDef, !xenotype.inheritable);
            }
        }

        public Gene AddGene(GeneDef geneDef, bool xenogene)
        {
            var gene = (Gene)Activator.CreateInstance(geneDef.geneClass);
            gene.def = geneDef;
            gene.pawn = pawn;
            (xenogene ? xenogenes : endogenes).Add(gene);
            gene.PostAdd();
            Notify_GenesChanged(geneDef);
            return gene;
        }

        public void RemoveGene(Gene gene)
        {
            if (endogenes.Remove(gene) || xenogenes.Remove(gene))
            {
                gene.PostRemove();
                Notify_GenesChanged(gene.def);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Notify_GenesChanged(GeneDef addedOrRemovedGene)
        {
            pawn.Drawer.renderer.SetAllGraphicsDirty();
        }

        public void GenesTick()
        {
            foreach (Gene gene in GenesListForReading)
            {
                gene.Tick();
            }
        }

        public void ExposeData()
        {
            Scribe_Defs.Look(ref xenotype, "xenotype");
            Scribe_Values.Look(ref hybrid, "hybrid");
            Scribe_Collections.Look(ref endogenes, "endogenes", LookMode.Deep);
            Scribe_Collections.Look(ref xenogenes, "xenogenes", LookMode.Deep);
            if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                foreach (Gene gene in GenesListForReading)
                {
                    gene.pawn = pawn;
                }
            }
        }
    }

    public enum PawnGenerationContext
    {
        All,
        PlayerStarter,
        NonPlayer
    }

    public class PawnGenerationRequest
    {
        /// <summary>
        /// Keeps only kind, faction and allowDowned and ignores every other argument, where the
        /// game stores them on the request.
        /// </summary>
        public PawnGenerationRequest(PawnKindDef kind, Faction faction = null, PawnGenerationContext context = PawnGenerationContext.NonPlayer, int tile = -1, bool forceGenerateNewPawn = false, bool allowDead = false, bool allowDowned = false, bool canGeneratePawnRelations = true, bool mustBeCapableOfViolence = false, float colonistRelationChanceFactor = 1f, bool forceAddFreeWarmLayerIfNeeded = false)
        {
            KindDef = kind;
            Faction = faction;
            AllowDowned = allowDowned;
        }

        public PawnKindDef KindDef { get; set; }

        public Faction Faction { get; set; }

        public bool AllowDowned { get; set; }

        public XenotypeDef ForcedXenotype { get; set; }

        public float? FixedBiologicalAge { get; set; }

        public Gender? FixedGender { get; set; }
    }

    public static class PawnGenerator
    {
        private static readonly HashSet<Pawn> generating = new();

        public static bool IsBeingGenerated(Pawn pawn) => generating.Contains(pawn);

        public static Pawn GeneratePawn(PawnKindDef kindDef, Faction faction = null) => GeneratePawn(new PawnGenerationRequest(kindDef, faction));

        public static Pawn GeneratePawn(PawnGenerationRequest request)
        {
            ThingDef race = request.KindDef.race;
            var pawn = (Pawn)ThingMaker.MakeThing(race);
            generating.Add(pawn);
            pawn.kindDef = request.KindDef;
            pawn.gender = request.FixedGender ?? (Rand.Bool ? Gender.Male : Gender.Female);
            pawn.health = new Pawn_HealthTracker(pawn);
            pawn.ageTracker = new Pawn_AgeTracker(pawn);
            // Age defaults to 25 years, 25 × 3,600,000 = 90,000,000 ticks, where the game
            // generates an age for the pawn.
            pawn.ageTracker.AgeBiologicalTicks = (long)((request.FixedBiologicalAge ?? 25f) * 3600000L);
            pawn.needs = new Pawn_NeedsTracker { food = new Need_Food { CurLevel = 0.5f } };
            pawn.records = new Pawn_RecordsTracker();
            pawn.mindState = new Pawn_MindState();
            pawn.stances = new Pawn_StanceTracker();
            pawn.abilities = new Pawn_AbilityTracker(pawn);
            pawn.SetFaction(request.Faction);
            if (race.race.Humanlike)
            {
                pawn.needs.mood = new Need_Mood();
                // The head type is always the first HeadTypeDef in the database and the hair is
                // always Bald, where the game chooses these for the pawn, and a xenotype is set
                // only when the request forces one.
                pawn.story = new Pawn_StoryTracker(pawn) { headType = DefDatabase<HeadTypeDef>.AllDefsListForReading.First(), hairDef = HairDefOf.Bald };
                pawn.genes = new Pawn_GeneTracker(pawn);
                pawn.apparel = new Pawn_ApparelTracker(pawn);
                pawn.drafter = new Pawn_DraftController();
                pawn.guest = new Pawn_GuestTracker();
                pawn.equipment = new Pawn_EquipmentTracker();
                if (request.ForcedXenotype != null)
                {
                    pawn.genes.SetXenotype(request.ForcedXenotype);
                }
                pawn.story.bodyType = GetBodyTypeFor(pawn);
            }
            generating.Remove(pawn);
            return pawn;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static BodyTypeDef GetBodyTypeFor(Pawn pawn)
        {
            // Adults get a body type by gender alone, where the game can also take it from genes
            // or the backstory.
            switch (pawn.DevelopmentalStage)
            {
                case DevelopmentalStage.Baby:
                    return BodyTypeDefOf.Baby;
                case DevelopmentalStage.Child:
                    return BodyTypeDefOf.Child;
                default:
                    return pawn.gender == Gender.Female ? BodyTypeDefOf.Female : BodyTypeDefOf.Male;
            }
        }
    }
}

namespace RimWorld
{
    public class XenotypeDef : Def
    {
        public List<GeneDef> genes = new();
        public bool inheritable;
    }

    public class BodyTypeDef : Def
    {
        public string bodyNakedGraphicPath;
        public string bodyDessicatedGraphicPath;
    }

    public class HairDef : Def
    {
        public string texPath;
        public bool noGraphic;
    }

    public class StyleItemCategoryDef : Def
    {
    }

    public class TraitDef : Def
    {
    }

    public class Trait
    {
        public TraitDef def;

        public Trait(TraitDef def)
        {
            this.def = def;
        }
    }

    public class TraitSet
    {
        public List<Trait> allTraits = new();

        public bool HasTrait(TraitDef tDef) => allTraits.Any(t => t.def == tDef);

        public void GainTrait(Trait trait)
        {
            if (!HasTrait(trait.def))
            {
                allTraits.Add(trait);
            }
        }
    }

    public class Pawn_StoryTracker : IExposable
    {
        private Pawn pawn;
        public BodyTypeDef bodyType;
        public HeadTypeDef headType;
        public HairDef hairDef;
        public Color skinColorBase = new Color(0.9f, 0.8f, 0.7f);
        public Color HairColor = new Color(0.2f, 0.2f, 0.2f);
        public TraitSet traits = new();

        public Pawn_StoryTracker(Pawn pawn)
        {
            this.pawn = pawn;
        }

        public Color SkinColor => skinColorBase;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ExposeData()
        {
            // Only the body, head and hair defs are saved here, where the game saves much more of
            // the story.
            Scribe_Defs.Look(ref bodyType, "bodyType");
            Scribe_Defs.Look(ref headType, "headType");
            Scribe_Defs.Look(ref hairDef, "hairDef");
            if (Scribe.mode == LoadSaveMode.PostLoadInit && pawn.DevelopmentalStage == DevelopmentalStage.Child && bodyType != BodyTypeDefOf.Child)
            {
                bodyType = BodyTypeDefOf.Child;
            }
        }
    }

    public class Pawn_GuestTracker
    {
        public Faction hostFactionInt;
        public bool isPrisoner;
        public bool isSlave;

        public Faction HostFaction => hostFactionInt;

        public bool IsPrisoner => isPrisoner;

        public bool IsSlave => isSlave;
    }

    public class Pawn_RecordsTracker
    {
        private readonly Dictionary<RecordDef, float> records = new();

        public void Increment(RecordDef def)
        {
            records[def] = GetValue(def) + 1f;
        }

        public float GetValue(RecordDef def) => records.TryGetValue(def, out float v) ? v : 0f;
    }

    public class RecordDef : Def
    {
    }

    public class Need_Mood : Need
    {
        public ThoughtHandler thoughts = new();
    }

    public class ThoughtHandler
    {
        public MemoryThoughtHandler memories = new();
    }

    public class MemoryThoughtHandler
    {
        public List<ThoughtDef> Memories = new();

        /// <summary>
        /// Only appends the def and ignores otherPawn, where the game makes a memory thought that
        /// can stack with ones already present.
        /// </summary>
        public void TryGainMemory(ThoughtDef def, Pawn otherPawn = null)
        {
            Memories.Add(def);
        }
    }

    public class ThoughtDef : Def
    {
        public float durationDays;
        public List<ThoughtStage> stages;
    }

    public class ThoughtStage
    {
        public string label;
        public float baseMoodEffect;
    }

    public static class PregnancyUtility
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Thing ApplyBirthOutcome_NewTemp(List<GeneDef> genes, Pawn geneticMother, Thing birtherThing, Pawn father = null)
        {
            // The baby takes the mother's kind and faction at age 0, the genes go in as endogenes
            // with hybrid set, and father is ignored, where the game's birth outcome does much
            // more.
            var request = new PawnGenerationRequest(geneticMother.kindDef, geneticMother.Faction) { FixedBiologicalAge = 0f };
            Pawn baby = PawnGenerator.GeneratePawn(request);
            foreach (GeneDef gene in genes)
            {
                baby.genes.AddGene(gene, false);
            }
            baby.genes.hybrid = true;
            if (birtherThing.Spawned)
            {
                GenSpawn.Spawn(baby, birtherThing.Position, birtherThing.Map);
            }
            return baby;
        }
    }

    public class PawnRelationWorker
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public float BaseGenerationChanceFactor(Pawn generated, Pawn other, PawnGenerationRequest request)
        {
            // A fixed 1 for a shared faction and 0.5 otherwise, where the game weighs further
            // factors.
            return generated.Faction == other.Faction ? 1f : 0.5f;
        }
    }
}
