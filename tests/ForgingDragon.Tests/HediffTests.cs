/*
 * Checks that the two severity hediff classes append severity to the label, one as a multiplier
 * and one as a percent, and drop the fraction instead of rounding it: 2.7 shows as x2 and 0.456 as
 * 45%.
 */
using RimWorld;
using Verse;
using Xunit;

namespace ForgingDragon.Tests;

public class HediffTests : ModTest
{
    [Fact]
    public void SeverityLabels()
    {
        Pawn pawn = MakePawn();
        Hediff num = HediffMaker.MakeHediff(HediffDefWith(typeof(Hediff_SeverityNum)), pawn);
        num.Severity = 2.7f;
        Hediff percent = HediffMaker.MakeHediff(HediffDefWith(typeof(Hediff_SeverityPercent)), pawn);
        percent.Severity = 0.456f;
        Assert.Equal("test hediff x2", num.Label);
        Assert.Equal("test hediff 45%", percent.Label);
    }
}
