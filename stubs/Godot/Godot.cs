// Stand-in for the Godot engine's C# API. The engine itself can't be had here (its C# package
// needs the native engine to run), so this holds only the members the game's scripts call, each
// plain: a node tree, the controls' properties, keys, and SceneTree playing the engine's loop for
// stubs/GodotHost and the tests. Nothing is drawn; layout and theme calls only take their arguments.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Godot;

public class Node
{
    private readonly List<Node> _children = new();
    private Node? _parent;
    private SceneTree? _tree;

    public virtual void _Ready() { }

    public virtual void _Input(InputEvent @event) { }

    public virtual void _UnhandledKeyInput(InputEvent @event) { }

    public virtual void _PhysicsProcess(double delta) { }

    /// <summary>A node entering the tree gets _Ready, after its children.</summary>
    public void AddChild(Node node)
    {
        node._parent = this;
        _children.Add(node);
        if (_tree is not null) node.Enter(_tree);
    }

    public void RemoveChild(Node node)
    {
        _children.Remove(node);
        node._parent = null;
    }

    public Node[] GetChildren() => [.. _children];

    public int GetChildCount() => _children.Count;

    /// <summary>Removed at the end of the frame.</summary>
    public void QueueFree() => _tree?.Freed.Add(this);

    public Viewport GetViewport() => _tree!.Root;

    public SceneTree GetTree() => _tree!;

    internal void Enter(SceneTree tree)
    {
        _tree = tree;
        foreach (Node child in GetChildren()) child.Enter(tree);
        _Ready();
    }

    internal void Free() => _parent?.RemoveChild(this);

    /// <summary>This node and everything below it, parents first; hidden branches left out when asked.</summary>
    internal IEnumerable<Node> Subtree(bool visibleOnly) =>
        visibleOnly && this is CanvasLayer { Visible: false } or CanvasItem { Visible: false }
            ? []
            : _children.ToArray().SelectMany(child => child.Subtree(visibleOnly)).Prepend(this);
}

public class Viewport : Node
{
    internal bool Handled;

    public void SetInputAsHandled() => Handled = true;
}

/// <summary>The engine's loop: keys, physics frames, and nodes freed at each frame's end.</summary>
public class SceneTree
{
    internal readonly List<Node> Freed = new();

    public SceneTree() => Root.Enter(this);

    public Viewport Root { get; } = new();

    public bool Quitting { get; private set; }

    public void Quit() => Quitting = true;

    /// <summary>The visible nodes, in tree order.</summary>
    public IEnumerable<Node> VisibleNodes() => Root.Subtree(true);

    /// <summary>
    /// A key goes to _Input from the last node of the tree to the first, then, while nothing has
    /// handled it, to _UnhandledKeyInput in the same order.
    /// </summary>
    public void PushKey(Key key, bool pressed)
    {
        if (pressed) Input.Held.Add(key);
        else Input.Held.Remove(key);
        var @event = new InputEventKey { Keycode = key, Pressed = pressed };
        Node[] nodes = Root.Subtree(false).Reverse().ToArray();
        Root.Handled = false;
        foreach (Node node in nodes.TakeWhile(_ => !Root.Handled)) node._Input(@event);
        foreach (Node node in nodes.TakeWhile(_ => !Root.Handled)) node._UnhandledKeyInput(@event);
        EndFrame();
    }

    public void PhysicsFrame()
    {
        foreach (Node node in Root.Subtree(false).ToArray()) node._PhysicsProcess(1.0 / 60.0);
        EndFrame();
    }

    public void EndFrame()
    {
        foreach (Node node in Freed) node.Free();
        Freed.Clear();
    }
}

public static class Input
{
    internal static readonly HashSet<Key> Held = new();

    public static bool IsKeyPressed(Key key) => Held.Contains(key);
}

public class InputEvent { }

public class InputEventKey : InputEvent
{
    public Key Keycode { get; init; }

    public bool Pressed { get; init; }

    public bool Echo { get; init; }
}

/// <summary>Key0 to Key9 are consecutive.</summary>
public enum Key
{
    None, Key0, Key1, Key2, Key3, Key4, Key5, Key6, Key7, Key8, Key9,
    A, D, P, S, W, Space, Enter, KpEnter, Escape, Left, Up, Right, Down,
}

public readonly record struct Vector2(float X, float Y);

public readonly record struct Color(float R, float G, float B, float A = 1f)
{
    /// <summary>From an html code, "rrggbb".</summary>
    public Color(string html) : this(Channel(html, 0), Channel(html, 2), Channel(html, 4)) { }

    public override string ToString() => $"({R}, {G}, {B}, {A})";

    private static float Channel(string html, int at) => Convert.ToInt32(html.Substring(at, 2), 16) / 255f;
}

public enum HorizontalAlignment { Left, Center, Right }

public static class TextServer
{
    public enum AutowrapMode { Off, WordSmart }
}

public class CanvasLayer : Node
{
    public int Layer { get; set; }

    public bool Visible { get; set; } = true;
}

public class CanvasItem : Node
{
    public bool Visible { get; set; } = true;

    public Color Modulate { get; set; } = new(1f, 1f, 1f);
}

public class Control : CanvasItem
{
    public enum FocusModeEnum { None, All }

    public enum MouseFilterEnum { Stop, Ignore }

    public enum LayoutPreset { FullRect }

    public Vector2 CustomMinimumSize { get; set; }

    public FocusModeEnum FocusMode { get; set; }

    public MouseFilterEnum MouseFilter { get; set; }

    public void SetAnchorsPreset(LayoutPreset preset) { }

    public void AddThemeConstantOverride(string name, int value) { }

    public void AddThemeColorOverride(string name, Color color) { }
}

public class CenterContainer : Control { }

public class VBoxContainer : Control { }

public class HBoxContainer : Control { }

public class ColorRect : Control
{
    public Color Color { get; set; }
}

public class Label : Control
{
    public string Text { get; set; } = "";

    public HorizontalAlignment HorizontalAlignment { get; set; }

    public TextServer.AutowrapMode AutowrapMode { get; set; }
}

public class Button : Control
{
    public string Text { get; set; } = "";

    public TextServer.AutowrapMode AutowrapMode { get; set; }

    public event Action? Pressed;

    /// <summary>What a click on the button does.</summary>
    public void Click() => Pressed?.Invoke();
}
