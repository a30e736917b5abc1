/*
 * Gene that drives a pawn's face texture. Each tick counts down to the next blink, and when it
 * hits zero the blinking flag is set and a new 200–600 tick interval is rolled. Every 60th tick
 * the expression is re-evaluated, which reads the flag, and then the flag is cleared. A blink
 * therefore shows as Closed for one 60-tick window. For example, a blink flagged on tick 30 shows
 * at tick 60 and is gone at tick 120 if the pawn is awake. Graphics are marked dirty only when the
 * expression actually changes, which makes PawnRenderNode_Emoticon pick a new texture.
 */
using RimWorld;
using UnityEngine;
using Verse;

namespace ForgingDragon
{
    // 面部表情
    public class Gene_Emoticon : Gene
    {
        public class BlinkData
        {
            /// <summary>
            /// Starting at zero makes the first blink fire on the gene's first tick.
            /// </summary>
            public int nextBlink = 0;
            public bool isBlinking = false;

            public IntRange blinkIntervalRange = new IntRange(200, 600);
        }

        public class EmoticonData
        {
            public EmoticonType currentEmoticon;
            public EmoticonType newEmoticon;

            public EmoticonData()
            {
                this.currentEmoticon = EmoticonType.Normal;
                this.newEmoticon = EmoticonType.Normal;
            }
        }

        public BlinkData blinkData;
        public EmoticonData emoticonData;
        private int ticks = 0;

        public Gene_Emoticon()
        {
            this.blinkData = new BlinkData();
            this.emoticonData = new EmoticonData();
        }

        public override void Tick()
        {
            this.ticks++;

            // 只在60tick检查一次表情。
            if (this.ticks >= 60)
            {
                this.ticks = 0;

                // These early returns happen after the counter reset but before the blink
                // countdown, so the countdown skips this one tick.
                if (pawn.Dead || pawn.stances.stunner.Stunned)
                {
                    return;
                }
                if (!NYMod.NYUseEmoticons || (NYMod.NYOnlyPlayerUseEmoticons && !pawn.IsColonist && !pawn.IsSlaveOfColony))
                {
                    return;
                }
                if (pawn.IsMutant)
                    return;

                this.emoticonData.newEmoticon = CheckPawnStateForEmoticon(pawn);


                // The flag is cleared only after CheckPawnStateForEmoticon has read it; doing this
                // first would hide every blink.
                if (this.blinkData.isBlinking)
                {
                    this.blinkData.isBlinking = false;
                }


                if (this.emoticonData.newEmoticon != this.emoticonData.currentEmoticon)
                {
                    this.emoticonData.currentEmoticon = this.emoticonData.newEmoticon;
                    pawn.Drawer.renderer.SetAllGraphicsDirty();
                }
            }

            // 眨眼计数器每tick减少
            this.blinkData.nextBlink--;

            // 眨眼只和时间有关 着急的话可以再调低下一次眨眼的间隔范围
            if (this.blinkData.nextBlink <= 0)
            {
                // 设置下一次眨眼的时间
                this.blinkData.nextBlink = GetNextBlinkTick();

                // 设置眨眼状态（这里是true，表示下一次检查时模型会显示眨眼贴图）
                this.blinkData.isBlinking = true;
            }
        }

        //表情状态切换
        public EmoticonType CheckPawnStateForEmoticon(Pawn p)   // 具体情况可以自己扩写
        {
            if (!p.Awake() || this.blinkData.isBlinking)
            {
                return EmoticonType.Closed;
            }
            return EmoticonType.Normal;
        }

        public virtual int GetNextBlinkTick()
        {
            // RandomInRange on an IntRange includes both ends, so intervals run from 200 to 600
            // ticks.
            return this.blinkData.blinkIntervalRange.RandomInRange;
        }
    }
}
