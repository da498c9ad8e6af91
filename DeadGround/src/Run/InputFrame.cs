using DeadGround.Core;

namespace DeadGround.Run;

/// <summary>
/// Everything the simulation is ever told, for one tick: the move direction, the aim direction,
/// whether fire and dodge are held, and an optional aim range that defaults to zero.
/// </summary>
public readonly record struct InputFrame(Vec2 Move, Vec2 Aim, bool Fire, bool Dodge, float AimRange = 0f)
{
    /// <summary>
    /// No movement and nothing held. The aim is Vec2.Right rather than a zero vector, and the aim
    /// range keeps its default of zero.
    /// </summary>
    public static readonly InputFrame Idle = new(Vec2.Zero, Vec2.Right, false, false);
}
