// Stand-in for the game: things, comps, cells and the spawn and placement helpers.
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using UnityEngine;

namespace Verse
{
    /// <summary>
    /// Each thing gets an increasing ID from a static counter when it is constructed. ThingMaker
    /// makes things and runs PostMake, which builds their comps. Spawning a thing adds it to the
    /// map's flat AllThings list. Cell queries, radial searches and explosions all filter that list
    /// by Position.
    /// </summary>
    public interface IExposable
    {
        void ExposeData();
    }

    public enum DestroyMode
    {
        Vanish,
        KillFinalize
    }

    public enum WipeMode
    {
        Vanish
    }

    public enum ThingPlaceMode
    {
        Direct,
        Near
    }

    public struct IntVec3 : IEquatable<IntVec3>
    {
        public int x, y, z;

        public IntVec3(int x, int y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static IntVec3 Invalid => new IntVec3(-1000, -1000, -1000);

        public bool IsValid => y >= 0;

        public float DistanceTo(IntVec3 other) => (float)Math.Sqrt((x - other.x) * (x - other.x) + (z - other.z) * (z - other.z));

        public bool InBounds(Map map) => x >= 0 && z >= 0 && x < map.Size.x && z < map.Size.z;

        public Vector3 ToVector3Shifted() => new Vector3(x + 0.5f, 0f, z + 0.5f);

        public static IntVec3 operator +(IntVec3 a, IntVec3 b) => new IntVec3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static bool operator ==(IntVec3 a, IntVec3 b) => a.Equals(b);
        public static bool operator !=(IntVec3 a, IntVec3 b) => !a.Equals(b);
        public bool Equals(IntVec3 o) => x == o.x && y == o.y && z == o.z;
        public override bool Equals(object o) => o is IntVec3 v && Equals(v);
        public override int GetHashCode() => x * 7919 + z * 31 + y;
        public override string ToString() => $"({x}, {y}, {z})";
    }

    public static class GridsUtility
    {
        public static bool Fogged(this IntVec3 c, Map map) => map.fogGrid.fogged.Contains(c);

        public static List<Thing> GetThingList(this IntVec3 c, Map map) => map.listerThings.AllThings.Where(t => t.Position == c).ToList();
    }

    public class Thing : IExposable, ILoadReferenceable
    {
        private static int nextId = 1;
        public ThingDef def;
        /// <summary>
        /// IDs come from a static counter shared by every thing in the process, unlike the game,
        /// which hands them out through its unique ID manager.
        /// </summary>
        public int thingIDNumber = nextId++;
        public int stackCount = 1;
        public int HitPoints = 100;
        private IntVec3 positionInt = IntVec3.Invalid;
        private Map mapInt;
        private bool destroyed;
        protected Faction factionInt;

        public virtual IntVec3 Position
        {
            get => positionInt;
            set => positionInt = value;
        }

        public Map Map => mapInt;

        public bool Spawned => mapInt != null;

        public bool Destroyed => destroyed;

        public virtual Map MapHeld => mapInt;

        public virtual IntVec3 PositionHeld => positionInt;

        public virtual Vector3 DrawPos => positionInt.ToVector3Shifted();

        public Faction Faction => factionInt;

        public virtual string Label => def.label;

        public virtual string LabelShort => Label;

        public string LabelCap => Label;

        public string ThingID => def.defName + thingIDNumber;

        public string GetUniqueLoadID() => "Thing_" + ThingID;

        public virtual void SetFaction(Faction newFaction, Pawn recruiter = null)
        {
            factionInt = newFaction;
        }

        public virtual void PostMake()
        {
        }

        public virtual void SpawnSetup(Map map, bool respawningAfterLoad)
        {
            mapInt = map;
            map.listerThings.AllThings.Add(this);
        }

        public virtual void DeSpawn(DestroyMode mode = DestroyMode.Vanish)
        {
            mapInt?.listerThings.AllThings.Remove(this);
            mapInt = null;
        }

        public virtual void Destroy(DestroyMode mode = DestroyMode.Vanish)
        {
            if (destroyed)
            {
                return;
            }
            if (Spawned)
            {
                DeSpawn(mode);
            }
            destroyed = true;
        }

        public virtual void Tick()
        {
        }

        public DamageWorker.DamageResult TakeDamage(DamageInfo dinfo)
        {
            var result = new DamageWorker.DamageResult();
            if (destroyed)
            {
                return result;
            }
            ApplyDamage(dinfo, result);
            return result;
        }

        protected virtual void ApplyDamage(DamageInfo dinfo, DamageWorker.DamageResult result)
        {
            if (dinfo.Def.hediff == null)
            {
                return;
            }
            result.totalDamageDealt = Math.Min(dinfo.Amount, HitPoints);
            HitPoints -= (int)result.totalDamageDealt;
            if (HitPoints <= 0)
            {
                Destroy(DestroyMode.KillFinalize);
            }
        }

        public virtual IEnumerable<Thing> ButcherProducts(Pawn butcher, float efficiency)
        {
            yield break;
        }

        public virtual void ExposeData()
        {
            Scribe_Defs.Look(ref def, "def");
            Scribe_Values.Look(ref thingIDNumber, "id");
            Scribe_Values.Look(ref stackCount, "stackCount", 1);
            Scribe_Values.Look(ref positionInt, "pos", IntVec3.Invalid);
            Scribe_References.Look(ref factionInt, "faction");
        }

        public override string ToString() => ThingID;
    }

    public interface ILoadReferenceable
    {
        string GetUniqueLoadID();
    }

    public class ThingWithComps : Thing
    {
        public List<ThingComp> comps = new();

        public List<ThingComp> AllComps => comps;

        public T GetComp<T>() where T : ThingComp => comps.OfType<T>().FirstOrDefault();

        public void InitializeComps()
        {
            comps.Clear();
            foreach (CompProperties props in def.comps)
            {
                var comp = (ThingComp)Activator.CreateInstance(props.compClass);
                comp.parent = this;
                comps.Add(comp);
                comp.Initialize(props);
            }
        }

        public override void PostMake()
        {
            base.PostMake();
            InitializeComps();
        }

        public override void SpawnSetup(Map map, bool respawningAfterLoad)
        {
            base.SpawnSetup(map, respawningAfterLoad);
            foreach (ThingComp comp in comps.ToList())
            {
                comp.PostSpawnSetup(respawningAfterLoad);
            }
        }

        public override void Tick()
        {
            foreach (ThingComp comp in comps.ToList())
            {
                comp.CompTick();
            }
        }

        public void Comps_PostDraw()
        {
            foreach (ThingComp comp in comps)
            {
                comp.PostDraw();
            }
        }

        public override void ExposeData()
        {
            base.ExposeData();
            if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                InitializeComps();
            }
            foreach (ThingComp comp in comps)
            {
                comp.PostExposeData();
            }
        }
    }

    public class ThingComp
    {
        public ThingWithComps parent;
        public CompProperties props;

        public virtual void Initialize(CompProperties props)
        {
            this.props = props;
        }

        public virtual void PostSpawnSetup(bool respawningAfterLoad)
        {
        }

        public virtual void CompTick()
        {
        }

        public virtual void PostDraw()
        {
        }

        public virtual void PostExposeData()
        {
        }

        public virtual void Notify_Equipped(Pawn pawn)
        {
        }

        public virtual void Notify_Unequipped(Pawn pawn)
        {
        }
    }

    public static class ThingCompUtility
    {
        public static T TryGetComp<T>(this Thing thing) where T : ThingComp => (thing as ThingWithComps)?.GetComp<T>();
    }

    public static class ThingMaker
    {
        /// <summary>
        /// This stub ignores stuff, unlike the game, which sets the made thing's stuff from it.
        /// </summary>
        public static Thing MakeThing(ThingDef def, ThingDef stuff = null)
        {
            var thing = (Thing)Activator.CreateInstance(def.thingClass);
            thing.def = def;
            thing.PostMake();
            return thing;
        }
    }

    public static class GenSpawn
    {
        public static Thing Spawn(ThingDef def, IntVec3 loc, Map map, WipeMode wipeMode = WipeMode.Vanish) => Spawn(ThingMaker.MakeThing(def), loc, map, wipeMode);

        public static Thing Spawn(Thing newThing, IntVec3 loc, Map map, WipeMode wipeMode = WipeMode.Vanish, bool respawningAfterLoad = false)
        {
            newThing.Position = loc;
            newThing.SpawnSetup(map, respawningAfterLoad);
            return newThing;
        }
    }

    public static class GenPlace
    {
        /// <summary>
        /// This stub always returns true and never merges stacks, unlike the game, which can fail
        /// and return false. Near takes the closest in-bounds cell within radius 10 that holds
        /// nothing but pawns, or falls back to the default (0, 0, 0) cell when no cell qualifies.
        /// </summary>
        public static bool TryPlaceThing(Thing thing, IntVec3 center, Map map, ThingPlaceMode mode, Action<Thing, int> placedAction = null)
        {
            IntVec3 cell = center;
            if (mode == ThingPlaceMode.Near)
            {
                cell = GenRadial.RadialCellsAround(center, 10f, true).FirstOrDefault(c => c.InBounds(map) && !c.GetThingList(map).Any(t => !(t is Pawn)));
            }
            GenSpawn.Spawn(thing, cell, map);
            placedAction?.Invoke(thing, thing.stackCount);
            return true;
        }
    }

    public static class GenRadial
    {
        public static IEnumerable<IntVec3> RadialCellsAround(IntVec3 center, float radius, bool useCenter)
        {
            int r = (int)Math.Ceiling(radius);
            var cells = new List<IntVec3>();
            for (int dx = -r; dx <= r; dx++)
            {
                for (int dz = -r; dz <= r; dz++)
                {
                    var c = new IntVec3(center.x + dx, 0, center.z + dz);
                    if ((useCenter || c != center) && dx * dx + dz * dz <= radius * radius + 1f)
                    {
                        cells.Add(c);
                    }
                }
            }
            return cells.OrderBy(c => c.DistanceTo(center));
        }

        public static IEnumerable<Thing> RadialDistinctThingsAround(IntVec3 center, Map map, float radius, bool useCenter)
        {
            var cells = new HashSet<IntVec3>(RadialCellsAround(center, radius, useCenter));
            return map.listerThings.AllThings.Where(t => cells.Contains(t.Position)).Distinct().ToList();
        }
    }

    public static class CellFinder
    {
        /// <summary>
        /// This stub checks only map bounds and the validator, unlike the game, which also requires
        /// a cell a pawn can stand on.
        /// </summary>
        public static IntVec3 RandomClosewalkCellNear(IntVec3 root, Map map, int radius, Predicate<IntVec3> extraValidator = null)
        {
            return GenRadial.RadialCellsAround(root, radius, true).Where(c => c.InBounds(map) && (extraValidator == null || extraValidator(c))).ToList().RandomElement();
        }
    }

    public enum GasType : byte
    {
        BlindSmoke = 8,
        ToxGas = 16,
        RotStink = 32,
        DeadlifeDust = 64
    }

    public struct FloatRange
    {
        public float min, max;
    }

    public class SimpleCurve
    {
    }

    public static class GenExplosion
    {
        public static readonly List<IntVec3> Explosions = new();

        /// <summary>
        /// This stub applies damage at once to every thing within the radius, unlike the game,
        /// which spawns an explosion that spreads over ticks. Most parameters are ignored here, and
        /// each center is recorded in Explosions.
        /// </summary>
        public static void DoExplosion(IntVec3 center, Map map, float radius, DamageDef damType, Thing instigator, int damAmount = -1, float armorPenetration = -1f, SoundDef explosionSound = null, ThingDef weapon = null, ThingDef projectile = null, Thing intendedTarget = null, ThingDef postExplosionSpawnThingDef = null, float postExplosionSpawnChance = 0f, int postExplosionSpawnThingCount = 1, GasType? postExplosionGasType = null, bool applyDamageToExplosionCellsNeighbors = false, ThingDef preExplosionSpawnThingDef = null, float preExplosionSpawnChance = 0f, int preExplosionSpawnThingCount = 1, float chanceToStartFire = 0f, bool damageFalloff = false, float? direction = null, List<Thing> ignoredThings = null, FloatRange? affectedAngle = null, bool doVisualEffects = true, float propagationSpeed = 1f, float excludeRadius = 0f, bool doSoundEffects = true, ThingDef postExplosionSpawnThingDefWater = null, float screenShakeFactor = 1f, SimpleCurve flammabilityChanceCurve = null, List<IntVec3> overrideCells = null)
        {
            Explosions.Add(center);
            int amount = damAmount >= 0 ? damAmount : damType.defaultDamage;
            float penetration = armorPenetration >= 0f ? armorPenetration : damType.defaultArmorPenetration;
            foreach (Thing thing in GenRadial.RadialDistinctThingsAround(center, map, radius, true))
            {
                if (ignoredThings == null || !ignoredThings.Contains(thing))
                {
                    thing.TakeDamage(new DamageInfo(damType, amount, penetration, -1f, instigator, null, weapon));
                }
            }
        }
    }
}
