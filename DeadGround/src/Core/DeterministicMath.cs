using System;

namespace DeadGround.Core;

/// <summary>
/// The transcendental functions the simulation needs, built from plain arithmetic (a range
/// reduction and a short series) so that every machine computes the same bits for a seed. The
/// runtime's own versions may differ between platforms in the last place.
/// </summary>
public static class DeterministicMath
{
    private const double Ln2 = 0.6931471805599453;
    private const double TwoPi = 6.283185307179586;

    /// <summary>e^x as 2^k e^r with |r| at most ln2 / 2.</summary>
    public static float Exp(float x)
    {
        double k = Math.Round(x / Ln2);
        double r = x - k * Ln2;
        double term = 1, sum = 1;
        for (int n = 1; n < 14; n++)
        {
            term *= r / n;
            sum += term;
        }

        return (float)Math.ScaleB(sum, (int)k);
    }

    /// <summary>b^e for b above zero, as e^(e ln b).</summary>
    public static float Pow(float b, float e) => Exp((float)(e * Log(b)));

    /// <summary>sin x with x brought into [-π, π] first.</summary>
    public static float Sin(float x)
    {
        double r = x - TwoPi * Math.Round(x / TwoPi);
        double term = r, sum = r;
        for (int n = 1; n < 12; n++)
        {
            term *= -r * r / ((2 * n) * (2 * n + 1));
            sum += term;
        }

        return (float)sum;
    }

    public static float Cos(float x) => Sin(x + MathF.PI / 2f);

    /// <summary>ln x as e ln2 + 2 atanh((m - 1) / (m + 1)) with x = m 2^e and m in [1, 2).</summary>
    private static double Log(double x)
    {
        int e = Math.ILogB(x);
        double m = Math.ScaleB(x, -e);
        double s = (m - 1) / (m + 1);
        double term = s, sum = s;
        for (int n = 3; n < 30; n += 2)
        {
            term *= s * s;
            sum += term / n;
        }

        return e * Ln2 + 2 * sum;
    }
}
