// Stand-in for the game: abilities, their effect comps and the gizmos they give.
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using RimWorld.Planet;
using UnityEngine;
using Verse;

namespace Verse
{
    public class Gizmo
    {
    }

    public class Command : Gizmo
    {
        public string defaultLabel;
        public string defaultDesc;
        public Texture2D icon;
    }

    public class Command_Action : Command
    {
        public Action action;
    }

    public class Command_Toggle : Command
    {
        public Func<bool> isActive;
        public Action toggleAction;
    }
}

namespace RimWorld
{
    public class AbilityDef : Def
    {
        public List<AbilityCompProperties> comps = new();
        public List<StatModifier> statBases;
    }

    public class AbilityCompProperties
    {
        public Type compClass;

        public virtual IEnumerable<string> ExtraStatSummary()
        {
            yield break;
        }
    }

    public class AbilityComp
    {
        public Ability parent;
        public AbilityCompProperties props;
    }

    public class CompProperties_AbilityEffect : AbilityCompProperties
    {
    }

    public class CompProperties_AbilityEffectWithDuration : CompProperties_AbilityEffect
    {
    }

    public class CompAbilityEffect : AbilityComp
    {
        public CompProperties_AbilityEffect Props => (CompProperties_AbilityEffect)props;

        public virtual void Apply(LocalTargetInfo target, LocalTargetInfo dest)
        {
        }

        public virtual bool CanApplyOn(LocalTargetInfo target, LocalTargetInfo dest) => true;

        public virtual bool CanApplyOn(GlobalTargetInfo target) => true;

        public virtual bool AICanTargetNow(LocalTargetInfo target) => true;

        public virtual string ExtraLabelMouseAttachment(LocalTargetInfo target) => null;

        public virtual bool GizmoDisabled(out string reason)
        {
            reason = null;
            return false;
        }

        public virtual IEnumerable<Gizmo> CompGetGizmosExtra()
        {
            yield break;
        }

        public virtual IEnumerable<Mote> CustomWarmupMotes(LocalTargetInfo target)
        {
            yield break;
        }
    }

    public class CompAbilityEffect_WithDuration : CompAbilityEffect
    {
        public float GetDurationSeconds(Pawn target) => parent.def.GetStatValueAbstract(StatDefOf.Ability_Duration, parent.pawn);
    }

    public class Ability
    {
        public AbilityDef def;
        public Pawn pawn;
        public List<AbilityComp> comps = new();

        public Ability(Pawn pawn, AbilityDef def)
        {
            this.pawn = pawn;
            this.def = def;
            foreach (AbilityCompProperties props in def.comps)
            {
                var comp = (AbilityComp)Activator.CreateInstance(props.compClass);
                comp.parent = this;
                comp.props = props;
                comps.Add(comp);
            }
        }

        public IEnumerable<CompAbilityEffect> EffectComps => comps.OfType<CompAbilityEffect>();

        /// <summary>
        /// This stub only calls Apply on each effect comp and always returns true, with no cooldown
        /// or charge use, both of which the game's Activate handles.
        /// </summary>
        public bool Activate(LocalTargetInfo target, LocalTargetInfo dest)
        {
            foreach (CompAbilityEffect comp in EffectComps)
            {
                comp.Apply(target, dest);
            }
            return true;
        }
    }

    public class Pawn_AbilityTracker
    {
        public Pawn pawn;
        public List<Ability> abilities = new();

        public Pawn_AbilityTracker(Pawn pawn)
        {
            this.pawn = pawn;
        }

        /// <summary>
        /// This stub adds a second copy when the pawn already has this def; the game's tracker adds
        /// nothing in that case.
        /// </summary>
        public void GainAbility(AbilityDef def)
        {
            abilities.Add(new Ability(pawn, def));
        }

        /// <summary>
        /// includeTemporary is ignored here; the game's version can also find abilities granted by
        /// temporary sources such as equipment.
        /// </summary>
        public Ability GetAbility(AbilityDef def, bool includeTemporary = false) => abilities.FirstOrDefault(a => a.def == def);

        public void RemoveAbility(AbilityDef def)
        {
            abilities.RemoveAll(a => a.def == def);
        }
    }

    public class Verb_CastAbility : Verb
    {
    }

    public class Verb_CastAbilityJump : Verb_CastAbility
    {
    }
}

namespace RimWorld.Planet
{
    public struct GlobalTargetInfo
    {
        private Thing thingInt;

        public GlobalTargetInfo(Thing thing)
        {
            thingInt = thing;
        }

        public Thing Thing => thingInt;

        public bool HasThing => thingInt != null;
    }

    public class WorldPawns
    {
        public List<Pawn> AllPawns = new();

        public void PassToWorld(Pawn pawn)
        {
            AllPawns.Add(pawn);
        }
    }

    public static class WorldPawnsUtility
    {
        public static bool IsWorldPawn(this Pawn p) => Find.WorldPawns.AllPawns.Contains(p);
    }
}
