using System;
using DeadGround.Content;
using DeadGround.Core;
using DeadGround.Run;
using DeadGround.Stats;
using Godot;

namespace DeadGround.Game;

/// <summary>
/// The main scene's script: opens the practice picker, plays the chosen fight a physics frame at a
/// time while no panel shows, and shows the level-up cards when the fight offers them.
/// </summary>
public partial class Main : Node
{
    private readonly ContentPack _content = ContentPack.Shipped;
    private PracticePanel _practice = null!;
    private UpgradePanel _cards = null!;
    private Label _hud = null!;

    /// <summary>The fight on, if any; null once it has ended.</summary>
    private Sim? _sim;

    public override void _Ready()
    {
        AddChild(_hud = new Label());
        AddChild(_cards = new UpgradePanel());
        AddChild(_practice = new PracticePanel());
        _practice.Chosen += fight =>
        {
            _sim = Practice.Start(_content, fight.Boss, fight.Act, fight.Arena);
            ShowHud(_sim);
        };
        // Cancelling the picker with a fight on goes back to the fight.
        _practice.Cancelled += () =>
        {
            if (_sim is null) GetTree().Quit();
        };
        _cards.Chosen += card =>
        {
            _sim!.Choose(card);
            _cards.HideCards();
        };
        _practice.Open(_content);
    }

    public override void _UnhandledKeyInput(InputEvent @event)
    {
        if (_sim is not null && @event is InputEventKey { Pressed: true, Echo: false, Keycode: Key.P }) _practice.Open(_content);
    }

    /// <summary>W A S D move, the arrow keys aim and fire, Space dodges.</summary>
    public override void _PhysicsProcess(double delta)
    {
        if (_sim is null || _practice.Visible || _cards.Visible) return;
        Vec2 aim = Axis(Key.Left, Key.Right, Key.Up, Key.Down);
        _sim.Step(new InputFrame(Axis(Key.A, Key.D, Key.W, Key.S).Normalized(), aim, aim.Length > 0f, Input.IsKeyPressed(Key.Space)));
        ShowHud(_sim);
        if (_sim.Status == SimStatus.ChoosingUpgrade) _cards.ShowCards(_sim.Offer);
        if (_sim.Status is SimStatus.PlayerWon or SimStatus.PlayerDied)
        {
            _sim = null;
            _practice.Open(_content);
        }
    }

    private static Vec2 Axis(Key negativeX, Key positiveX, Key negativeY, Key positiveY) =>
        new((Input.IsKeyPressed(positiveX) ? 1f : 0f) - (Input.IsKeyPressed(negativeX) ? 1f : 0f),
            (Input.IsKeyPressed(positiveY) ? 1f : 0f) - (Input.IsKeyPressed(negativeY) ? 1f : 0f));

    private void ShowHud(Sim sim)
    {
        string time = TimeSpan.FromSeconds(sim.Tick / 60).ToString(@"m\:ss");
        _hud.Text = sim.Status switch
        {
            SimStatus.PlayerWon => $"Won in {time}",
            SimStatus.PlayerDied => $"Died at {time}",
            _ => $"Health {sim.PlayerHealth:0}/{sim.Stats[Stat.MaxHealth]:0} · Boss {sim.BossHealth:0} · Level {sim.Level} · {time}"
                + $" · you ({sim.PlayerPosition.X:0}, {sim.PlayerPosition.Y:0}) · boss ({sim.BossPosition.X:0}, {sim.BossPosition.Y:0})",
        };
    }
}
