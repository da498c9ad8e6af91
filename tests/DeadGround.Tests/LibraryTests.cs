/*
 * Checks the run library without a scene: practice setup and content narrowing, the order in which
 * stats are folded, and how SimConfig turns seconds into per-tick values.
 */
using System;
using System.Linq;
using DeadGround.Content;
using DeadGround.Run;
using DeadGround.Stats;
using Xunit;

namespace DeadGround.Tests;

public class LibraryTests
{
    private static readonly ContentPack Shipped = ContentPack.Shipped;

    [Fact]
    public void StartGrantsEachActsLoadoutOnContentNarrowedToOneBossAndAct()
    {
        for (int act = 1; act <= Shipped.Progression.Acts.Count; act++)
        {
            // Every act in 1..Acts.Count must start with that act's loadout already taken and the
            // player at full health.
            Sim sim = Practice.Start(Shipped, "breaker", act, "open_field");
            Assert.Equal(Practice.Loadouts[act - 1], sim.Result().Upgrades.Select(u => u.Id));
            Assert.Equal(sim.Stats[Stat.MaxHealth], sim.PlayerHealth);

            ContentPack narrowed = Practice.Content(Shipped, "warden", act);
            Assert.Equal(1, narrowed.Bosses.Count);
            Assert.Equal("warden", narrowed.Bosses[0].Id);
            // The narrowed pack keeps a single act that carries the chosen act's boss health,
            // while its arenas are the same list object as the full pack's.
            Assert.Equal(new ActDef(0, Shipped.Progression.Acts[act - 1].BossHealth), Assert.Single(narrowed.Progression.Acts));
            Assert.Same(Shipped.Arenas, narrowed.Arenas);
        }

        Assert.Equal(3f, Practice.Start(Shipped, "breaker", 1, "open_field").Stats[Stat.ProjectileCount]);
    }

    [Fact]
    public void StartRejectsAnUnknownBossActOrArena()
    {
        Assert.Throws<ArgumentException>(() => Practice.Start(Shipped, "nobody", 1, "open_field"));
        // Acts are one-based, so 0 and Acts.Count + 1 both sit just outside the valid range.
        Assert.Throws<ArgumentOutOfRangeException>(() => Practice.Start(Shipped, "breaker", 0, "open_field"));
        Assert.Throws<ArgumentOutOfRangeException>(() => Practice.Start(Shipped, "breaker", Shipped.Progression.Acts.Count + 1, "open_field"));
        Assert.Throws<ArgumentException>(() => Practice.Start(Shipped, "breaker", 1, "nowhere"));
    }

    [Fact]
    public void StatBlockFoldsFlatThenPercentThenMultiplier()
    {
        var block = new StatBlock();
        block.SetBase(Stat.Damage, 100f);
        block.Recompute(ReadOnlySpan<Modifier>.Empty);
        Assert.Equal(100f, block[Stat.Damage]);

        // Worked: flat comes first, giving 100 + 20 = 120. The percents add up to 1 + 0.1 + 0.2 =
        // 1.3, giving 156. The multiplier then gives 156 × 1.5 = 234.
        block.Recompute(new Modifier[]
        {
            new(Stat.Damage, ModifierOp.Flat, 20f, 0),
            new(Stat.Damage, ModifierOp.AdditivePercent, 0.1f, 0),
            new(Stat.Damage, ModifierOp.AdditivePercent, 0.2f, 0),
            new(Stat.Damage, ModifierOp.Multiplicative, 1.5f, 0),
        });
        Assert.Equal(234f, block[Stat.Damage], 3);
    }

    [Fact]
    public void SimConfigTurnsSecondsIntoTickRules()
    {
        Assert.Equal(0.565f, SimConfig.Default.AccelerationFraction, 3);
        Assert.Equal(180, SimConfig.Default.DodgeCooldownTicks);
        // One second of dodge cooldown becomes 60 ticks, so the default of 180 ticks stands for
        // three seconds. A zero acceleration time gives a fraction of 1.
        Assert.Equal(60, new SimConfig { DodgeCooldownSeconds = 1f }.DodgeCooldownTicks);
        Assert.Equal(1f, new SimConfig { AccelerationSeconds = 0f }.AccelerationFraction);
    }
}
