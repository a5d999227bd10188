/*
 * Hooke: the pattern search of Hooke and Jeeves in one variable (absent; standard definition).
 * From the interior point it probes one step to either side; an improvement is followed by pattern
 * moves (the last move repeated from the new base, probed again) while they improve, otherwise the
 * step is halved. The search stays inside [ax, cx] and ends when the step falls below the
 * tolerance relative to x (with Zeps as its absolute part, as in Brent).
 */
using System;

namespace Zenlelio.Micro.Processing.Numerics
{
    public partial class Optimizer
    {
        private bool Hooke(
            double ax,
            double bx,
            double cx,
            out double xMin,
            out double yMin,
            params object[] par)
        {
            // Both outputs stay NaN if any evaluation fails.
            yMin = xMin = double.NaN;
            double low = Math.Min(ax, cx);
            double high = Math.Max(ax, cx);
            double x = Math.Min(high, Math.Max(low, bx));
            if (!Functional(x, out double fx, par))
            {
                return false;
            }

            double step = (high - low) / 4.0;
            while (step > tolerance * Math.Abs(x) + Zeps)
            {
                if (!Explore(x, fx, step, low, high, out double xNew, out double fNew, par))
                {
                    return false;
                }

                if (fNew < fx)
                {
                    // Pattern moves: repeat the successful move from the new base while it pays.
                    while (true)
                    {
                        double pattern = Math.Min(high, Math.Max(low, xNew + (xNew - x)));
                        x = xNew;
                        fx = fNew;
                        if (!Functional(pattern, out double fPattern, par)
                            || !Explore(pattern, fPattern, step, low, high, out xNew, out fNew, par))
                        {
                            return false;
                        }

                        if (!(fNew < fx))
                        {
                            break;
                        }
                    }
                }
                else
                {
                    step *= 0.5;
                }
            }

            xMin = x;
            yMin = fx;
            return true;
        }

        /// <summary>
        /// The exploratory move: the best of x, x + step and x - step (inside [low, high]).
        /// </summary>
        private bool Explore(double x, double fx, double step, double low, double high, out double xBest, out double fBest, params object[] par)
        {
            xBest = x;
            fBest = fx;
            foreach (double candidate in new[] { x + step, x - step })
            {
                if (candidate < low || candidate > high)
                {
                    continue;
                }

                if (!Functional(candidate, out double f, par))
                {
                    return false;
                }

                if (f < fBest)
                {
                    xBest = candidate;
                    fBest = f;
                }
            }

            return true;
        }
    }
}
