namespace DeadGround.Stats;

/// <summary>Every number of the player's that upgrades can change; StatBlock holds one of each.</summary>
public enum Stat
{
    MaxHealth,
    Regeneration,
    Armor,
    MoveSpeed,
    DodgeDistance,
    DodgeCooldown,
    Damage,
    FireRate,
    ProjectileCount,
    ProjectileSpeed,
    ProjectileSize,
    Range,
    Pierce,
    Knockback,
    PickupRadius,
    XpGain,
    Thorns,
}

/// <summary>Which bucket of the fold a modifier goes into.</summary>
public enum ModifierOp
{
    Flat,
    AdditivePercent,
    Multiplicative,
}
