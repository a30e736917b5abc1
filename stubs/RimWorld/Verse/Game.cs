// Stand-in for the game: a game with its map, ticks, messages, targets, random numbers and log.
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse;
using RimWorld.Planet;
using UnityEngine;
using Verse.AI.Group;

namespace Verse
{
    public interface IIncidentTarget
    {
    }

    public class Map : IIncidentTarget
    {
        public IntVec3 Size;
        public ListerThings listerThings = new();
        public MapPawns mapPawns;
        public GlowGrid glowGrid = new();
        public FogGrid fogGrid = new();
        public MapDrawer mapDrawer = new();
        public LordManager lordManager = new();

        public Map(int size = 30)
        {
            Size = new IntVec3(size, 1, size);
            mapPawns = new MapPawns(this);
        }

        public IntVec3 Center => new IntVec3(Size.x / 2, 0, Size.z / 2);

        /// <summary>
        /// Ticks every spawned thing with a Normal ticker once per call by walking listerThings,
        /// where the game runs things through its tick lists.
        /// </summary>
        public void MapTick()
        {
            foreach (Thing thing in listerThings.AllThings.ToList())
            {
                if (thing.Spawned && thing.Map == this && thing.def.tickerType == TickerType.Normal)
                {
                    thing.Tick();
                }
            }
        }
    }

    public class ListerThings
    {
        public List<Thing> AllThings = new();
    }

    public class MapPawns
    {
        private readonly Map map;

        public MapPawns(Map map)
        {
            this.map = map;
        }

        public List<Pawn> AllPawnsSpawned => map.listerThings.AllThings.OfType<Pawn>().ToList();

        public List<Pawn> SpawnedPawnsInFaction(Faction faction) => AllPawnsSpawned.Where(p => p.Faction == faction).ToList();
    }

    public enum PsychGlow
    {
        Dark,
        Lit,
        Overlit
    }

    public class GlowGrid
    {
        public Dictionary<IntVec3, float> glowAt = new();

        public PsychGlow PsychGlowAt(IntVec3 c)
        {
            // A cell without an entry reads as glow 1 and so as Overlit, where the game works glow
            // out from lights and sky.
            float glow = glowAt.TryGetValue(c, out float g) ? g : 1f;
            return glow < 0.3f ? PsychGlow.Dark : glow < 0.9f ? PsychGlow.Lit : PsychGlow.Overlit;
        }
    }

    public class FogGrid
    {
        public HashSet<IntVec3> fogged = new();
    }

    public class MapDrawer
    {
        public int sectionsRegenerated;

        /// <summary>
        /// Returns a new Section on each call that only counts RegenerateAllLayers calls in
        /// sectionsRegenerated, while the game rebuilds real drawing layers.
        /// </summary>
        public Section SectionAt(IntVec3 loc) => new Section { drawer = this };
    }

    public class Section
    {
        public MapDrawer drawer;

        public void RegenerateAllLayers()
        {
            drawer.sectionsRegenerated++;
        }
    }

    public class TickManager
    {
        private int ticksGame;

        public int TicksGame => ticksGame;

        public void DoSingleTick()
        {
            ticksGame++;
            foreach (Map map in Find.Maps)
            {
                map.MapTick();
            }
        }
    }

    public class Game
    {
        public TickManager tickManager = new();
        public FactionManager factionManager = new();
        public List<Map> maps = new();
        public LetterStack letterStack = new();
        public QuestManager questManager = new();
        public WorldPawns worldPawns = new();
    }

    public static class Current
    {
        private static Game game;

        public static Game Game
        {
            get => game ??= new Game();
            set => game = value;
        }
    }

    public static class Find
    {
        public static TickManager TickManager => Current.Game.tickManager;

        public static FactionManager FactionManager => Current.Game.factionManager;

        public static List<Map> Maps => Current.Game.maps;

        /// <summary>
        /// The first map in the list, where the game returns the map the player is viewing.
        /// </summary>
        public static Map CurrentMap => Maps.FirstOrDefault();

        public static LetterStack LetterStack => Current.Game.letterStack;

        public static QuestManager QuestManager => Current.Game.questManager;

        public static WorldPawns WorldPawns => Current.Game.worldPawns;
    }

    public static class Gen
    {
        /// <summary>
        /// Adds the raw thingIDNumber, where the game adds a hashed offset of it, so here things
        /// with consecutive IDs fire on consecutive ticks.
        /// </summary>
        public static bool IsHashIntervalTick(this Thing t, int interval) => (Find.TickManager.TicksGame + t.thingIDNumber) % interval == 0;
    }

    public static class GenTicks
    {
        public static int SecondsToTicks(this float seconds) => (int)Math.Round(60f * seconds);
    }

    public static class Rand
    {
        private static System.Random random = new(0);

        public static int Seed
        {
            set => random = new System.Random(value);
        }

        public static float Value => (float)random.NextDouble();

        public static bool Bool => Value < 0.5f;

        public static bool Chance(float chance) => chance >= 1f || (chance > 0f && Value < chance);

        public static int Range(int min, int max) => max <= min ? min : random.Next(min, max);

        public static float Range(float min, float max) => min + (max - min) * Value;

        /// <summary>
        /// When max is more than one below min, System.Random throws here, while the game's Rand
        /// returns min whenever max is not above min.
        /// </summary>
        public static int RangeInclusive(int min, int max) => random.Next(min, max + 1);
    }

    public struct IntRange
    {
        public int min, max;

        public IntRange(int min, int max)
        {
            this.min = min;
            this.max = max;
        }

        public int RandomInRange => Rand.RangeInclusive(min, max);
    }

    public static class GenCollection
    {
        public static T RandomElement<T>(this IEnumerable<T> source)
        {
            List<T> list = source.ToList();
            return list.Count == 0 ? default : list[Rand.Range(0, list.Count)];
        }

        public static bool NullOrEmpty<T>(this ICollection<T> list) => list == null || list.Count == 0;

        public static bool Any<T>(this List<T> list) => list.Count > 0;
    }

    public static class GenText
    {
        public static bool NullOrEmpty(this string str) => string.IsNullOrEmpty(str);
    }

    public static class Log
    {
        /// <summary>
        /// Text is only collected in these lists, and warnings go into Messages beside plain
        /// messages, where the game writes to its log.
        /// </summary>
        public static readonly List<string> Messages = new();
        public static readonly List<string> Errors = new();

        public static void Message(string text)
        {
            Messages.Add(text);
        }

        public static void Warning(string text)
        {
            Messages.Add(text);
        }

        public static void Error(string text)
        {
            Errors.Add(text);
        }
    }

    public static class Messages
    {
        public static readonly List<(string text, LookTargets targets, MessageTypeDef def)> Sent = new();

        /// <summary>
        /// Only records the message, and historical is ignored.
        /// </summary>
        public static void Message(string text, LookTargets lookTargets, MessageTypeDef def, bool historical = true)
        {
            Sent.Add((text, lookTargets, def));
        }
    }

    public struct TargetInfo
    {
        private Thing thingInt;
        private IntVec3 cellInt;
        private Map mapInt;

        public TargetInfo(Thing thing)
        {
            thingInt = thing;
            cellInt = IntVec3.Invalid;
            mapInt = null;
        }

        public TargetInfo(IntVec3 cell, Map map, bool allowNullMap = false)
        {
            thingInt = null;
            cellInt = cell;
            mapInt = map;
        }

        public Thing Thing => thingInt;

        public bool HasThing => thingInt != null;

        public IntVec3 Cell => thingInt?.Position ?? cellInt;

        public Map Map => thingInt?.Map ?? mapInt;

        public static implicit operator TargetInfo(Thing t) => new TargetInfo(t);
    }

    public struct LocalTargetInfo
    {
        private Thing thingInt;
        private IntVec3 cellInt;

        public LocalTargetInfo(Thing thing)
        {
            thingInt = thing;
            cellInt = IntVec3.Invalid;
        }

        public LocalTargetInfo(IntVec3 cell)
        {
            thingInt = null;
            cellInt = cell;
        }

        public static LocalTargetInfo Invalid => new LocalTargetInfo(IntVec3.Invalid);

        public Thing Thing => thingInt;

        public Pawn Pawn => thingInt as Pawn;

        public bool HasThing => thingInt != null;

        public bool IsValid => thingInt != null || cellInt.IsValid;

        public IntVec3 Cell => thingInt?.Position ?? cellInt;

        public Vector3 CenterVector3 => thingInt?.DrawPos ?? cellInt.ToVector3Shifted();

        public static implicit operator LocalTargetInfo(Thing t) => new LocalTargetInfo(t);

        public static implicit operator LocalTargetInfo(IntVec3 c) => new LocalTargetInfo(c);
    }

    public class LookTargets
    {
        public List<TargetInfo> targets = new();

        public TargetInfo PrimaryTarget => targets.FirstOrDefault();

        public static implicit operator LookTargets(Thing t) => new LookTargets { targets = { t } };

        public static implicit operator LookTargets(TargetInfo t) => new LookTargets { targets = { t } };
    }

    public class Letter
    {
        public LetterDef def;
        public TaggedString Label;
        public TaggedString Text;
        public LookTargets lookTargets;
    }

    public class LetterStack
    {
        private readonly List<Letter> letters = new();

        public List<Letter> LettersListForReading => letters;

        public void ReceiveLetter(Letter let, string debugInfo = null)
        {
            letters.Add(let);
        }

        public void ReceiveLetter(TaggedString label, TaggedString text, LetterDef textLetterDef, LookTargets lookTargets, Faction relatedFaction = null)
        {
            ReceiveLetter(LetterMaker.MakeLetter(label, text, textLetterDef, lookTargets, relatedFaction));
        }
    }

    public static class LetterMaker
    {
        /// <summary>
        /// relatedFaction is dropped here, where the game stores it on the letter.
        /// </summary>
        public static Letter MakeLetter(TaggedString label, TaggedString text, LetterDef def, LookTargets lookTargets, Faction relatedFaction = null)
        {
            return new Letter { def = def, Label = label, Text = text, lookTargets = lookTargets };
        }
    }

    public class EffecterDef : Def
    {
        public Effecter Spawn() => new Effecter(this);

        public Effecter Spawn(Thing target, Map map, float scale = 1f) => new Effecter(this) { target = target };

        public Effecter Spawn(IntVec3 target, Map map, float scale = 1f) => new Effecter(this) { target = new TargetInfo(target, map) };
    }

    public class Effecter
    {
        public static readonly List<Effecter> Made = new();
        public EffecterDef def;
        public TargetInfo target;
        public int triggered;
        public bool cleanedUp;

        public Effecter(EffecterDef def)
        {
            this.def = def;
            Made.Add(this);
        }

        public void Trigger(TargetInfo A, TargetInfo B, int overrideSpawnTick = -1)
        {
            target = A;
            triggered++;
        }

        public void Cleanup()
        {
            cleanedUp = true;
        }
    }

    public class Mote : ThingWithComps
    {
        public Thing link;
        public int lastMaintainTick = -1;

        public void Maintain()
        {
            lastMaintainTick = Find.TickManager.TicksGame;
        }
    }

    public class MoteAttached : Mote
    {
    }

    public static class MoteMaker
    {
        /// <summary>
        /// offset, scale and solidTimeOverride are ignored here, where the game applies them to the
        /// mote.
        /// </summary>
        public static Mote MakeAttachedOverlay(Thing thing, ThingDef moteDef, Vector3 offset, float scale = 1f, float solidTimeOverride = -1f)
        {
            var mote = (Mote)ThingMaker.MakeThing(moteDef);
            mote.link = thing;
            if (thing.MapHeld != null)
            {
                GenSpawn.Spawn(mote, thing.PositionHeld, thing.MapHeld);
            }
            return mote;
        }
    }

    public static class FleckMaker
    {
        public static readonly List<(Vector3 start, Vector3 end, FleckDef def)> Lines = new();

        /// <summary>
        /// Only records the line, and map and width are ignored.
        /// </summary>
        public static void ConnectingLine(Vector3 start, Vector3 end, FleckDef fleckDef, Map map, float width = 1f)
        {
            Lines.Add((start, end, fleckDef));
        }
    }
}

namespace Verse.Sound
{
    public static class SoundStarter
    {
        public static readonly List<SoundDef> Played = new();

        /// <summary>
        /// Only records the def, and no sound plays.
        /// </summary>
        public static void PlayOneShot(this SoundDef soundDef, TargetInfo info)
        {
            Played.Add(soundDef);
        }
    }
}
