/*
 * Jump verb whose range grows with the caster's move speed but never drops below the verb's own
 * range.
 */
using System;
using RimWorld;
using UnityEngine;
using Verse;

namespace ForgingDragon;

public class Verb_LoongJump : Verb_CastAbilityJump
{
    public override float EffectiveRange =>
        Math.Max(Mathf.RoundToInt(CasterPawn.GetStatValue(StatDefOf.MoveSpeed)) - 0.1f, verbProps.range);
}
