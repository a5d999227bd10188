/*
 * Fits the curve f(x) = 1/(1 + exp(G·(X0 − x))) that MyVector.Sigmoid applies through two points,
 * storing X0 and G.
 */
using System;
using System.Collections.Generic;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Analyzing.Mathematics {
    public class Sigmoider {
        public Sigmoider() {
            this.X0 = 0.0;
            this.G = 0.0;
        }

        public double X0 { get; set; }

        public double G { get; set; }

        public void Initialize(double meanLow, double mean, double meanHigh) {
            Initialize(meanLow, 0.2, mean, meanHigh, 0.8);
        }

        /// <summary>
        /// Solves ln(1/y − 1) = G(X0 − x) at both points; yLow 0.2, yHigh 0.8, meanLow 10 and
        /// meanHigh 30 give X0 = 20 and G ≈ 0.139.
        /// </summary>
        public void Initialize(double meanLow, double yLow, double mean, double meanHigh, double yHigh) {
            double mL = meanLow;
            double yL = yLow;
            double mH = meanHigh;
            double yH = yHigh;

            var lnL = Math.Log(1 / yL - 1);
            var lnH = Math.Log(1 / yH - 1);
            this.X0 = (lnH * mL - lnL * mH) / (lnH - lnL);
            this.G = -(lnH - lnL) / (mH - mL);
        }
    }

    public class SigmoiderCollection : List<Sigmoider> {
    }
}
