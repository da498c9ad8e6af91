/*
 * Runs a hidden overlay for choosing the boss, act and arena of a practice fight, and reports the
 * choice through the Chosen or Cancelled events. _Ready must run first, because it creates the
 * column that Build fills. Open takes a content pack, corrects the stored selection against it,
 * rebuilds the rows and shows the overlay. Buttons and keys then replace the immutable Selection
 * with a copy made by `with`, and call Refresh to recolour the buttons and rewrite the loadout
 * line. Starting or cancelling hides the overlay before the event is raised.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DeadGround.Content;
using DeadGround.Run;
using Godot;

namespace DeadGround.Game;

/// <summary>Picks what to practise before the fight.</summary>
public partial class PracticePanel : CanvasLayer
{
    /// <summary>
    /// Kept between openings, so the last choice is offered again; Open replaces the boss and arena
    /// when the pack has no entry matching them.
    /// </summary>
    public PracticeFight Selection { get; private set; } = new("breaker", 1, "open_field");

    public event Action<PracticeFight>? Chosen;
    public event Action? Cancelled;

    /// <summary>
    /// Highlight colour for the chosen button in each row; Unselected also dims the hint and
    /// loadout labels.
    /// </summary>
    private static readonly Color Selected = new(1.0f, 0.85f, 0.40f);
    private static readonly Color Unselected = new(1.0f, 1.0f, 1.0f, 0.70f);

    /// <summary>
    /// Each list is built in the same order as its content list, and Refresh relies on that: boss
    /// button i matches Bosses[i], arena button i matches Arenas[i], and act button i stands for
    /// act i + 1.
    /// </summary>
    private readonly List<Button> _bossButtons = new();
    private readonly List<Button> _actButtons = new();
    private readonly List<Button> _arenaButtons = new();

    private VBoxContainer _column = null!;
    private Label _build = null!;
    private ContentPack _content = null!;

    public override void _Ready()
    {
        Layer = 6;
        Visible = false;

        // MouseFilter Stop makes this full-screen rect take the clicks instead of letting them
        // through to whatever lies underneath.
        var dim = new ColorRect { Color = new Color(0, 0, 0, 0.75f), MouseFilter = Control.MouseFilterEnum.Stop };
        dim.SetAnchorsPreset(Control.LayoutPreset.FullRect);
        AddChild(dim);

        var center = new CenterContainer();
        center.SetAnchorsPreset(Control.LayoutPreset.FullRect);
        AddChild(center);

        _column = new VBoxContainer();
        _column.AddThemeConstantOverride("separation", 14);
        center.AddChild(_column);
    }

    public void Open(ContentPack content)
    {
        _content = content;
        // If the boss id is not in the pack, the first boss is used instead; the arena below is
        // handled the same way.
        if (_content.Bosses.IndexOf(Selection.Boss) < 0) Selection = Selection with { Boss = _content.Bosses[0].Id };
        if (_content.Arenas.IndexOf(Selection.Arena) < 0) Selection = Selection with { Arena = _content.Arenas[0].Id };
        Build();
        Visible = true;
    }

    public override void _Input(InputEvent @event)
    {
        if (!Visible || @event is not InputEventKey key) return;
        // Marked handled before the press check, so releases and echoes are also kept from other
        // nodes while the panel is open.
        GetViewport().SetInputAsHandled();
        if (!key.Pressed || key.Echo) return;

        if (key.Keycode == Key.Space || key.Keycode == Key.Enter || key.Keycode == Key.KpEnter) Start();
        else if (key.Keycode == Key.Escape || key.Keycode == Key.P)
        {
            Visible = false;
            Cancelled?.Invoke();
        }
        else if (key.Keycode == Key.Left) StepAct(-1);
        else if (key.Keycode == Key.Right) StepAct(1);
        else if (key.Keycode == Key.Up) StepArena(-1);
        else if (key.Keycode == Key.Down) StepArena(1);
        else
        {
            // Number keys map to boss positions from Key1, so pressing 3 gives index 2; other keys
            // give an index outside the range and are ignored.
            int index = (int)key.Keycode - (int)Key.Key1;
            if (index >= 0 && index < _content.Bosses.Count)
            {
                Selection = Selection with { Boss = _content.Bosses[index].Id };
                Refresh();
            }
        }
    }

    private void StepAct(int by)
    {
        // Clamped rather than wrapped: Left at act 1 stays at act 1, and Right at the last act
        // stays there.
        int act = Math.Clamp(Selection.Act + by, 1, _content.Progression.Acts.Count);
        Selection = Selection with { Act = act };
        Refresh();
    }

    private void StepArena(int by)
    {
        int count = _content.Arenas.Count;
        // Wraps around: with 3 arenas at index 0, Up gives (0 - 1 + 3) % 3 = 2; adding count keeps
        // the left side non-negative, because C# % keeps the sign.
        int i = (_content.Arenas.IndexOf(Selection.Arena) + by + count) % count;
        Selection = Selection with { Arena = _content.Arenas[i].Id };
        Refresh();
    }

    private void Start()
    {
        // Hidden before Chosen is raised, so _Input ignores keys from then on.
        Visible = false;
        Chosen?.Invoke(Selection);
    }

    private void Build()
    {
        // QueueFree removes the old children only at the end of the frame, but the lists are
        // cleared at once, so Refresh touches only the new buttons.
        foreach (var child in _column.GetChildren()) child.QueueFree();
        _bossButtons.Clear();
        _actButtons.Clear();
        _arenaButtons.Clear();

        _column.AddChild(new Label { Text = "Boss practice", HorizontalAlignment = HorizontalAlignment.Center });

        var bossRow = Row("Boss");
        for (int i = 0; i < _content.Bosses.Count; i++)
        {
            string id = _content.Bosses[i].Id;
            _bossButtons.Add(Choice(bossRow, $"{i + 1}. {_content.Bosses[i].Name}", () => Selection = Selection with { Boss = id }));
        }

        var actRow = Row("Act");
        for (int act = 1; act <= _content.Progression.Acts.Count; act++)
        {
            // The for variable is shared by every pass, so each closure needs its own copy;
            // without it, every act button would set the value the loop ended on.
            int captured = act;
            _actButtons.Add(Choice(actRow, $"Act {act} · {_content.Progression.Acts[act - 1].BossHealth:0} health",
                () => Selection = Selection with { Act = captured }));
        }

        var arenaRow = Row("Arena");
        for (int i = 0; i < _content.Arenas.Count; i++)
        {
            string id = _content.Arenas[i].Id;
            _arenaButtons.Add(Choice(arenaRow, _content.Arenas[i].Name, () => Selection = Selection with { Arena = id }));
        }

        // Rebuilt on each Build; Refresh fills in its text.
        _build = new Label { AutowrapMode = TextServer.AutowrapMode.WordSmart, CustomMinimumSize = new Vector2(900, 0), Modulate = Unselected };
        _column.AddChild(_build);

        var fight = new Button { Text = "Fight", CustomMinimumSize = new Vector2(200, 44) };
        fight.Pressed += Start;
        var buttons = new CenterContainer();
        buttons.AddChild(fight);
        _column.AddChild(buttons);

        _column.AddChild(new Label
        {
            Text = $"1 to {_content.Bosses.Count} boss  ·  ← → act  ·  ↑ ↓ arena  ·  enter to fight  ·  esc back",
            HorizontalAlignment = HorizontalAlignment.Center,
            Modulate = Unselected,
        });

        Refresh();
    }

    /// <summary>
    /// Adds a labelled row to the column at call time, so the rows appear in the order Build calls
    /// this.
    /// </summary>
    private HBoxContainer Row(string name)
    {
        var row = new HBoxContainer();
        row.AddThemeConstantOverride("separation", 8);
        row.AddChild(new Label { Text = name, CustomMinimumSize = new Vector2(60, 0) });
        _column.AddChild(row);
        return row;
    }

    private Button Choice(HBoxContainer row, string text, Action select)
    {
        // FocusMode None keeps these buttons from taking keyboard focus.
        var button = new Button { Text = text, FocusMode = Control.FocusModeEnum.None };
        // After any choice, the highlights and the loadout line are brought up to date.
        button.Pressed += () =>
        {
            select();
            Refresh();
        };
        row.AddChild(button);
        return button;
    }

    private void Refresh()
    {
        for (int i = 0; i < _bossButtons.Count; i++)
            _bossButtons[i].Modulate = _content.Bosses[i].Id == Selection.Boss ? Selected : Unselected;
        for (int i = 0; i < _actButtons.Count; i++)
            _actButtons[i].Modulate = i + 1 == Selection.Act ? Selected : Unselected;
        for (int i = 0; i < _arenaButtons.Count; i++)
            _arenaButtons[i].Modulate = _content.Arenas[i].Id == Selection.Arena ? Selected : Unselected;

        // The loadout depends only on the act: act 2 reads Practice.Loadouts[1].
        _build.Text = "Pistol, with: " + Describe(Practice.Loadouts[Selection.Act - 1]);
    }

    private string Describe(IReadOnlyList<string> loadout)
    {
        // group duplicates so repeated upgrades read as "name ×count"
        var counts = new Dictionary<string, int>();
        // Keeps the first-seen order, because the counts dictionary is not used for ordering: [a,
        // b, a] reads "A ×2, B".
        var order = new List<string>();
        foreach (var upgrade in loadout)
        {
            if (counts.TryGetValue(upgrade, out int n)) counts[upgrade] = n + 1;
            else
            {
                counts[upgrade] = 1;
                order.Add(upgrade);
            }
        }

        var parts = new List<string>();
        foreach (var id in order)
        {
            int index = _content.Upgrades.IndexOf(id);
            // An id missing from the pack's upgrades is shown as the raw id.
            string name = index >= 0 ? _content.Upgrades[index].Name : id;
            parts.Add(counts[id] > 1 ? $"{name} ×{counts[id]}" : name);
        }
        return string.Join(", ", parts);
    }
}

/// <param name="Boss">a boss id</param>
public sealed record PracticeFight(string Boss, int Act, string Arena);
