using System;

namespace DeadGround.Core;

/// <summary>A count of simulation ticks; a second is 60 of them.</summary>
public readonly record struct Ticks(int Value)
{
    public static Ticks FromSeconds(float seconds) => new((int)MathF.Round(seconds * 60f));
}
