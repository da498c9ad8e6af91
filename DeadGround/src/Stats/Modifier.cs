namespace DeadGround.Stats;

/// <summary>One line in a stack. Spells, gear, upgrades and passives all say this same thing.</summary>
/// <param name="SourceId">What to take it away again by.</param>
public readonly record struct Modifier(Stat Stat, ModifierOp Op, float Value, int SourceId);
