/*
 * Render node properties holding the default and blink texture paths. The constructor routes
 * drawing through PawnRenderNode_Emoticon, places it with the head worker and leaves out the north
 * facing.
 */
using Verse;

namespace ForgingDragon
{
    public class PawnRenderNodeProperties_Emoticon : PawnRenderNodeProperties
    {
        public string defaultEmoticon;
        public string blinkEmoticon;

        public PawnRenderNodeProperties_Emoticon()
        {
            visibleFacing = new() { Rot4.East, Rot4.South, Rot4.West };

            nodeClass = typeof(PawnRenderNode_Emoticon);
            workerClass = typeof(PawnRenderNodeWorker_Head);
        }
    }
}
