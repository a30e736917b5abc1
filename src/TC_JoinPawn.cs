/*
 * Building comp that counts down while the building is spawned, not fogged and, if refuelable,
 * fuelled. Each time the countdown runs out it rolls a chance to start a join quest. The quest
 * slate carries the map and a pawn generation request for the configured pawn kind in the
 * NY_ForgingDragonUnion faction. QuestNode_Root_LoongWandererJoin reads that request back.
 */
using RimWorld;
using RimWorld.QuestGen;
using Verse;

namespace ForgingDragon
{
    public class TCP_JoinPawn : CompProperties
    {
        public PawnKindDef pawnKind;
        public QuestScriptDef quest;
        public int ticks = 60000;

        public float point = 30f;

        public TCP_JoinPawn()
        {
            compClass = typeof(TC_JoinPawn);
        }
    }

    public class TC_JoinPawn : ThingComp
    {
        private int ticksLeft;
        private CompRefuelable refuelable;

        public new TCP_JoinPawn Props => (TCP_JoinPawn)this.props;

        public override void PostSpawnSetup(bool respawningAfterLoad)
        {
            if (!respawningAfterLoad)
            {
                // Only a fresh spawn resets the countdown; after loading, the saved value is kept.
                this.ticksLeft = this.Props.ticks;
            }
            this.refuelable = this.parent.GetComp<CompRefuelable>();
        }

        public override void CompTick()
        {
            base.CompTick();
            if (!this.parent.Spawned) return;
            if (this.parent.Position.Fogged(this.parent.Map)) return;
            // Ticks spent fogged, unspawned or without fuel do not count down, so the wait can
            // stretch well past the configured ticks.
            if (this.refuelable != null && !this.refuelable.HasFuel) return;

            this.ticksLeft--;
            if (this.ticksLeft <= 0)
            {
                ticksLeft = Props.ticks;
                // point is a percentage: the default 30 gives a 0.3 chance. With the default 60000
                // ticks, one roll happens per 60000 counted ticks. A failed roll just restarts the
                // countdown.
                if (Rand.Chance(Props.point / 100f) && Props.pawnKind != null && Props.quest != null && NYMod.NYAllowLoongJoin)
                {
                    Slate slate = new Slate();
                    slate.Set("map", this.parent.Map);
                    slate.Set("overridePawnGenParams", new PawnGenerationRequest(Props.pawnKind, Find.FactionManager.FirstFactionOfDef(LoongDefOf.NY_ForgingDragonUnion), PawnGenerationContext.NonPlayer, -1));
                    QuestUtility.GenerateQuestAndMakeAvailable(Props.quest, slate);
                }
            }
        }

        public override void PostExposeData()
        {
            Scribe_Values.Look(ref ticksLeft, "ticksleft");
        }
    }
}
