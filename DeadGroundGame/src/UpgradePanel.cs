/*
 * Shows upgrade cards as buttons on a hidden overlay and reports the chosen card's position
 * through Chosen, picked by click or by keys 1 to 3. ShowCards swaps in the new cards and shows
 * the panel. Making a choice does not hide the panel, which stays open until HideCards is called.
 * Each card's text colour follows its rarity.
 */
using System;
using System.Collections.Generic;
using DeadGround.Run;
using Godot;

namespace DeadGround.Game;

/// <summary>The three-card level-up picker.</summary>
public partial class UpgradePanel : CanvasLayer
{
    /// <summary>
    /// Indexed by the rarity's integer value in BuildCard, so rarities must map to 0 to 3.
    /// </summary>
    internal static readonly Color[] RarityColours = [new("9aa4b2"), new("6fc3e8"), new("c98bf0"), new("f0c05a")];

    public event Action<int>? Chosen;

    private HBoxContainer _row = null!;

    public override void _Ready()
    {
        Layer = 5;
        Visible = false;

        var center = new CenterContainer();
        center.SetAnchorsPreset(Control.LayoutPreset.FullRect);
        AddChild(center);

        var column = new VBoxContainer();
        center.AddChild(column);
        column.AddChild(new Label { Text = "Level up", HorizontalAlignment = HorizontalAlignment.Center });

        _row = new HBoxContainer();
        _row.AddThemeConstantOverride("separation", 16);
        column.AddChild(_row);
    }

    /// <summary>
    /// Replaces the row's cards with these and shows the panel. The old cards leave the row at once
    /// rather than at frame end, since the key handler counts the row's children.
    /// </summary>
    public void ShowCards(IReadOnlyList<UpgradeCard> cards)
    {
        foreach (Node child in _row.GetChildren())
        {
            _row.RemoveChild(child);
            child.QueueFree();
        }

        for (int i = 0; i < cards.Count; i++) _row.AddChild(BuildCard(cards[i], i));
        Visible = true;
    }

    public void HideCards() => Visible = false;

    public override void _UnhandledKeyInput(InputEvent @event)
    {
        // Only fresh presses count, and only while the panel is shown; held-key repeats are
        // ignored.
        if (!Visible || @event is not InputEventKey { Pressed: true, Echo: false } key) return;
        int index = key.Keycode switch
        {
            Key.Key1 => 0,
            Key.Key2 => 1,
            Key.Key3 => 2,
            _ => -1,
        };
        // Checked against the number of cards, so key 3 does nothing when only two cards are
        // shown.
        if (index >= 0 && index < _row.GetChildCount()) Chosen?.Invoke(index);
    }

    private Control BuildCard(in UpgradeCard card, int index)
    {
        var button = new Button
        {
            CustomMinimumSize = new Vector2(220, 150),
            Text = $"{index + 1}. {card.Name}\n\n{card.Description}\n\n{Describe(card)}",
            AutowrapMode = TextServer.AutowrapMode.WordSmart,
        };
        button.AddThemeColorOverride("font_color", RarityColours[(int)card.Rarity]);
        // The index parameter is captured, so each button reports its own position in the row.
        button.Pressed += () => Chosen?.Invoke(index);
        return button;
    }

    /// <summary>
    /// Both enum names are lowercased and joined with a dot, making the card's last line.
    /// </summary>
    private static string Describe(in UpgradeCard card)
        => $"{card.Rarity.ToString().ToLowerInvariant()} · {card.Category.ToString().ToLowerInvariant()}";
}
