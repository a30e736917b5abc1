/*
 * Meteorite incident whose contents come from the root thing set maker of a fixed drop def. It is
 * announced with a positive letter using the incident def's label and text, pointing at the
 * meteorite.
 */
using RimWorld;
using Verse;
using System.Collections.Generic;

namespace ForgingDragon
{
    public class IncidentWorker_ImmortalIronImpact : IncidentWorker_MeteoriteImpact
    {
		protected override List<Thing> GenerateMeteorContents(IncidentParms parms)
		{
            return LoongDefOf.NY_Drop_ImmortalIron.root.Generate();
        }

		protected override Letter MakeLetter(Skyfaller meteorite, List<Thing> contents)
		{
			return LetterMaker.MakeLetter(def.letterLabel, def.letterText, LetterDefOf.PositiveEvent, new TargetInfo(meteorite.Position, meteorite.Map, false));
        }
	}
}
