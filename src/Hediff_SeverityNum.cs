/*
 * The label gains the severity rounded down, e.g. severity 2.7 shows as "label x2".
 */
using RimWorld;
using UnityEngine;
using Verse;

namespace ForgingDragon;

public class Hediff_SeverityNum : HediffWithComps
{
    public override string LabelBase => base.LabelBase + " x" + Mathf.FloorToInt(Severity).ToString();
}
