/*
 * When the ability is applied, this sets off an explosion centred on the casting pawn. Every
 * tunable value is read from XML-configured properties: radius, damage def, amount, penetration,
 * sound, spawned thing, spawn chance and fire chance. The properties class sets its compClass to
 * the effect comp, so an ability def only has to declare the properties. The caster is put on the
 * explosion's ignore list so the blast does not hurt it.
 */
using RimWorld;
using Verse;
using System.Collections.Generic;

namespace ForgingDragon
{
    // 地爆天星的参数设置
    public class ACP_TailBomb : CompProperties_AbilityEffect
    {
        public float radius;                        // 爆炸范围
        public DamageDef damageType;                // 伤害种类
        /// <summary>
        /// A negative amount, like the -1 default, goes through unchanged to
        /// GenExplosion.DoExplosion, which then falls back to the damage def's own default amount.
        /// </summary>
        public int damageAmount = -1;               // 伤害数值
        public float damagePenetration = -1f;       // 穿透
        public SoundDef soundCreated = null;        // 爆炸音效
        public ThingDef thingCreated = null;        // 爆炸衍生物
        public float thingCreatedChance = 0f;       // 衍生物概率
        public float chanceToStartFire = 0f;        // 起火概率
        public ACP_TailBomb()
        {
            // Binds these properties to AC_TailBomb, so listing ACP_TailBomb in an ability def is
            // enough to get the explosion behaviour.
            compClass = typeof(AC_TailBomb);
        }
    }


    // 地爆天星的效果设置
    public class AC_TailBomb : CompAbilityEffect
    {
        /// <summary>
        /// Casts the shared props field; it throws InvalidCastException if the comp was built from
        /// any other properties type.
        /// </summary>
        public new ACP_TailBomb Props => (ACP_TailBomb)props;

        // 击中即爆炸
        public override void Apply(LocalTargetInfo target, LocalTargetInfo dest)
        {
            // The base effect runs first, then the explosion; target and dest do not affect where
            // the blast lands.
            base.Apply(target, dest);
            FireNow();
        }
        public void FireNow()
        {
            // 爆炸忽略自己
            List<Thing> ignoredThings = new List<Thing>() { parent.pawn };
            // The centre is the caster's own cell and map, not the ability target, so the blast
            // always surrounds the user.
            GenExplosion.DoExplosion(
                parent.pawn.Position,       //中心点
                parent.pawn.Map,            // Map
                Props.radius,               // 范围
                Props.damageType,           //伤害种类(钝击/爆炸)
                parent.pawn,                //伤害来源
                Props.damageAmount,         //伤害值
                Props.damagePenetration,    //穿透            
                Props.soundCreated,         //声音              
                null, null, null,           //武器、投射物、目标                               
                Props.thingCreated,         //创建Thingdef类型
                Props.thingCreatedChance,   //创建概率
                1,                          //衍生物生成数量
                null,                       //气体类型
                false,                      //伤害邻近格子
                null,                       //爆炸前生成物
                0f,                         //爆炸前生成概率
                1,                          //爆炸前生成数量
                Props.chanceToStartFire,    //引起火焰
                false,                      //伤害衰减
                null,                       //方向
                ignoredThings,              //被排除的Thing
                null,                       //影响角度
                true,                       //视觉效果
                1.0f,                       //传播速度
                0.0f,                       //排除半径
                true,                       //音效
                null,                       //水上衍生物
                1.0f,                       //震屏系数
                null,                       //燃烧概率曲线
                null                        //爆炸格子
            );
        }
    }
}
