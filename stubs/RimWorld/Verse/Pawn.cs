// Stand-in for the game: the pawn and its trackers, each doing its work in the plainest way.
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse;
using RimWorld.Planet;
using UnityEngine;
using Verse.AI;

namespace Verse
{
    public enum Gender
    {
        None,
        Male,
        Female
    }

    public class Pawn : ThingWithComps, IAttackTarget
    {
        public PawnKindDef kindDef;
        public Gender gender;
        public string name;
        public Pawn_StoryTracker story;
        public Pawn_GeneTracker genes;
        public Pawn_HealthTracker health;
        public Pawn_AgeTracker ageTracker;
        public Pawn_NeedsTracker needs;
        public Pawn_ApparelTracker apparel;
        public Pawn_AbilityTracker abilities;
        public Pawn_RecordsTracker records;
        public Pawn_MindState mindState;
        public Pawn_StanceTracker stances;
        public Pawn_DraftController drafter;
        public Pawn_GuestTracker guest;
        public Pawn_MutantTracker mutant;
        public Pawn_EquipmentTracker equipment;
        public Pawn_DrawTracker drawer;
        public List<string> questTags;
        public bool asleep;
        private Corpse corpse;

        public Pawn_DrawTracker Drawer => drawer ??= new Pawn_DrawTracker(this);

        public RaceProperties RaceProps => def.race;

        public bool Dead => health.Dead;

        public bool Downed => health.Downed;

        public Corpse Corpse => corpse;

        public bool InMentalState => mindState?.mentalStateHandler.InMentalState == true;

        public bool Drafted => drafter != null && drafter.Drafted;

        public DevelopmentalStage DevelopmentalStage => ageTracker?.CurLifeStage.developmentalStage ?? DevelopmentalStage.Adult;

        public bool IsMutant => mutant != null;

        public bool IsGhoul => mutant?.Def == MutantDefOf.Ghoul;

        public Faction HostFaction => guest?.HostFaction;

        public bool IsPrisonerOfColony => guest != null && guest.IsPrisoner && guest.HostFaction == Faction.OfPlayer;

        public bool IsSlaveOfColony => guest != null && guest.IsSlave && guest.HostFaction == Faction.OfPlayer;

        public bool IsColonist => Faction != null && Faction.IsPlayer && RaceProps.Humanlike && !IsSlaveOfColony && !IsMutant;

        public override string Label => name ?? kindDef?.label ?? def.label;

        public override string LabelShort => Label;

        public Thing Thing => this;

        public override Map MapHeld => Spawned ? Map : corpse?.Map;

        public override IntVec3 PositionHeld => Spawned ? Position : corpse?.Position ?? Position;

        public override void Tick()
        {
            base.Tick();
            health.HealthTick();
            if (Dead)
            {
                return;
            }
            ageTracker?.AgeTick();
            genes?.GenesTick();
            stances?.stunner.StunTick();
            equipment?.Primary?.TryGetComp<CompEquippable>()?.PrimaryVerb.VerbTick();
        }

        /// <summary>
        /// Damage here skips armor and damage workers. It goes to the hit part, or else a random
        /// outside part, and is capped at that part's health. A part brought to zero is removed
        /// unless it is the core part. This is much simpler than RimWorld's injury handling.
        /// </summary>
        protected override void ApplyDamage(DamageInfo dinfo, DamageWorker.DamageResult result)
        {
            if (Dead)
            {
                return;
            }
            if (dinfo.Def == DamageDefOf.Stun)
            {
                stances?.stunner.StunFor((int)(dinfo.Amount * 30f), dinfo.Instigator);
            }
            if (dinfo.Def.hediff != null)
            {
                List<BodyPartRecord> parts = health.hediffSet.GetNotMissingParts().Where(p => p.depth == BodyPartDepth.Outside).ToList();
                BodyPartRecord part = dinfo.HitPart != null && !health.hediffSet.PartIsMissing(dinfo.HitPart) ? dinfo.HitPart : parts.RandomElement();
                float partHealth = health.hediffSet.GetPartHealth(part);
                float dealt = Math.Min(dinfo.Amount, partHealth);
                result.totalDamageDealt = dealt;
                if (dealt >= partHealth && part != RaceProps.body.corePart)
                {
                    health.AddHediff(HediffDefOf.MissingBodyPart, part, dinfo, result);
                }
                else if (dealt > 0f)
                {
                    Hediff injury = HediffMaker.MakeHediff(dinfo.Def.hediff, this, part);
                    injury.Severity = dealt;
                    health.AddHediff(injury, part, dinfo, result);
                }
            }
            foreach (Hediff hediff in health.hediffSet.hediffs.ToList())
            {
                hediff.Notify_PawnPostApplyDamage(dinfo, result.totalDamageDealt);
            }
        }

        public void Kill(DamageInfo? dinfo, Hediff exactCulprit = null)
        {
            if (Dead)
            {
                return;
            }
            Map map = Map;
            IntVec3 position = Position;
            health.SetDead();
            if (map != null)
            {
                DeSpawn();
                corpse = (Corpse)ThingMaker.MakeThing(Corpse.CorpseDef);
                corpse.InnerPawn = this;
                GenSpawn.Spawn(corpse, position, map);
            }
            foreach (Hediff hediff in health.hediffSet.hediffs.ToList())
            {
                hediff.Notify_PawnDied(dinfo, exactCulprit);
            }
        }

        /// <summary>
        /// Yields here are fixed multiples of body size and efficiency. RimWorld uses the meat and
        /// leather amount stats instead.
        /// </summary>
        public override IEnumerable<Thing> ButcherProducts(Pawn butcher, float efficiency)
        {
            if (RaceProps.meatDef != null)
            {
                Thing meat = ThingMaker.MakeThing(RaceProps.meatDef);
                meat.stackCount = (int)(70f * def.bodySize * efficiency);
                yield return meat;
            }
            if (RaceProps.leatherDef != null)
            {
                Thing leather = ThingMaker.MakeThing(RaceProps.leatherDef);
                leather.stackCount = (int)(40f * def.bodySize * efficiency);
                yield return leather;
            }
        }

        /// <summary>
        /// Only the kind, gender, age, story, genes and health are saved here. Name, faction, needs
        /// and the other trackers are not.
        /// </summary>
        public override void ExposeData()
        {
            base.ExposeData();
            Scribe_Defs.Look(ref kindDef, "kindDef");
            Scribe_Values.Look(ref gender, "gender");
            Scribe_Deep.Look(ref ageTracker, "ageTracker", this);
            Scribe_Deep.Look(ref story, "story", this);
            Scribe_Deep.Look(ref genes, "genes", this);
            health.ExposeData();
        }
    }

    public class Corpse : ThingWithComps
    {
        public Pawn InnerPawn;

        /// <summary>
        /// This stub finds or makes one shared Corpse def on demand, while RimWorld gives each race
        /// its own corpse def.
        /// </summary>
        public static ThingDef CorpseDef => DefDatabase<ThingDef>.GetNamedSilentFail("Corpse") ?? NewCorpseDef();

        private static ThingDef NewCorpseDef()
        {
            var def = new ThingDef { defName = "Corpse", label = "corpse", thingClass = typeof(Corpse), tickerType = TickerType.Normal };
            def.comps.Add(new CompProperties_Rottable());
            DefDatabase<ThingDef>.Add(def);
            return def;
        }
    }

    public class Pawn_AgeTracker : IExposable
    {
        private readonly Pawn pawn;
        private long ageBiologicalTicks;
        private LifeStageDef curLifeStage;

        public Pawn_AgeTracker(Pawn pawn)
        {
            this.pawn = pawn;
        }

        public long AgeBiologicalTicks
        {
            get => ageBiologicalTicks;
            set
            {
                ageBiologicalTicks = value;
                RecalculateLifeStage();
            }
        }

        public float AgeBiologicalYearsFloat => ageBiologicalTicks / 3600000f;

        public LifeStageDef CurLifeStage => curLifeStage ??= StageFor(AgeBiologicalYearsFloat);

        public bool Adult => CurLifeStage.developmentalStage == DevelopmentalStage.Adult;

        private LifeStageDef StageFor(float years) => pawn.RaceProps.lifeStageAges.Last(a => a.minAge <= years || a == pawn.RaceProps.lifeStageAges[0]).def;

        public void AgeTick()
        {
            ageBiologicalTicks++;
            if (ageBiologicalTicks % 60000 == 0)
            {
                RecalculateLifeStage();
            }
        }

        private void RecalculateLifeStage()
        {
            LifeStageDef previous = curLifeStage;
            curLifeStage = StageFor(AgeBiologicalYearsFloat);
            if (previous != curLifeStage)
            {
                curLifeStage.Worker.Notify_LifeStageStarted(pawn, previous);
            }
        }

        public void ExposeData()
        {
            Scribe_Values.Look(ref ageBiologicalTicks, "ageBiologicalTicks");
        }
    }

    public class Pawn_DrawTracker
    {
        public PawnRenderer renderer;

        public Pawn_DrawTracker(Pawn pawn)
        {
            renderer = new PawnRenderer(pawn);
        }
    }

    public class Pawn_EquipmentTracker
    {
        public ThingWithComps Primary;
    }

    public class Pawn_DraftController
    {
        public bool Drafted;
    }

    public class Pawn_MutantTracker
    {
        public MutantDef Def;
    }

    public class Pawn_StanceTracker
    {
        public StunHandler stunner = new();
    }

    public class StunHandler
    {
        private int stunTicksLeft;

        public bool Stunned => stunTicksLeft > 0;

        /// <summary>
        /// byThing and addBattleLog are ignored in this stub. In RimWorld the call can also add a
        /// battle log entry.
        /// </summary>
        public void StunFor(int ticks, Thing byThing, bool addBattleLog = true)
        {
            stunTicksLeft = Math.Max(stunTicksLeft, ticks);
        }

        public void StunTick()
        {
            if (stunTicksLeft > 0)
            {
                stunTicksLeft--;
            }
        }
    }

    public class Pawn_NeedsTracker
    {
        public Need_Food food;
        public Need_Mood mood;
    }

    public class Need
    {
        private float curLevelInt;

        public virtual float MaxLevel => 1f;

        public float CurLevel
        {
            get => curLevelInt;
            set => curLevelInt = Math.Min(Math.Max(value, 0f), MaxLevel);
        }

        public float CurLevelPercentage => CurLevel / MaxLevel;
    }

    public class Need_Food : Need
    {
    }
}

namespace Verse.AI
{
    public interface IAttackTarget
    {
        Thing Thing { get; }
    }

    public interface IAttackTargetSearcher
    {
        Thing Thing { get; }

        Verb CurrentEffectiveVerb { get; }

        LocalTargetInfo LastAttackedTarget { get; }

        int LastAttackTargetTick { get; }
    }

    [Flags]
    public enum TargetScanFlags
    {
        None = 0,
        NeedLOSToPawns = 1,
        NeedThreat = 64,
        NeedAutoTargetable = 4096
    }

    public class Pawn_MindState
    {
        public MentalStateHandler mentalStateHandler = new();
    }

    public class MentalStateHandler
    {
        public MentalStateDef CurStateDef;

        public bool InMentalState => CurStateDef != null;

        /// <summary>
        /// This stub always succeeds without checking whether the state can start. RimWorld can
        /// refuse a mental state and return false.
        /// </summary>
        public bool TryStartMentalState(MentalStateDef stateDef, string reason = null, bool forced = false)
        {
            CurStateDef = stateDef;
            return true;
        }
    }

    public static class AttackTargetFinder
    {
        /// <summary>
        /// flags and minDistance are ignored here. Only hostile spawned pawns within the verb's
        /// range count, nearest first, with no line-of-sight check. RimWorld applies the scan
        /// flags.
        /// </summary>
        public static IAttackTarget BestShootTargetFromCurrentPosition(IAttackTargetSearcher searcher, TargetScanFlags flags, Predicate<Thing> validator = null, float minDistance = 0f, float maxDistance = 9999f)
        {
            Thing me = searcher.Thing;
            float range = Math.Min(maxDistance, searcher.CurrentEffectiveVerb.verbProps.range);
            return me.Map.mapPawns.AllPawnsSpawned
                .Where(p => p != me && !p.Dead && p.Faction != null && p.Faction.HostileTo(me.Faction) && p.Position.DistanceTo(me.Position) <= range && (validator == null || validator(p)))
                .OrderBy(p => p.Position.DistanceTo(me.Position))
                .FirstOrDefault();
        }
    }
}
