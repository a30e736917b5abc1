/*
 * The label gains the severity as a truncated percentage, e.g. severity 0.456 shows as "label
 * 45%".
 */
using RimWorld;
using Verse;

namespace ForgingDragon;

public class Hediff_SeverityPercent : HediffWithComps
{
    public override string LabelBase => base.LabelBase + " " + ((int)(Severity * 100)).ToString() + "%";
}
