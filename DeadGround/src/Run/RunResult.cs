using System.Collections.Generic;

namespace DeadGround.Run;

/// <summary>
/// Everything a finished run knows about itself. No maths lives in here: it is what
/// <see cref="Sim"/> collected, ready to be read.
/// </summary>
public sealed class RunResult
{
    /// <summary>
    /// The lists are kept as passed in, not copied. Index meanings follow whatever the Sim built
    /// them by.
    /// </summary>
    public RunResult(
        ulong seed,
        ulong contentHash,
        int ticks,
        SimStatus outcome,
        int level,
        float experience,
        int kills,
        IReadOnlyList<int> killsByType,
        IReadOnlyList<float> damageByType,
        IReadOnlyList<int> offersByUpgrade,
        int deathSource,
        IReadOnlyList<TakenUpgrade> upgrades,
        IReadOnlyList<int> arenas,
        int actsCleared)
    {
        Seed = seed;
        ContentHash = contentHash;
        Ticks = ticks;
        Outcome = outcome;
        Level = level;
        Experience = experience;
        Kills = kills;
        KillsByType = killsByType;
        DamageByType = damageByType;
        OffersByUpgrade = offersByUpgrade;
        DeathSource = deathSource;
        Upgrades = upgrades;
        Arenas = arenas;
        ActsCleared = actsCleared;
    }

    public ulong Seed { get; }

    public ulong ContentHash { get; }

    public int Ticks { get; }

    public SimStatus Outcome { get; }

    public int Level { get; }

    public float Experience { get; }

    public int Kills { get; }

    /// <summary>Indexed by enemy ordinal.</summary>
    public IReadOnlyList<int> KillsByType { get; }

    public IReadOnlyList<float> DamageByType { get; }

    /// <summary>How often each upgrade was shown, for checking the weighting did what it was told.</summary>
    public IReadOnlyList<int> OffersByUpgrade { get; }

    public int DeathSource { get; }

    public IReadOnlyList<TakenUpgrade> Upgrades { get; }

    /// <summary>Which arenas the player was taken through, in order.</summary>
    public IReadOnlyList<int> Arenas { get; }

    public int ActsCleared { get; }

    /// <summary>
    /// At 60 ticks a second a minute is 3600 ticks. For example, 18000 ticks read as 5 minutes.
    /// </summary>
    public float Minutes => Ticks / 3600f;

    /// <summary>
    /// Only PlayerWon counts. Every other status reads as not won.
    /// </summary>
    public bool Won => Outcome == SimStatus.PlayerWon;
}

/// <summary>
/// One upgrade taken during a run: its index and id, the tick it was taken on, and its level.
/// Ids are resolved now because a caller should never have to go back through the catalogue to
/// read what it produced.
/// </summary>
public readonly record struct TakenUpgrade(int UpgradeIndex, string Id, int Tick, int Level);
