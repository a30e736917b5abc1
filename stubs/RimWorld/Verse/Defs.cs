// Stand-in for the game: defs, the def database and the def classes the mod reads.
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using UnityEngine;

namespace Verse
{
    public class Def
    {
        public string defName = "UnnamedDef";
        public string label;
        public string description;
        public List<DefModExtension> modExtensions;

        /// <summary>
        /// Returns label unchanged, where the game capitalizes it.
        /// </summary>
        public string LabelCap => label;

        public T GetModExtension<T>() where T : DefModExtension => modExtensions?.OfType<T>().FirstOrDefault();

        public bool HasModExtension<T>() where T : DefModExtension => GetModExtension<T>() != null;

        public override string ToString() => defName;
    }

    public class DefModExtension
    {
    }

    public static class DefDatabase<T> where T : Def
    {
        private static readonly List<T> defs = new();
        private static readonly Dictionary<string, T> byName = new();

        public static List<T> AllDefsListForReading => defs;

        public static IEnumerable<T> AllDefs => defs;

        public static void Add(T def)
        {
            if (byName.TryGetValue(def.defName, out T old))
            {
                defs.Remove(old);
            }
            defs.Add(def);
            byName[def.defName] = def;
        }

        public static void Clear()
        {
            defs.Clear();
            byName.Clear();
        }

        public static T GetNamedSilentFail(string defName) => defName != null && byName.TryGetValue(defName, out T def) ? def : null;

        public static T GetNamed(string defName, bool errorOnFail = true)
        {
            T def = GetNamedSilentFail(defName);
            if (def == null && errorOnFail)
            {
                Log.Error($"Failed to find {typeof(T).Name} named {defName}.");
            }
            return def;
        }
    }

    /// <summary>Non-generic access to every DefDatabase, by def type.</summary>
    public static class GenDefDatabase
    {
        public static Def GetDefSilentFail(Type type, string defName)
        {
            for (Type t = type; t != null && typeof(Def).IsAssignableFrom(t); t = t.BaseType)
            {
                var def = (Def)typeof(DefDatabase<>).MakeGenericType(t).GetMethod("GetNamedSilentFail").Invoke(null, new object[] { defName });
                if (def != null)
                {
                    return def;
                }
            }
            return null;
        }

        public static void AddDef(Def def)
        {
            for (Type t = def.GetType(); t != typeof(object); t = t.BaseType)
            {
                typeof(DefDatabase<>).MakeGenericType(t).GetMethod("Add").Invoke(null, new object[] { def });
            }
        }
    }

    public class CompProperties
    {
        public Type compClass = typeof(ThingComp);
    }

    public class ThingDef : Def
    {
        public Type thingClass = typeof(ThingWithComps);
        public List<CompProperties> comps = new();
        public ApparelProperties apparel;
        public RaceProperties race;
        public PlantProperties plant;
        public ProjectileProperties projectile;
        public GraphicData graphicData;
        public TickerType tickerType;
        public List<VerbProperties> verbs;
        public List<StatModifier> statBases;
        public int stackLimit = 1;
        public float bodySize = 1f;

        public bool IsApparel => apparel != null;

        public List<VerbProperties> Verbs => verbs ?? new List<VerbProperties>();
    }

    public enum TickerType
    {
        Never,
        Normal
    }

    public class GraphicData
    {
        public string texPath;
        public Vector2 drawSize = Vector2.one;
    }

    public enum Intelligence
    {
        Animal,
        ToolUser,
        Humanlike
    }

    public class RaceProperties
    {
        public Intelligence intelligence;
        public BodyDef body;
        public float baseHealthScale = 1f;
        public FleshTypeDef fleshType;
        public ThingDef meatDef;
        public ThingDef leatherDef;
        public List<LifeStageAge> lifeStageAges = new();

        public bool Humanlike => intelligence == Intelligence.Humanlike;

        public bool IsMechanoid => fleshType?.defName == "Mechanoid";

        public bool IsFlesh => !IsMechanoid && fleshType != FleshTypeDefOf.EntityMechanical;

        public FleshTypeDef FleshType => fleshType;
    }

    public class LifeStageAge
    {
        public LifeStageDef def;
        public float minAge;
    }

    public class LifeStageDef : Def
    {
        public DevelopmentalStage developmentalStage = DevelopmentalStage.Adult;
        public Type workerClass = typeof(LifeStageWorker);
        private LifeStageWorker worker;

        public LifeStageWorker Worker => worker ??= (LifeStageWorker)Activator.CreateInstance(workerClass);
    }

    public class LifeStageWorker
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public virtual void Notify_LifeStageStarted(Pawn pawn, LifeStageDef previousLifeStage)
        {
        }
    }

    [Flags]
    public enum DevelopmentalStage
    {
        None = 0,
        Newborn = 1,
        Baby = 2,
        Child = 4,
        Adult = 8
    }

    public class PawnKindDef : Def
    {
        public ThingDef race;
        public FactionDef defaultFactionType;
    }

    public class BodyDef : Def
    {
        public BodyPartRecord corePart;
        private List<BodyPartRecord> allParts;

        public List<BodyPartRecord> AllParts
        {
            get
            {
                if (allParts == null)
                {
                    allParts = new List<BodyPartRecord>();
                    void Walk(BodyPartRecord part, BodyPartRecord parent)
                    {
                        part.parent = parent;
                        part.body = this;
                        allParts.Add(part);
                        foreach (BodyPartRecord child in part.parts)
                        {
                            Walk(child, part);
                        }
                    }
                    Walk(corePart, null);
                }
                return allParts;
            }
        }
    }

    public enum BodyPartDepth
    {
        Undefined,
        Inside,
        Outside
    }

    public enum BodyPartHeight
    {
        Undefined,
        Bottom,
        Middle,
        Top
    }

    public class BodyPartRecord
    {
        public BodyDef body;
        public BodyPartDef def;
        public string customLabel;
        public BodyPartDepth depth = BodyPartDepth.Outside;
        public BodyPartHeight height;
        public List<BodyPartGroupDef> groups = new();
        public List<BodyPartRecord> parts = new();
        public BodyPartRecord parent;

        public string Label => customLabel ?? def.label;

        public override string ToString() => Label;
    }

    public class BodyPartDef : Def
    {
        public int hitPoints = 10;

        /// <summary>
        /// No rounding here, and only the race's base health scale applies, whereas the game rounds
        /// up to a whole number using the pawn's overall health scale.
        /// </summary>
        public float GetMaxHealth(Pawn pawn) => hitPoints * pawn.RaceProps.baseHealthScale;
    }

    public class BodyPartGroupDef : Def
    {
    }

    public class ApparelLayerDef : Def
    {
    }

    public class DamageDef : Def
    {
        public HediffDef hediff;
        public int defaultDamage = 10;
        public float defaultArmorPenetration;
    }

    public class SoundDef : Def
    {
    }

    public class FleckDef : Def
    {
        public GraphicData graphicData;
    }

    public class LetterDef : Def
    {
    }

    public class MessageTypeDef : Def
    {
    }

    public class MentalStateDef : Def
    {
    }

    public class MutantDef : Def
    {
    }

    public class HeadTypeDef : Def
    {
        public string graphicPath;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Graphic GetGraphic(Pawn pawn, Color color)
        {
            // Looks the graphic up afresh on every call, always with the Cutout shader, where the
            // game keeps a graphic per color and can pick a skin shader for the pawn.
            return GraphicDatabase.Get<Graphic_Multi>(graphicPath, ShaderDatabase.Cutout, Vector2.one, color);
        }
    }

    public class RecipeDef : Def
    {
        public Type workerClass = typeof(RecipeWorker);
        public HediffDef addsHediff;
        public List<BodyPartDef> appliedOnFixedBodyParts = new();
        public List<string> incompatibleWithHediffTags;
        private RecipeWorker worker;

        public RecipeWorker Worker
        {
            get
            {
                if (worker == null)
                {
                    worker = (RecipeWorker)Activator.CreateInstance(workerClass);
                    worker.recipe = this;
                }
                return worker;
            }
        }

        public bool CompatibleWithHediff(HediffDef hediffDef)
        {
            return incompatibleWithHediffTags == null || hediffDef.tags == null || !incompatibleWithHediffTags.Intersect(hediffDef.tags).Any();
        }
    }
}
