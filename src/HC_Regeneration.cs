/*
 * A hediff comp that heals the pawn on a fixed tick interval. A per-second amount, scaled to the
 * interval, is spent on injuries in list order, and any remainder regrows one missing part whose
 * parent is intact. With keepAlone off, a stat value from the pawn is added to that amount. The
 * tooltip can show the per-second figure.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Verse;
using RimWorld;

namespace ForgingDragon
{
    public class HCP_Regeneration : HediffCompProperties
    {
        public bool showHealAmount;
        public int checkInterval = 30;
        public float healPerSecond = 0;
        public bool keepAlone = true;

        public HCP_Regeneration()
        {
            this.compClass = typeof(HC_Regeneration);
        }

    }
    public class HC_Regeneration : HediffComp
    {
        public HCP_Regeneration Props
        {
            get
            {
                return (HCP_Regeneration)this.props;
            }
        }
        public override string CompTipStringExtra
        {
            get
            {
                if (Props.showHealAmount)
                {
                    return "NY_HealAmount".Translate(HealAmount.ToString());
                }
                return base.CompTipStringExtra;
            }
        }


        public float HealAmount
        {
            get
            {
                if (Props.keepAlone)
                    return Props.healPerSecond;
                // The stat is added on top of the base rate, so a base of 2 and a stat of 1 give 3
                // per second.
                return Props.healPerSecond+ Pawn.GetStatValue(LoongDefOf.NY_RegenerationHealAmount);
            }
        }
        public override void CompPostTick(ref float severityAdjustment)
        {
            if (Pawn.IsHashIntervalTick(Props.checkInterval))
            {
                if (!(Pawn?.health != null && this.parent != null && HealAmount > 0) || Pawn.Dead)
                {
                    return;
                }
                // Converts the per-second amount to this check at 60 ticks per second: 3 per
                // second with checkInterval 30 gives 3 / 60 * 30 = 1.5.
                float leftToHeal = HealAmount / 60 * Props.checkInterval;
                HediffSet hediffSet = Pawn.health.hediffSet;
                List<Hediff_Injury> listInjuries = new List<Hediff_Injury>();
                hediffSet.GetHediffs(ref listInjuries, (Hediff_Injury h) => true);
                if (listInjuries.Count > 0)
                {
                    foreach (Hediff_Injury injury in listInjuries)
                    {
                        // Each injury takes at most its own severity, so with 1.5 to spend and
                        // injuries of 1 and 2, the first heals fully and the second loses 0.5.
                        float healed = Mathf.Min(leftToHeal, injury.Severity);
                        leftToHeal -= healed;
                        injury.Heal(healed);
                        hediffSet.Notify_Regenerated(healed);
                        if (leftToHeal <= 0)
                        {
                            // Returning here means missing parts are only restored on a pass that
                            // still has healing left after all injuries.
                            return;
                        }
                    }
                }
                if (leftToHeal > 0)
                {
                    List<Hediff_MissingPart> listMissingParts = new List<Hediff_MissingPart>();
                    // A missing part qualifies only if its parent has no listed injury, is not
                    // itself missing and has no added part, so regrowth works outward from intact
                    // parts.
                    hediffSet.GetHediffs(ref listMissingParts, (Hediff_MissingPart h) => h?.Part != null && h.Part.parent != null && !listInjuries.Any((Hediff_Injury x) => x?.Part == h.Part.parent) && hediffSet.GetFirstHediffMatchingPart<Hediff_MissingPart>(h.Part.parent) == null && hediffSet.GetFirstHediffMatchingPart<Hediff_AddedPart>(h.Part.parent) == null);
                    if (listMissingParts.Count > 0)
                    {
                        // Only one part is restored per pass, whatever healing is left.
                        Hediff_MissingPart h = listMissingParts[0];
                        BodyPartRecord bodyPartRecord = h.Part;
                        Pawn.health.RemoveHediff(h);
                        Hediff hediff = Pawn.health.AddHediff(HediffDefOf.Misc, bodyPartRecord);
                        float partHealth = hediffSet.GetPartHealth(bodyPartRecord);
                        // Uses the part's health as read after the new hediff is added, taking the
                        // larger of health minus 1 and 90% of it: a reading of 30 gives max(29,
                        // 27) = 29 and leaves 1, while 5 gives max(4, 4.5) = 4.5 and leaves 0.5.
                        hediff.Severity = Mathf.Max(partHealth - 1, partHealth * 0.9f);
                        hediffSet.Notify_Regenerated(partHealth - hediff.Severity);
                    }
                }
            }
        }
    }
}
