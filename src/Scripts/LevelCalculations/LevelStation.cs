/*
 * Stores one station's repeated back and fore sight readings and, on construction, each pair's
 * height difference scaled by 1/1000 and their mean. It can also check that the first two readings
 * on each side agree within LevelCalculation.RD_allow.
 */
using System;

namespace Algorithm
{
    public class LevelStation
    {
        public double[] backSights;
        public double[] foreSights;
        public double distance;
        public double[] deltaH;
        public double averageDeltaH;
        public double modifiedDeltaH;
        /// <summary>
        /// foreSights must be at least as long as backSights; empty arrays give 0/0, which is NaN.
        /// Example: back {1500, 1502} and fore {1200, 1203} give deltaH {0.3, 0.299}.
        /// </summary>
        public LevelStation(double[] backSights, 
                                      double[] foreSights)
        {
            this.backSights = backSights;
            this.foreSights = foreSights;
            int count = backSights.Length;
            deltaH = new double[count];
            double sum = 0;
            for(int i = 0; i < count; i++)
            {
                deltaH[i] = (backSights[i] - foreSights[i]) / 1000.0;
                sum += deltaH[i];
            }
            averageDeltaH = sum / count;
        }
        /// <summary>
        /// Needs at least two readings on each side.
        /// </summary>
        public bool isReadingDifferenceInRange()
        {
            if (Math.Abs(backSights[0] - backSights[1]) <= LevelCalculation.RD_allow
                && Math.Abs(foreSights[0] - foreSights[1]) <= LevelCalculation.RD_allow)
            {
                return true;
            }
            return false;
        }
    }
}
