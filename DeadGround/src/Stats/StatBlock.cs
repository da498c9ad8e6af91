using System;

namespace DeadGround.Stats;

/// <summary>
/// The player's numbers, folded for the simulation to read.
///
/// The three buckets are kept separate rather than applied left to right: flat terms are added
/// to the base, additive percentages are summed before they scale it, and multipliers are
/// multiplied together. A stat with nothing on it is exactly its base.
/// </summary>
public sealed class StatBlock
{
    private const int StatCount = 17;

    private readonly float[] _base = new float[StatCount];
    private readonly float[] _final = new float[StatCount];
    private readonly float[] _flat = new float[StatCount];
    private readonly float[] _additive = new float[StatCount];
    private readonly float[] _multiplicative = new float[StatCount];

    public StatBlock()
    {
        // Folding an empty stack here makes the indexer return each base straight away. Every base
        // starts at zero until SetBase and the next Recompute.
        Recompute(ReadOnlySpan<Modifier>.Empty);
    }

    public float this[Stat stat] => _final[(int)stat];

    public float BaseOf(Stat stat) => _base[(int)stat];

    /// <summary>
    /// This does not refresh the folded value. The new base is only read after the next Recompute.
    /// </summary>
    public void SetBase(Stat stat, float value)
    {
        _base[(int)stat] = value;
    }

    public void Recompute(ReadOnlySpan<Modifier> modifiers)
    {
        for (int i = 0; i < StatCount; i++)
        {
            _flat[i] = 0;
            _additive[i] = 0;
            // The multiplier bucket is a product, so it starts at 1. Starting at 0 would zero
            // every stat.
            _multiplicative[i] = 1;
        }

        foreach (Modifier modifier in modifiers)
        {
            int i = (int)modifier.Stat;
            // An op outside these three cases adds nothing to any bucket.
            switch (modifier.Op)
            {
                case ModifierOp.Flat:
                    _flat[i] += modifier.Value;
                    break;
                case ModifierOp.AdditivePercent:
                    _additive[i] += modifier.Value;
                    break;
                case ModifierOp.Multiplicative:
                    _multiplicative[i] *= modifier.Value;
                    break;
            }
        }

        for (int i = 0; i < StatCount; i++)
        {
            // For example, base 100 with flat +20, percentages 0.1 and 0.2, and a ×1.5 multiplier
            // gives (100 + 20) × 1.3 × 1.5 = 234.
            _final[i] = (_base[i] + _flat[i]) * (1 + _additive[i]) * _multiplicative[i];
        }
    }
}
