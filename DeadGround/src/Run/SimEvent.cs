using DeadGround.Core;

namespace DeadGround.Run;

/// <summary>
/// What the renderer needs to hear, and nothing about how the simulation is made.
/// </summary>
public readonly record struct SimEvent(
    SimEventKind Kind,
    Vec2 Position,
    Vec2 Direction,
    float Value,
    long Target = 0);
