// Stand-in for the game: incidents, letters' targets, drop pods, skyfallers, lords, quests, thing sets and surgery.
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using RimWorld.QuestGen;
using Verse;
using Verse.AI.Group;

namespace RimWorld
{
    public class IncidentDef : Def
    {
        public Type workerClass = typeof(IncidentWorker);
        public string letterLabel;
        public string letterText;
        private IncidentWorker worker;

        public IncidentWorker Worker
        {
            get
            {
                if (worker == null)
                {
                    worker = (IncidentWorker)Activator.CreateInstance(workerClass);
                    worker.def = this;
                }
                return worker;
            }
        }
    }

    public class IncidentParms
    {
        public IIncidentTarget target;
        public float points = -1f;
        public bool forced;
        public IntVec3? infestationLocOverride;
    }

    public class IncidentWorker
    {
        public IncidentDef def;

        public bool TryExecute(IncidentParms parms) => TryExecuteWorker(parms);

        protected virtual bool TryExecuteWorker(IncidentParms parms) => false;

        /// <summary>
        /// Passes label and text on unchanged, ignoring parms and textArgs; the game fills the text
        /// in from textArgs.
        /// </summary>
        protected void SendStandardLetter(TaggedString baseLetterLabel, TaggedString baseLetterText, LetterDef baseLetterDef, IncidentParms parms, LookTargets lookTargets, params NamedArgument[] textArgs)
        {
            Find.LetterStack.ReceiveLetter(baseLetterLabel, baseLetterText, baseLetterDef, lookTargets);
        }
    }

    public class IncidentWorker_MeteoriteImpact : IncidentWorker
    {
        /// <summary>
        /// Lands the meteorite near the map center and always succeeds; the game searches for a
        /// suitable cell and returns false when it finds none.
        /// </summary>
        protected override bool TryExecuteWorker(IncidentParms parms)
        {
            var map = (Map)parms.target;
            IntVec3 cell = CellFinder.RandomClosewalkCellNear(map.Center, map, 5);
            List<Thing> contents = GenerateMeteorContents(parms);
            var skyfaller = new Skyfaller { def = new ThingDef { defName = "MeteoriteIncoming", label = "meteorite", tickerType = TickerType.Normal } };
            skyfaller.contents.AddRange(contents);
            GenSpawn.Spawn(skyfaller, cell, map);
            Find.LetterStack.ReceiveLetter(MakeLetter(skyfaller, contents));
            return true;
        }

        protected virtual List<Thing> GenerateMeteorContents(IncidentParms parms) => new List<Thing>();

        protected virtual Letter MakeLetter(Skyfaller meteorite, List<Thing> contents) => null;
    }

    public class Skyfaller : ThingWithComps
    {
        public List<Thing> contents = new();
        public int ticksToImpact = 60;

        public override void Tick()
        {
            if (--ticksToImpact <= 0)
            {
                Map map = Map;
                IntVec3 cell = Position;
                Destroy();
                foreach (Thing thing in contents)
                {
                    GenPlace.TryPlaceThing(thing, cell, map, ThingPlaceMode.Near);
                }
            }
        }
    }

    public class GroundSpawner : ThingWithComps
    {
        public int secondarySpawnTick = 300;

        public override void Tick()
        {
            if (--secondarySpawnTick <= 0)
            {
                Map map = Map;
                IntVec3 loc = Position;
                Destroy();
                Spawn(map, loc);
            }
        }

        protected virtual void Spawn(Map map, IntVec3 loc)
        {
        }
    }

    public static class DropCellFinder
    {
        public static bool TryFindRaidDropCenterClose(out IntVec3 spot, Map map, bool canRoofPunch = true, bool allowIndoors = true, bool closeWalk = true, int maxRadius = -1)
        {
            Pawn colonist = map.mapPawns.SpawnedPawnsInFaction(Faction.OfPlayer).FirstOrDefault();
            spot = colonist != null ? CellFinder.RandomClosewalkCellNear(colonist.Position, map, 5) : IntVec3.Invalid;
            return colonist != null;
        }

        /// <summary>
        /// Returns a fixed cell (1,0,1) here; the game picks a cell far from the colony.
        /// </summary>
        public static IntVec3 FindRaidDropCenterDistant(Map map, bool allowRoofed = false) => new IntVec3(1, 0, 1);
    }

    public static class DropPodUtility
    {
        /// <summary>
        /// openDelay is used here as the pod's fall time, and forbid, faction and the roof flags
        /// are ignored; the game's pods open openDelay ticks after landing.
        /// </summary>
        public static void DropThingsNear(IntVec3 dropCenter, Map map, IEnumerable<Thing> things, int openDelay = 110, bool canInstaDropDuringInit = false, bool leaveSlag = false, bool canRoofPunch = true, bool forbid = true, bool allowFogged = true, bool canTransfer = false, Faction faction = null)
        {
            foreach (Thing thing in things)
            {
                var pod = new Skyfaller { def = new ThingDef { defName = "DropPodIncoming", label = "drop pod", tickerType = TickerType.Normal }, ticksToImpact = openDelay };
                pod.contents.Add(thing);
                GenSpawn.Spawn(pod, CellFinder.RandomClosewalkCellNear(dropCenter, map, 2), map);
            }
        }
    }

    public static class HealthUtility
    {
        public static void DamageUntilDowned(Pawn p, bool allowBleedingWounds = true, DamageDef damage = null, ThingDef sourceDef = null, BodyPartGroupDef bodyGroupDef = null)
        {
            for (int i = 0; i < 300 && !p.Downed && !p.Dead; i++)
            {
                BodyPartRecord part = p.health.hediffSet.GetNotMissingParts().Where(x => x.depth == BodyPartDepth.Outside && x != p.RaceProps.body.corePart && x.def != BodyPartDefOf.Head && !x.parts.Any(c => c.def == BodyPartDefOf.Head)).RandomElement();
                p.TakeDamage(new DamageInfo(damage ?? DamageDefOf.Cut, 5f, 0f, -1f, null, part));
            }
        }
    }

    public class LordJob
    {
    }

    public class LordJob_AssaultColony : LordJob
    {
        public Faction assaulterFaction;

        public LordJob_AssaultColony(Faction assaulterFaction, bool canKidnap = true, bool canTimeoutOrFlee = true, bool sappers = false, bool useAvoidGridSmart = false, bool canSteal = true)
        {
            this.assaulterFaction = assaulterFaction;
        }
    }

    public class ThingSetMakerDef : Def
    {
        public ThingSetMaker root;
    }

    public class ThingSetMakerParams
    {
        public ThingFilter filter;
        public IntRange? countRange;
    }

    public class ThingFilter
    {
        public List<ThingDef> thingDefs = new();
    }

    public abstract class ThingSetMaker
    {
        public ThingSetMakerParams fixedParams;

        public List<Thing> Generate()
        {
            var things = new List<Thing>();
            Generate(fixedParams ?? new ThingSetMakerParams(), things);
            return things;
        }

        protected abstract void Generate(ThingSetMakerParams parms, List<Thing> outThings);
    }

    public class ThingSetMaker_StackCount : ThingSetMaker
    {
        protected override void Generate(ThingSetMakerParams parms, List<Thing> outThings)
        {
            Thing thing = ThingMaker.MakeThing(parms.filter.thingDefs.RandomElement());
            thing.stackCount = (parms.countRange ?? new IntRange(1, 1)).RandomInRange;
            outThings.Add(thing);
        }
    }

    public class ThingSetMaker_Pawn : ThingSetMaker
    {
        public PawnKindDef pawnKind;

        protected override void Generate(ThingSetMakerParams parms, List<Thing> outThings)
        {
            outThings.Add(PawnGenerator.GeneratePawn(pawnKind));
        }
    }

    public class QuestScriptDef : Def
    {
        public QuestNode root;
    }

    public class Quest
    {
        public QuestScriptDef root;
        public List<Pawn> pawns = new();
    }

    public class QuestManager
    {
        public List<Quest> QuestsListForReading = new();

        public void Add(Quest quest)
        {
            QuestsListForReading.Add(quest);
        }
    }

    public class Bill
    {
    }

    public class RecipeWorker
    {
        public RecipeDef recipe;

        public virtual bool AvailableOnNow(Thing thing, BodyPartRecord part = null) => true;

        public virtual IEnumerable<BodyPartRecord> GetPartsToApplyOn(Pawn pawn, RecipeDef recipe)
        {
            yield break;
        }

        public virtual void ApplyOnPawn(Pawn pawn, BodyPartRecord part, Pawn billDoer, List<Thing> ingredients, Bill bill)
        {
        }
    }

    public class Recipe_Surgery : RecipeWorker
    {
        /// <summary>
        /// Rolls only the surgeon's success chance stat and does nothing further on failure; the
        /// game's check also harms the patient when surgery fails.
        /// </summary>
        protected bool CheckSurgeryFail(Pawn surgeon, Pawn patient, List<Thing> ingredients, BodyPartRecord part, Bill bill)
        {
            return !Rand.Chance(surgeon.GetStatValue(StatDefOf.MedicalSurgerySuccessChance));
        }
    }

    public static class MedicalRecipesUtility
    {
        public static IEnumerable<BodyPartRecord> GetFixedPartsToApplyOn(RecipeDef recipe, Pawn pawn, Func<BodyPartRecord, bool> validator = null)
        {
            return pawn.RaceProps.body.AllParts.Where(p => recipe.appliedOnFixedBodyParts.Contains(p.def) && (validator == null || validator(p)));
        }
    }
}

namespace Verse.AI.Group
{
    public class Lord
    {
        public Faction faction;
        public LordJob LordJob;
        public List<Pawn> ownedPawns = new();
    }

    public class LordManager
    {
        public List<Lord> lords = new();
    }

    public static class LordMaker
    {
        public static Lord MakeNewLord(Faction faction, LordJob lordJob, Map map, IEnumerable<Pawn> startingPawns = null)
        {
            var lord = new Lord { faction = faction, LordJob = lordJob };
            lord.ownedPawns.AddRange(startingPawns ?? new Pawn[0]);
            map.lordManager.lords.Add(lord);
            return lord;
        }
    }
}

namespace RimWorld.QuestGen
{
    public class Slate
    {
        private readonly Dictionary<string, object> vars = new();

        public void Set<T>(string name, T var, bool isAbsoluteName = false)
        {
            vars[name] = var;
        }

        public bool TryGet<T>(string name, out T var, bool isAbsoluteName = false)
        {
            if (vars.TryGetValue(name, out object obj) && obj is T t)
            {
                var = t;
                return true;
            }
            var = default;
            return false;
        }

        public T Get<T>(string name, T defaultValue = default, bool isAbsoluteName = false) => TryGet(name, out T var) ? var : defaultValue;
    }

    public static class QuestGen
    {
        public static Slate slate;
        public static Quest quest;

        public static Quest Generate(QuestScriptDef root, Slate initialVars)
        {
            slate = initialVars;
            quest = new Quest { root = root };
            root.root.Run();
            return quest;
        }
    }

    public abstract class QuestNode
    {
        public void Run()
        {
            RunInt();
        }

        protected abstract void RunInt();
    }

    public class QuestNode_Root_WandererJoin_WalkIn : QuestNode
    {
        public virtual Pawn GeneratePawn() => PawnGenerator.GeneratePawn(PawnKindDefOf.AncientSoldier);

        protected override void RunInt()
        {
            Pawn pawn = GeneratePawn();
            QuestGen.slate.Set("joiner", pawn);
            QuestGen.quest.pawns.Add(pawn);
        }
    }
}
