using System;

namespace DeadGround.Core;

/// <summary>A point or direction on the arena floor, in world units.</summary>
public readonly record struct Vec2(float X, float Y)
{
    public static readonly Vec2 Zero = new(0f, 0f);
    public static readonly Vec2 Right = new(1f, 0f);

    public float Length => MathF.Sqrt(X * X + Y * Y);

    public static Vec2 operator +(Vec2 a, Vec2 b) => new(a.X + b.X, a.Y + b.Y);

    public static Vec2 operator -(Vec2 a, Vec2 b) => new(a.X - b.X, a.Y - b.Y);

    public static Vec2 operator *(Vec2 a, float by) => new(a.X * by, a.Y * by);

    /// <summary>A zero vector has no direction, so it stays zero rather than turning into NaN.</summary>
    public Vec2 Normalized()
    {
        float length = Length;
        return length > 0f ? new Vec2(X / length, Y / length) : Zero;
    }

    public Vec2 Rotated(float radians)
    {
        float cos = DeterministicMath.Cos(radians);
        float sin = DeterministicMath.Sin(radians);
        return new Vec2(X * cos - Y * sin, X * sin + Y * cos);
    }
}
