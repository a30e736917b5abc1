// Stand-in for the game: hediffs, their comps, the hediff set and the health tracker, kept plain.
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;

namespace Verse
{
    /// <summary>
    /// Hediffs are built by HediffMaker, which creates the def's hediffClass and runs PostMake to
    /// set the starting severity and build comps from the def's comp properties. Pawn_HealthTracker
    /// then adds them to the HediffSet, ticks them and removes those whose ShouldRemove turns true,
    /// passing each event on to the comps. Severity stays clamped between the def's minSeverity and
    /// maxSeverity. HediffSet answers part queries by walking BodyPartRecord parents, so one
    /// missing-part hediff covers every descendant part.
    /// </summary>
    public class HediffDef : Def
    {
        public Type hediffClass = typeof(Hediff);
        public List<HediffCompProperties> comps;
        public float initialSeverity = 0.5f;
        public float minSeverity;
        public float maxSeverity = float.MaxValue;
        public bool countsAsAddedPartOrImplant;
        public ThingDef spawnThingOnRemoved;
        public List<string> tags;
        public float painPerSeverity = 0.0125f;

        public T CompProps<T>() where T : HediffCompProperties => comps?.OfType<T>().FirstOrDefault();

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string PrettyTextForPart(BodyPartRecord bodyPart)
        {
            return label + " (" + bodyPart.Label + ")";
        }
    }

    public class HediffCompProperties
    {
        public Type compClass = typeof(HediffComp);
    }

    public class Hediff : IExposable
    {
        public HediffDef def;
        public Pawn pawn;
        public int ageTicks;
        protected float severityInt;
        private BodyPartRecord part;

        public BodyPartRecord Part
        {
            get => part;
            set => part = value;
        }

        public virtual float Severity
        {
            get => severityInt;
            set => severityInt = Math.Min(Math.Max(value, def.minSeverity), def.maxSeverity);
        }

        public virtual string LabelBase => def.label;

        public virtual string Label => LabelBase;

        public virtual bool ShouldRemove => Severity <= 0f;

        public virtual float PainOffset => Severity * def.painPerSeverity;

        public virtual void PostMake()
        {
            Severity = Math.Max(def.initialSeverity, def.minSeverity);
        }

        public virtual void PostAdd(DamageInfo? dinfo)
        {
        }

        public virtual void PostRemoved()
        {
        }

        public virtual void Tick()
        {
            ageTicks++;
        }

        public virtual void Notify_PawnPostApplyDamage(DamageInfo dinfo, float totalDamageDealt)
        {
        }

        public virtual void Notify_PawnDied(DamageInfo? dinfo, Hediff culprit = null)
        {
        }

        public virtual void ExposeData()
        {
            Scribe_Defs.Look(ref def, "def");
            Scribe_Values.Look(ref ageTicks, "ageTicks");
            Scribe_Values.Look(ref severityInt, "severity");
        }

        public override string ToString() => Label;
    }

    public class HediffWithComps : Hediff
    {
        public List<HediffComp> comps = new();

        public T GetComp<T>() where T : HediffComp => comps.OfType<T>().FirstOrDefault();

        public override bool ShouldRemove => comps.Any(c => c.CompShouldRemove) || base.ShouldRemove;

        public void InitializeComps()
        {
            comps.Clear();
            foreach (HediffCompProperties props in def.comps ?? new List<HediffCompProperties>())
            {
                var comp = (HediffComp)Activator.CreateInstance(props.compClass);
                comp.props = props;
                comp.parent = this;
                comps.Add(comp);
            }
        }

        public override void PostMake()
        {
            base.PostMake();
            InitializeComps();
            foreach (HediffComp comp in comps.ToList())
            {
                comp.CompPostMake();
            }
        }

        public override void PostAdd(DamageInfo? dinfo)
        {
            base.PostAdd(dinfo);
            foreach (HediffComp comp in comps.ToList())
            {
                comp.CompPostPostAdd(dinfo);
            }
        }

        public override void PostRemoved()
        {
            base.PostRemoved();
            foreach (HediffComp comp in comps.ToList())
            {
                comp.CompPostPostRemoved();
            }
        }

        public override void Tick()
        {
            base.Tick();
            float severityAdjustment = 0f;
            foreach (HediffComp comp in comps.ToList())
            {
                comp.CompPostTick(ref severityAdjustment);
            }
            if (severityAdjustment != 0f)
            {
                Severity += severityAdjustment;
            }
        }

        public override void Notify_PawnPostApplyDamage(DamageInfo dinfo, float totalDamageDealt)
        {
            foreach (HediffComp comp in comps.ToList())
            {
                comp.Notify_PawnPostApplyDamage(dinfo, totalDamageDealt);
            }
        }

        public override void Notify_PawnDied(DamageInfo? dinfo, Hediff culprit = null)
        {
            foreach (HediffComp comp in comps.ToList())
            {
                comp.Notify_PawnDied(dinfo, culprit);
            }
        }

        public override void ExposeData()
        {
            base.ExposeData();
            if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                InitializeComps();
            }
            foreach (HediffComp comp in comps)
            {
                comp.CompExposeData();
            }
        }

        public string TipStringExtra => string.Join("\n", comps.Select(c => c.CompTipStringExtra).Where(s => s != null));
    }

    public class HediffComp
    {
        public HediffWithComps parent;
        public HediffCompProperties props;

        public Pawn Pawn => parent.pawn;

        public HediffDef Def => parent.def;

        public virtual bool CompShouldRemove => false;

        public virtual string CompTipStringExtra => null;

        public virtual void CompPostMake()
        {
        }

        public virtual void CompPostTick(ref float severityAdjustment)
        {
        }

        public virtual void CompPostPostRemoved()
        {
        }

        public virtual void CompPostPostAdd(DamageInfo? dinfo)
        {
        }

        public virtual void CompExposeData()
        {
        }

        public virtual void Notify_PawnPostApplyDamage(DamageInfo dinfo, float totalDamageDealt)
        {
        }

        public virtual void Notify_PawnDied(DamageInfo? dinfo, Hediff culprit = null)
        {
        }

        public virtual IEnumerable<Gizmo> CompGetGizmos()
        {
            yield break;
        }
    }

    public class HediffCompProperties_Disappears : HediffCompProperties
    {
        public int disappearsAfterTicks = 60000;

        public HediffCompProperties_Disappears()
        {
            compClass = typeof(HediffComp_Disappears);
        }
    }

    public class HediffComp_Disappears : HediffComp
    {
        public int ticksToDisappear;

        public override bool CompShouldRemove => ticksToDisappear <= 0;

        public override void CompPostMake()
        {
            ticksToDisappear = (props as HediffCompProperties_Disappears)?.disappearsAfterTicks ?? 60000;
        }

        public override void CompPostTick(ref float severityAdjustment)
        {
            ticksToDisappear--;
        }
    }

    public class HediffComp_Link : HediffComp
    {
        public Thing other;
        public bool drawConnection;

        public Pawn OtherPawn => other as Pawn;
    }

    public class HediffComp_TendDuration : HediffComp
    {
        public int tendTicksLeft = -1;

        public override bool CompShouldRemove => tendTicksLeft == 0;

        public override void CompPostTick(ref float severityAdjustment)
        {
            if (tendTicksLeft > 0)
            {
                tendTicksLeft--;
            }
        }
    }

    public class HediffComp_Immunizable : HediffComp
    {
        public bool FullyImmune => Pawn.health.immunity.GetImmunity(Def) >= 1f;
    }

    public class HediffComp_Invisibility : HediffComp
    {
    }

    public class Hediff_Injury : HediffWithComps
    {
        public override float PainOffset => this.IsPermanent() && GetComp<HediffComp_GetsPermanent>().painCategory == PainCategory.Painless ? 0f : base.PainOffset;

        public void Heal(float amount)
        {
            Severity -= amount;
        }
    }

    public class Hediff_MissingPart : HediffWithComps
    {
        public override bool ShouldRemove => false;
    }

    public class Hediff_AddedPart : HediffWithComps
    {
        public override bool ShouldRemove => false;
    }

    public static class HediffMaker
    {
        public static Hediff MakeHediff(HediffDef def, Pawn pawn, BodyPartRecord partRecord = null)
        {
            var hediff = (Hediff)Activator.CreateInstance(def.hediffClass);
            hediff.def = def;
            hediff.pawn = pawn;
            hediff.Part = partRecord;
            hediff.PostMake();
            return hediff;
        }
    }

    public static class HediffUtility
    {
        public static T TryGetComp<T>(this Hediff hd) where T : HediffComp => (hd as HediffWithComps)?.GetComp<T>();

        public static bool IsPermanent(this Hediff hd) => hd.TryGetComp<HediffComp_GetsPermanent>()?.IsPermanent == true;
    }

    public struct DamageInfo
    {
        private DamageDef def;
        private float amount;
        private Thing instigator;
        private BodyPartRecord hitPart;
        private ThingDef weapon;

        public DamageInfo(DamageDef def, float amount, float armorPenetration = 0f, float angle = -1f, Thing instigator = null, BodyPartRecord hitPart = null, ThingDef weapon = null)
        {
            this.def = def;
            this.amount = amount;
            this.instigator = instigator;
            this.hitPart = hitPart;
            this.weapon = weapon;
        }

        public DamageDef Def => def;
        public float Amount => amount;
        public Thing Instigator => instigator;
        public BodyPartRecord HitPart => hitPart;
        public ThingDef Weapon => weapon;
    }

    public class DamageWorker
    {
        public class DamageResult
        {
            public float totalDamageDealt;
            public List<Hediff> hediffs = new();
        }
    }

    public class Pawn_HealthTracker : IExposable
    {
        public Pawn pawn;
        public HediffSet hediffSet;
        public PawnCapacitiesHandler capacities;
        public ImmunityHandler immunity;
        private bool dead;

        public Pawn_HealthTracker(Pawn pawn)
        {
            this.pawn = pawn;
            hediffSet = new HediffSet(pawn);
            capacities = new PawnCapacitiesHandler(pawn);
            immunity = new ImmunityHandler(pawn);
        }

        public bool Dead => dead;

        public float PainTotal => hediffSet.hediffs.Sum(h => h.PainOffset);

        /// <summary>
        /// The threshold is a fixed 0.8 in this stub, unlike the game, which compares the pain
        /// total against the pawn's pain shock threshold stat.
        /// </summary>
        public bool InPainShock => PainTotal >= 0.8f;

        /// <summary>
        /// This stub works the downed state out again on every read from pain shock, consciousness
        /// and remaining legs, unlike the game, which returns a state stored by its health state
        /// check.
        /// </summary>
        public bool Downed => !dead && (InPainShock || !capacities.CanBeAwake || hediffSet.GetNotMissingParts().All(p => !p.groups.Contains(BodyPartGroupDefOf.Legs)));

        public Hediff AddHediff(HediffDef def, BodyPartRecord part = null, DamageInfo? dinfo = null, DamageWorker.DamageResult result = null)
        {
            Hediff hediff = HediffMaker.MakeHediff(def, pawn, part);
            AddHediff(hediff, part, dinfo, result);
            return hediff;
        }

        public void AddHediff(Hediff hediff, BodyPartRecord part = null, DamageInfo? dinfo = null, DamageWorker.DamageResult result = null)
        {
            if (part != null)
            {
                hediff.Part = part;
            }
            hediff.pawn = pawn;
            hediffSet.hediffs.Add(hediff);
            if (hediff is Hediff_MissingPart)
            {
                foreach (Hediff other in hediffSet.hediffs.Where(h => h != hediff && h.Part != null && hediffSet.IsPartOrDescendant(h.Part, hediff.Part)).ToList())
                {
                    hediffSet.hediffs.Remove(other);
                }
            }
            hediff.PostAdd(dinfo);
            result?.hediffs.Add(hediff);
            CheckForStateChange(dinfo, hediff);
        }

        public void RemoveHediff(Hediff hediff)
        {
            if (hediffSet.hediffs.Remove(hediff))
            {
                hediff.PostRemoved();
            }
        }

        public void HealthTick()
        {
            if (dead)
            {
                return;
            }
            foreach (Hediff hediff in hediffSet.hediffs.ToList())
            {
                if (!hediffSet.hediffs.Contains(hediff))
                {
                    continue;
                }
                hediff.Tick();
                if (hediff.ShouldRemove && hediffSet.hediffs.Contains(hediff))
                {
                    RemoveHediff(hediff);
                }
            }
        }

        public void CheckForStateChange(DamageInfo? dinfo, Hediff hediff)
        {
            if (dead)
            {
                return;
            }
            BodyPartRecord core = pawn.RaceProps.body.corePart;
            if (!hediffSet.GetNotMissingParts().Contains(core) || hediffSet.GetPartHealth(core) <= 0f || pawn.RaceProps.body.AllParts.Any(p => p.def == BodyPartDefOf.Head && hediffSet.PartIsMissing(p)))
            {
                pawn.Kill(dinfo, hediff);
            }
        }

        public void SetDead()
        {
            dead = true;
        }

        public void ExposeData()
        {
            Scribe_Collections.Look(ref hediffSet.hediffs, "hediffs", LookMode.Deep);
            if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                foreach (Hediff hediff in hediffSet.hediffs)
                {
                    hediff.pawn = pawn;
                }
            }
        }
    }

    public class PawnCapacitiesHandler
    {
        private readonly Pawn pawn;

        public PawnCapacitiesHandler(Pawn pawn)
        {
            this.pawn = pawn;
        }

        public bool CanBeAwake => !pawn.Dead && pawn.RaceProps.body.AllParts.Where(p => p.def == BodyPartDefOf.Head).All(p => !pawn.health.hediffSet.PartIsMissing(p));
    }

    public class ImmunityRecord
    {
        public HediffDef hediffDef;
        public float immunity;
    }

    public class ImmunityHandler
    {
        public Pawn pawn;
        private readonly List<ImmunityRecord> immunityList = new();

        public ImmunityHandler(Pawn pawn)
        {
            this.pawn = pawn;
        }

        public List<ImmunityRecord> ImmunityListForReading => immunityList;

        public float GetImmunity(HediffDef def) => immunityList.FirstOrDefault(r => r.hediffDef == def)?.immunity ?? 0f;

        public ImmunityRecord TryAddImmunityRecord(HediffDef def)
        {
            ImmunityRecord record = immunityList.FirstOrDefault(r => r.hediffDef == def);
            if (record == null)
            {
                record = new ImmunityRecord { hediffDef = def };
                immunityList.Add(record);
            }
            return record;
        }
    }

    public class HediffSet
    {
        public Pawn pawn;
        public List<Hediff> hediffs = new();

        public HediffSet(Pawn pawn)
        {
            this.pawn = pawn;
        }

        public bool HasHediff(HediffDef def, bool mustBeVisible = false) => GetFirstHediffOfDef(def, mustBeVisible) != null;

        /// <summary>
        /// This stub ignores mustBeVisible, so any hediff of the def matches, unlike the game,
        /// which skips hediffs that are not visible when the flag is true.
        /// </summary>
        public Hediff GetFirstHediffOfDef(HediffDef def, bool mustBeVisible = false) => hediffs.FirstOrDefault(h => h.def == def);

        public BodyPartRecord GetBodyPartRecord(BodyPartDef bodyPart) => pawn.RaceProps.body.AllParts.FirstOrDefault(p => p.def == bodyPart);

        public bool IsPartOrDescendant(BodyPartRecord part, BodyPartRecord ancestor)
        {
            for (BodyPartRecord p = part; p != null; p = p.parent)
            {
                if (p == ancestor)
                {
                    return true;
                }
            }
            return false;
        }

        public bool PartIsMissing(BodyPartRecord part) => hediffs.Any(h => h is Hediff_MissingPart && h.Part != null && IsPartOrDescendant(part, h.Part));

        public IEnumerable<BodyPartRecord> GetNotMissingParts(BodyPartHeight height = BodyPartHeight.Undefined, BodyPartDepth depth = BodyPartDepth.Undefined)
        {
            return pawn.RaceProps.body.AllParts.Where(p => !PartIsMissing(p) && (height == BodyPartHeight.Undefined || p.height == height) && (depth == BodyPartDepth.Undefined || p.depth == depth));
        }

        public bool PartOrAnyAncestorHasDirectlyAddedParts(BodyPartRecord part)
        {
            return hediffs.Any(h => h is Hediff_AddedPart && h.Part != null && IsPartOrDescendant(part, h.Part));
        }

        public float GetPartHealth(BodyPartRecord part)
        {
            if (PartIsMissing(part))
            {
                return 0f;
            }
            float health = part.def.GetMaxHealth(pawn) - hediffs.OfType<Hediff_Injury>().Where(h => h.Part == part).Sum(h => h.Severity);
            return Math.Max(health, 0f);
        }

        public void GetHediffs<T>(ref List<T> resultHediffs, Predicate<T> filter = null) where T : Hediff
        {
            resultHediffs.Clear();
            resultHediffs.AddRange(hediffs.OfType<T>().Where(h => filter == null || filter(h)));
        }

        public T GetFirstHediffMatchingPart<T>(BodyPartRecord part) where T : Hediff => hediffs.OfType<T>().FirstOrDefault(h => h.Part == part);

        public float RegeneratedTotal;

        public void Notify_Regenerated(float amount)
        {
            RegeneratedTotal += amount;
        }
    }
}

namespace Verse
{
    public enum PainCategory
    {
        Painless = 0,
        LowPain = 1,
        MediumPain = 3,
        HighPain = 6
    }

    public class HediffCompProperties_GetsPermanent : HediffCompProperties
    {
        public HediffCompProperties_GetsPermanent()
        {
            compClass = typeof(HediffComp_GetsPermanent);
        }
    }

    public class HediffComp_GetsPermanent : HediffComp
    {
        public PainCategory painCategory = PainCategory.LowPain;

        public bool IsPermanent { get; set; }

        public void SetPainCategory(PainCategory category)
        {
            painCategory = category;
        }
    }
}
