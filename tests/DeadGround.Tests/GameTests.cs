/*
 * Drives the game's panels and main node through a scene tree by pushing key events and physics
 * frames. It then checks what each one reports through its events, its Selection or the text it
 * shows.
 */
using System.Linq;
using DeadGround.Content;
using DeadGround.Game;
using DeadGround.Run;
using Godot;
using Xunit;

namespace DeadGround.Tests;

public class GameTests
{
    private static readonly ContentPack Shipped = ContentPack.Shipped;
    /// <summary>
    /// xUnit builds a new instance for every test, so each test gets its own tree.
    /// </summary>
    private readonly SceneTree _tree = new();

    /// <summary>
    /// Each key is pushed as a press and then a release before the next key starts, so keys take
    /// effect one after another.
    /// </summary>
    private void Press(params Key[] keys)
    {
        foreach (Key key in keys)
        {
            _tree.PushKey(key, true);
            _tree.PushKey(key, false);
        }
    }

    /// <summary>
    /// Attaches the node under the tree root and hands it back typed, so a test can create and
    /// attach in one expression.
    /// </summary>
    private T Add<T>(T node) where T : Node
    {
        _tree.Root.AddChild(node);
        return node;
    }

    [Fact]
    public void PracticePanelKeysPickABossAnActAndAnArenaAndReportThem()
    {
        PracticePanel panel = Add(new PracticePanel());
        panel.Open(Shipped);
        PracticeFight? chosen = null;
        bool cancelled = false;
        panel.Chosen += fight => chosen = fight;
        panel.Cancelled += () => cancelled = true;

        // The expected selection shows that Left leaves the act at 1 and Up reaches the last
        // arena. Four Rights then end on the last act, and Down lands on open_field.
        Press(Key.Key2, Key.Left, Key.Up);
        Assert.Equal(new PracticeFight(Shipped.Bosses[1].Id, 1, Shipped.Arenas[Shipped.Arenas.Count - 1].Id), panel.Selection);
        Press(Key.Right, Key.Right, Key.Right, Key.Right, Key.Down, Key.Enter);
        Assert.Equal(new PracticeFight(Shipped.Bosses[1].Id, Shipped.Progression.Acts.Count, "open_field"), chosen);
        Assert.False(panel.Visible);

        panel.Open(Shipped);
        Press(Key.Escape);
        Assert.True(cancelled);
    }

    [Fact]
    public void OpenSwapsABossTheContentLacksForItsFirst()
    {
        PracticePanel panel = Add(new PracticePanel());
        panel.Open(Practice.Content(Shipped, "warden", 1));

        Assert.Equal(new PracticeFight("warden", 1, "open_field"), panel.Selection);
    }

    [Fact]
    public void UpgradePanelKeysPickOnlyAmongTheCardsShown()
    {
        UpgradePanel cards = Add(new UpgradePanel());
        int? chosen = null;
        cards.Chosen += card => chosen = card;
        UpgradeCard card = new(0, "Twin Shot", "", Rarity.Common, UpgradeCategory.Offence);
        cards.ShowCards([card, card, card]);
        // The second call replaces the first, so only two cards are live and Key3 must do nothing.
        // Key2 reports the zero-based index 1.
        cards.ShowCards([card, card]);

        Press(Key.Key3);
        Assert.Null(chosen);
        Press(Key.Key2);
        Assert.Equal(1, chosen);
    }

    [Fact]
    public void MainStartsTheChosenFightOnEnter()
    {
        Main main = Add(new Main());
        Press(Key.Enter);
        _tree.PhysicsFrame();

        Label hud = main.GetChildren().OfType<Label>().Single();
        Assert.StartsWith("Health 120/120 · Boss 1500 · Level 1 · 0:00", hud.Text);
    }
}
