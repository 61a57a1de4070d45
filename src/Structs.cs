/*
 * Per-frame touch input records that the Android host fills and passes to the shared game, plus
 * HitCircle's radius, distance and angle.
 */
using Microsoft.Xna.Framework;

public struct ShootInfo {
    public bool isShoot;
    public bool isAim;
    public float dx;
    public float dy;
};

public struct MoveInfo {
    public bool isMove;
    public float dx;
    public float dy;
}

public struct TapInfo {
    public bool isTap;
    public Point position;
};

public struct HitCircle {
    internal float radius;
    internal float dist;
    internal float angle;
};
