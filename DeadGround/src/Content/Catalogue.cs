using System;
using System.Collections.Generic;

namespace DeadGround.Content;

/// <summary>
/// A read-only list of defs, looked up by index in the simulation and by id everywhere else.
/// </summary>
public class Catalogue<T>(IReadOnlyList<T> items, Func<T, string> idOf)
{
    public int Count => items.Count;

    public T this[int index] => items[index];

    /// <summary>-1 when no def has that id.</summary>
    public int IndexOf(string id)
    {
        for (int i = 0; i < items.Count; i++)
        {
            if (idOf(items[i]) == id) return i;
        }

        return -1;
    }
}

public sealed class BossCatalogue(IReadOnlyList<BossDef> bosses) : Catalogue<BossDef>(bosses, boss => boss.Id);
