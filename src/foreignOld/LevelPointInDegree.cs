/*
 * Holds one levelling point: its number and height, plus segment data (station count, distance,
 * measured and corrected difference, correction) that each constructor fills differently, leaving
 * other fields zero or null.
 */
namespace Algorithm
{
    using System;
    public class LevelPointInDegree
    {
        public string number;
        public double measuredDifference;
        public int numberOfLevelStations;
        public double distance;
        public double correction;
        public double correctedDifference;
        public double height;
        public LevelPointInDegree(string number, double height)
        {
            this.number = number;
            this.height = height;
        }

        public LevelPointInDegree(string number, int numberOfLevelStations, double distance, double measuredDifference)
        {
            this.number = number;
            this.numberOfLevelStations = numberOfLevelStations;
            this.distance = distance;
            this.measuredDifference = measuredDifference;
        }

        /// <summary>
        /// Parses "number;height". For example, "A;10.5" gives number A and height 10.5; an
        /// unparsable height becomes 0, and input without ';' throws on index 1.
        /// </summary>
        public LevelPointInDegree(string str)
        {
            string[] strArray = str.Split(';');
            this.number = strArray[0];
            double.TryParse(strArray[1], out this.height);
        }
    }
}
