using System.Collections.Generic;
using DeadGround.Stats;

namespace DeadGround.Content;

/// <summary>In the order of the game's rarity colours, commonest first.</summary>
public enum Rarity
{
    Common,
    Uncommon,
    Rare,
    Legendary,
}

public enum UpgradeCategory
{
    Offence,
    Defence,
    Mobility,
    Utility,
}

/// <summary>The modifiers' SourceId is set to the upgrade's index when it is granted.</summary>
public sealed record UpgradeDef(string Id, string Name, string Description, Rarity Rarity, UpgradeCategory Category, IReadOnlyList<Modifier> Modifiers);

/// <summary>FireRate is shots a second, Range world units.</summary>
public sealed record WeaponDef(string Id, string Name, float Damage, float FireRate, float ProjectileSpeed, float Range);

public sealed record ArenaDef(string Id, string Name, float Width, float Height);

public sealed record EnemyDef(string Id, string Name, float Health, float Speed, float Radius, float ContactDamage);

/// <summary>A boss's health comes from the act it ends, not from here.</summary>
public sealed record BossDef(string Id, string Name, float Speed, float Radius, float ContactDamage, float ShotDamage, float ShotSpeed, int ShotIntervalTicks, int ShotCount);

/// <summary>BossTick counts from the act's start: 0 brings the boss at once.</summary>
public sealed record ActDef(int BossTick, float BossHealth);

/// <summary>
/// A level needs XpBase × Level^XpExponent experience; a kill drops Health × GemXpPerHealth; the
/// cards of an offer are drawn with RarityWeights indexed by Rarity.
/// </summary>
public sealed record ProgressionDef(float XpBase, float XpExponent, int CardsOffered, float GemXpPerHealth, IReadOnlyList<float> RarityWeights, IReadOnlyList<ActDef> Acts);

public sealed record DirectorDef(int SpawnIntervalTicks);
