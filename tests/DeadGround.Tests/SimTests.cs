/*
 * Plays practice fights through the simulation with scripted input and checks the outcome, the
 * level-up offers and that a seed repeats its run. Play steps a Sim until it ends and answers each
 * upgrade offer with the first card. FireAtBoss aims each shot from the player straight at the
 * boss.
 */
using System;
using System.Linq;
using DeadGround.Content;
using DeadGround.Run;
using Xunit;

namespace DeadGround.Tests;

public class SimTests
{
    private static readonly ContentPack Shipped = ContentPack.Shipped;

    /// <summary>
    /// No movement, aim along the vector from player to boss, fire held and the fourth flag false.
    /// </summary>
    private static InputFrame FireAtBoss(Sim sim) => new(default, sim.BossPosition - sim.PlayerPosition, true, false);

    /// <summary>Steps until the run ends, taking the first card of every offer.</summary>
    private static RunResult Play(Sim sim, Func<Sim, InputFrame> input)
    {
        // The loop stops after 36000 iterations even if the run has not ended, and each card
        // choice uses up an iteration just as a step does.
        for (int i = 0; i < 36000 && sim.Status is SimStatus.Running or SimStatus.ChoosingUpgrade; i++)
        {
            if (sim.Status == SimStatus.ChoosingUpgrade) sim.Choose(0);
            else sim.Step(input(sim));
        }

        return sim.Result();
    }

    [Fact]
    public void HoldingFireOnTheBossWinsThePracticeFight()
    {
        RunResult result = Play(Practice.Start(Shipped, "breaker", 1, "open_field"), FireAtBoss);

        Assert.True(result.Won);
        Assert.Equal(1, result.ActsCleared);
        // A win is expected to record exactly one kill in slot Enemies.Count, the index just after
        // the enemy types.
        Assert.Equal(1, result.KillsByType[Shipped.Enemies.Count]);
    }

    [Fact]
    public void StandingIdleDies()
    {
        RunResult result = Play(Practice.Start(Shipped, "breaker", 1, "open_field"), _ => InputFrame.Idle);

        Assert.Equal(SimStatus.PlayerDied, result.Outcome);
        // The bound is inclusive, so the death source may be any enemy type or slot Enemies.Count.
        Assert.InRange(result.DeathSource, 0, Shipped.Enemies.Count);
        Assert.True(result.DamageByType[result.DeathSource] > 0f);
    }

    [Fact]
    public void ExperienceRaisesTheLevelAndOffersDistinctCardsUntilOneIsChosen()
    {
        Sim sim = Practice.Start(Shipped, "breaker", 2, "open_field");
        while (sim.Status == SimStatus.Running) sim.Step(FireAtBoss(sim));

        Assert.Equal(SimStatus.ChoosingUpgrade, sim.Status);
        Assert.Equal(2, sim.Level);
        Assert.Equal(Shipped.Progression.CardsOffered, sim.Offer.Select(card => card.UpgradeIndex).Distinct().Count());
        Assert.Equal(Shipped.Progression.CardsOffered, sim.Result().OffersByUpgrade.Sum());

        int tick = sim.Tick;
        sim.Step(FireAtBoss(sim));
        // While an offer is open, Step must leave the tick unchanged.
        Assert.Equal(tick, sim.Tick);

        UpgradeCard taken = sim.Offer[1];
        sim.Choose(1);
        Assert.Equal(SimStatus.Running, sim.Status);
        Assert.Empty(sim.Offer);
        // The taken card is recorded with the tick at which it was chosen and level 2.
        Assert.Equal(new TakenUpgrade(taken.UpgradeIndex, Shipped.Upgrades[taken.UpgradeIndex].Id, tick, 2), sim.Result().Upgrades[^1]);
    }

    [Fact]
    public void OneSeedGivesOneRun()
    {
        RunResult first = Play(Practice.Start(Shipped, "hive_queen", 2, "the_pit", 42UL), FireAtBoss);
        RunResult second = Play(Practice.Start(Shipped, "hive_queen", 2, "the_pit", 42UL), FireAtBoss);

        // Digest joins the outcome, tick count, experience and all three per-type tallies, so any
        // divergence between the two runs shows up in one string comparison.
        Assert.Equal(Digest(first), Digest(second));
    }

    private static string Digest(RunResult r) =>
        $"{r.Outcome} {r.Ticks} {r.Experience} {string.Join(",", r.KillsByType)} {string.Join(",", r.DamageByType)} {string.Join(",", r.OffersByUpgrade)}";
}
