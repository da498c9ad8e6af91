// Stand-in for the Godot engine's part: runs the game's main script, DeadGround.Game.Main, in the
// stubs/Godot scene tree. Each line of standard input is a key name (pressed and released),
// "hold KEY", "release KEY", "tick N" (N physics frames) or "click TEXT" (the visible button whose
// text starts with TEXT); after each line it prints the visible labels and buttons. It ends at the
// end of input or when the game quits.
using System;
using System.Linq;
using DeadGround.Game;
using Godot;

var tree = new SceneTree();
tree.Root.AddChild(new Main());
Print();
while (!tree.Quitting && Console.ReadLine() is { } line)
{
    string[] words = line.Trim().Split(' ', 2);
    string rest = words.Length > 1 ? words[1] : "";
    if (words[0] == "tick")
    {
        for (int i = 0; i < int.Parse(rest) && !tree.Quitting; i++) tree.PhysicsFrame();
    }
    else if (words[0] == "click")
    {
        tree.VisibleNodes().OfType<Button>().FirstOrDefault(button => button.Text.StartsWith(rest))?.Click();
        tree.EndFrame();
    }
    else if (Enum.TryParse(words[0] is "hold" or "release" ? rest : words[0], out Key key))
    {
        if (words[0] != "release") tree.PushKey(key, true);
        if (words[0] != "hold") tree.PushKey(key, false);
    }
    else
    {
        Console.WriteLine($"? {line}");
        continue;
    }

    Print();
}

void Print()
{
    Console.WriteLine("----");
    foreach (Node node in tree.VisibleNodes())
    {
        if (node is Label { Text: not "" } label) Console.WriteLine(label.Text);
        if (node is Button button)
            Console.WriteLine($"[{button.Text.Replace("\n\n", " | ")}]" + (button.Modulate == new Color(1f, 1f, 1f) ? "" : $" {button.Modulate}"));
    }
}
