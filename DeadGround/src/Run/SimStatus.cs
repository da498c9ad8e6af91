using DeadGround.Content;

namespace DeadGround.Run;

/// <summary>Where a run stands; Step only moves it on while Running.</summary>
public enum SimStatus
{
    Running,
    ChoosingUpgrade,
    PlayerWon,
    PlayerDied,
}

/// <summary>The things a tick of Step reports in Sim.Events.</summary>
public enum SimEventKind
{
    Shot,
    Hit,
    Kill,
    PlayerHit,
    Dodge,
    Pickup,
    LevelUp,
    BossArrived,
    ActCleared,
}

/// <summary>One card of a level-up offer, carrying what the card shows.</summary>
public readonly record struct UpgradeCard(int UpgradeIndex, string Name, string Description, Rarity Rarity, UpgradeCategory Category);
