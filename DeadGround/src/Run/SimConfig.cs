using DeadGround.Core;

namespace DeadGround.Run;

/// <summary>
/// The fixed rules of an instance, in their internal units; a second is 60 ticks.
///
/// Settling times are written as the time to get <i>very close</i> and converted into the
/// per-tick fraction of an exponential approach.
/// </summary>
public sealed class SimConfig
{
    /// <summary>
    /// A single shared instance holding every default.
    /// </summary>
    public static readonly SimConfig Default = new();

    public float PlayerRadius { get; init; } = 12f;

    public float PlayerMaxHealth { get; init; } = 100f;

    public float MoveSpeed { get; init; } = 200f;

    public float AccelerationSeconds { get; init; } = 0.06f;

    public float DecelerationSeconds { get; init; } = 0.06f;

    public float HitInvulnerableSeconds { get; init; } = 0.6f;

    public float DodgeDistance { get; init; } = 120f;

    public float DodgeDurationSeconds { get; init; } = 0.25f;

    public float DodgeInvulnerableSeconds { get; init; } = 0.18f;

    public float DodgeCooldownSeconds { get; init; } = 3f;

    /// <summary>
    /// Every projectile body, player's and enemy's alike.
    /// </summary>
    public float ProjectileRadius { get; init; } = 3f;

    /// <summary>
    /// How fast an enemy sidesteps when another one is pressed against it. Smaller than
    /// <see cref="KnockbackSpeed"/>.
    /// </summary>
    public float EnemySeparationSpeed { get; init; } = 60f;

    public float KnockbackSpeed { get; init; } = 140f;

    public float KnockbackDecaySeconds { get; init; } = 0.12f;

    public float PickupRadius { get; init; } = 60f;

    public float GemAttractSpeed { get; init; } = 320f;

    public float GemCollectRadius { get; init; } = 14f;

    public int GemCapacity { get; init; } = 1024;

    /// <summary>The angle between the shots of a fan: about eight degrees apiece.</summary>
    public float FanSpreadRadians { get; init; } = 0.14f;

    public int DodgeDurationTicks => Ticks.FromSeconds(DodgeDurationSeconds).Value;

    public int DodgeInvulnerableTicks => Ticks.FromSeconds(DodgeInvulnerableSeconds).Value;

    public int DodgeCooldownTicks => Ticks.FromSeconds(DodgeCooldownSeconds).Value;

    public int HitInvulnerableTicks => Ticks.FromSeconds(HitInvulnerableSeconds).Value;

    /// <summary>The cell size the spatial hash is built on.</summary>
    public float HashCellSize { get; init; } = 64f;

    public float AccelerationFraction => ApproachFraction(AccelerationSeconds);

    public float DecelerationFraction => ApproachFraction(DecelerationSeconds);

    public float KnockbackDecayFraction => ApproachFraction(KnockbackDecaySeconds);

    public int EnemyCapacity { get; init; } = 400;

    public int ProjectileCapacity { get; init; } = 2048;

    public int ShellCapacity { get; init; } = 256;

    /// <summary>
    /// The settle time is treated as three time constants. After it, e^-3, about 5%, of the gap
    /// remains. For 0.06 s the time constant is 0.02 s, so each tick covers 1 - e^(-0.833), about
    /// 0.57 of the remaining gap. A settle time of zero or less gives 1, meaning the target is
    /// reached in one tick with no division by zero.
    /// </summary>
    private static float ApproachFraction(float settleSeconds) =>
        settleSeconds <= 0 ? 1f : 1f - DeterministicMath.Exp(-(1f / 60f) / (settleSeconds / 3f));
}
