/*
 * Hediff comp that adds another hediff to its pawn each time the pawn takes more than 0.1 damage,
 * with at most one addition per 30-tick window. It can also play an effecter on the pawn for each
 * accepted hit.
 */
using Verse;

namespace ForgingDragon;

public class HCP_HurtIncrease : HediffCompProperties
{
    // 使用 DefName 来引用想要添加的目标 HediffDef
    public HediffDef hediffDef;

    // 可选的视觉/音效表现
    public EffecterDef hitEffect;

    public HCP_HurtIncrease()
    {
        compClass = typeof(HC_HurtIncrease);
    }
}

public class HC_HurtIncrease : HediffComp
{
    // 简单的防刷新计时器，防止一帧内吃满几十层
    private int nextHitTick;

    /// <summary>
    /// nextHitTick is game-tick based and starts at 0, so the first qualifying hit is always
    /// accepted.
    /// </summary>
    public HCP_HurtIncrease Props => (HCP_HurtIncrease)props;


    public override void Notify_PawnPostApplyDamage(DamageInfo dinfo, float totalDamageDealt)
    {
        // 忽略极微小数额的伤害
        if (totalDamageDealt > 0.1f)
        {
            // The check is strictly greater: a hit at tick 1000 sets 1030, a hit at 1030 is
            // ignored, and one at 1031 is accepted.
            if (Find.TickManager.TicksGame > nextHitTick)
            {
                nextHitTick = Find.TickManager.TicksGame + 30; // 0.5秒内只叠加一次受击层数

                // 核心动作：给宿主添加指定的 Hediff
                Pawn.health.AddHediff(Props.hediffDef);

                // 生成受击视觉反馈
                if (Props.hitEffect != null)
                {
                    // The effecter fires once on the pawn and is cleaned up at once.
                    var effecter = Props.hitEffect.Spawn();
                    effecter.Trigger(Pawn, Pawn);
                    effecter.Cleanup();
                }
            }
        }
    }
}
