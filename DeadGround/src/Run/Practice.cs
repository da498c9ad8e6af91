using System;
using System.Collections.Generic;
using System.Linq;
using DeadGround.Content;

namespace DeadGround.Run;

/// <summary>
/// Play a boss fight rather than walk to it.
///
/// This builds a run whose content holds one boss and one act, carrying that act's boss health,
/// and hands the player a fixed weapon and loadout, so the fight can be played, watched and tuned
/// without the run in front of it. <see cref="Content"/> is the narrowed content it is played with.
/// </summary>
public static class Practice
{
    /// <summary>
    /// The weapon it is played with.
    ///
    /// Fixed rather than chosen so that comparing two bosses compares the bosses.
    /// </summary>
    public const string Weapon = "pistol";

    /// <summary>
    /// The upgrades each act's boss is fought with, indexed by act minus one and granted in order
    /// by <see cref="Start"/>. Each entry must name an upgrade in the content's catalogue.
    /// </summary>
    public static IReadOnlyList<IReadOnlyList<string>> Loadouts { get; } =
    [
        [
            "twin_shot",
            "twin_shot",
            "sharper_rounds",
            "sharper_rounds",
            "fleet",
            "thick_hide",
            "piercing_rounds",
            "keen_study",
            "running_shoes",
            "reinforced_frame",
            "heavy_slugs",
            "wide_pockets",
        ],
        [
            "prism",
            "sharper_rounds",
            "sharper_rounds",
            "sharper_rounds",
            "thick_hide",
            "thick_hide",
            "twin_shot",
            "twin_shot",
            "fleet",
            "fleet",
            "piercing_rounds",
            "piercing_rounds",
            "keen_study",
            "rangefinder",
            "running_shoes",
            "reinforced_frame",
            "heavy_slugs",
            "wide_pockets",
            "second_skin",
            "scholar",
            "constitution",
            "tailwind",
            "quick_recovery",
            "ablative_layer",
            "rapid_cycling",
            "phase_roll",
        ],
        [
            "prism",
            "riposte",
            "sharper_rounds",
            "sharper_rounds",
            "sharper_rounds",
            "sharper_rounds",
            "thick_hide",
            "thick_hide",
            "thick_hide",
            "fleet",
            "fleet",
            "fleet",
            "second_skin",
            "second_skin",
            "twin_shot",
            "twin_shot",
            "piercing_rounds",
            "piercing_rounds",
            "keen_study",
            "keen_study",
            "running_shoes",
            "running_shoes",
            "rangefinder",
            "rangefinder",
            "reinforced_frame",
            "reinforced_frame",
            "heavy_slugs",
            "quick_recovery",
            "wide_pockets",
            "ablative_layer",
            "rapid_cycling",
            "adrenal_surge",
            "constitution",
            "scholar",
            "tailwind",
            "magnet_core",
            "echo",
            "phase_roll",
            "salvage",
            "scavenger",
            "bulwark",
            "deep_pockets",
            "long_stride",
            "explosive",
            "extra_barrel",
        ],
    ];

    /// <summary>
    /// The instance for one fight: the boss's own catalogue, its own health, and its arena.
    /// </summary>
    public static Sim Start(ContentPack shipped, string boss, int act, string arena, ulong seed = 1UL)
    {
        // Content throws first, for an unknown boss or an act outside 1 to the number of acts. So
        // act is at least 1 below.
        ContentPack content = Content(shipped, boss, act);
        // The arena is looked up in the narrowed pack, which carries the shipped arena list as it
        // is.
        int entrance = content.Arenas.IndexOf(arena);
        if (entrance < 0)
        {
            throw new ArgumentException($"There is no arena called '{arena}'.", nameof(arena));
        }

        var sim = new Sim(seed, content, content.Weapons.IndexOf(Weapon), entrance);
        // Loadouts is indexed by act minus one. Ids are granted in list order, and a repeated id
        // is granted once for each time it appears.
        foreach (string id in Loadouts[act - 1])
        {
            int at = content.Upgrades.IndexOf(id);
            if (at < 0)
            {
                // Throwing here abandons a Sim that has already been given part of its loadout.
                // The caller never receives it.
                throw new InvalidOperationException(
                    $"The act {act} loadout names '{id}', which is not an upgrade.");
            }

            sim.Grant(at);
        }

        return sim;
    }

    /// <summary>The run that exists, with one act and one boss in it and a health to match.</summary>
    public static ContentPack Content(ContentPack shipped, string boss, int act)
    {
        // A boss that is not in the shipped catalogue fails before anything is built.
        int which = shipped.Bosses.IndexOf(boss);
        if (which < 0)
        {
            throw new ArgumentException($"There is no boss called '{boss}'.", nameof(boss));
        }

        // Acts are counted from 1, matching the "act minus one" indexing of Loadouts.
        if (act < 1 || act > shipped.Progression.Acts.Count)
        {
            throw new ArgumentOutOfRangeException(nameof(act), act, $"There are {shipped.Progression.Acts.Count} acts.");
        }

        // The narrowed catalogue holds only this boss.
        BossDef[] alone = [shipped.Bosses[which]];
        ProgressionDef p = shipped.Progression;
        // Only progression and bosses are replaced. The single act keeps the chosen act's boss
        // health, so a later act's boss is fought at that act's health even though the run now has
        // one act. Every other part of the pack is passed through unchanged.
        return new ContentPack(
            shipped.Config,
            shipped.Upgrades,
            new ProgressionDef(p.XpBase, p.XpExponent, p.CardsOffered, p.GemXpPerHealth, p.RarityWeights, [new ActDef(0, p.Acts[act - 1].BossHealth)]),
            shipped.Enemies,
            shipped.Director,
            shipped.Hash,
            shipped.Weapons,
            shipped.Arenas,
            new BossCatalogue(alone));
    }
}
