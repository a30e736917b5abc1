/*
 * A bullet drawn along a quadratic Bezier curve from origin to destination, leaving a fleck trail
 * behind it. The base class still handles flight timing and impact. The curve's control point is
 * set on first use from the launch direction, half the travel distance, and a random offset on x
 * and z. Because the curve passes through origin at t=0 and destination at t=1, the drawn bullet
 * ends where the base impact happens. InitLaunchDir should run before the first draw or tick;
 * otherwise launchDirNormalized is zero and the control point falls at origin plus the offset.
 */
using RimWorld;
using UnityEngine;
using Verse;

namespace ForgingDragon;

public class Bullet_SmartTrace : Bullet
{
    public Vector3 launchDirNormalized;
    private Vector3 randOffset;
    private bool randInitialized = false;

    /// <summary>
    /// 用于锁定枪口面朝向
    /// </summary>
    public void InitLaunchDir(Vector3 dir)
    {
        // A zero vector cannot be normalized, so a fixed forward direction is used instead.
        if (dir == Vector3.zero)
            dir = Vector3.forward; // 发生退化时给一个保底朝向
            
        launchDirNormalized = dir.normalized;
    }

    /// <summary>
    /// Called lazily because origin and destination are only known after Launch. Each offset axis
    /// is drawn from -1.2 to 1.2.
    /// </summary>
    private void InitRandOffset()
    {
        randOffset.x = Rand.Range(-1.2f, 1.2f);
        randOffset.z = Rand.Range(-1.2f, 1.2f);
        randInitialized = true;
        cachedDistance = Vector3.Distance(origin, destination);
        // 只有当各种数据就绪后触底缓存控制点
        cachedControlPoint =
            origin + launchDirNormalized * (cachedDistance * 0.5f) + randOffset;
    }

    private Vector3 BezierPoint(float t)
    {
        if (!randInitialized)
        {
            InitRandOffset();
        }

        // Standard quadratic Bezier. Example: origin (0,0,0), destination (10,0,0), direction
        // (1,0,0), offset (0.5,0,-1) gives a control point of (5.5,0,-1); at t=0.5 the point is
        // (5.25,0,-0.5).
        return (1f - t) * (1f - t) * origin + 2f * t * (1f - t) * cachedControlPoint +
               t * t * destination;
    }

    protected override void DrawAt(Vector3 drawPos, bool flip = false)
    {
        // The facing comes from the curve tangent, approximated by the step from t-0.01 to t.
        var prev = BezierPoint(DistanceCoveredFraction - 0.01f);
        var curr = BezierPoint(DistanceCoveredFraction);
        var rot = Quaternion.LookRotation(curr - prev);

        // Nothing is drawn during the first 4 ticks after launch.
        if (tickCount >= 4)
        {
            curr.y = AltitudeLayer.Projectile.AltitudeFor();
            Graphics.DrawMesh(MeshPool.GridPlane(def.graphicData.drawSize), curr, rot, DrawMat, 0);
            Comps_PostDraw();
        }
    }

    private int tickCount;
    private int fleckTick;

    public override void Tick()
    {
        tickCount++;
        fleckTick++;
        if (fleckTick >= 1)
        {
            // From tick 4 on, each tick draws a trail segment from the previous curve point to the
            // current one, then stores the current point.
            if (tickCount >= 4)
            {
                fleckTick = 0;
                var curr = BezierPoint(DistanceCoveredFraction);
                FleckMaker.ConnectingLine(curr, lastPosition, LoongDefOf.NY_fleack_Trail, Map, 0.055f);
                lastPosition = curr;
            }
        }

        base.Tick(); // 处理撞击位置
    }

    private Vector3 lastPosition;
    private Vector3 cachedControlPoint;
    private float cachedDistance;

    public override void Launch(Thing launcher, Vector3 origin, LocalTargetInfo usedTarget,
        LocalTargetInfo intendedTarget,
        ProjectileHitFlags hitFlags, bool preventFriendlyFire = false, Thing equipment = null,
        ThingDef targetCoverDef = null)
    {
        // The trail starts at the muzzle, and the tick counter is reset so each launch gets its
        // 4-tick delay again.
        lastPosition = origin;
        tickCount = 0;
        base.Launch(launcher, origin, usedTarget, intendedTarget, hitFlags, preventFriendlyFire,
            equipment, targetCoverDef);
    }
}
