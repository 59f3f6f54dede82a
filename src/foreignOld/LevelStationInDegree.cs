/*
 * Models one levelling station: raw back and fore readings (stadia wires or repeated digital
 * readings, plus two sight readings each way) and the derived distances and height differences
 * shown in the record. The static settings Degree, IsDigital, DigitalRepeatTimes and isDoubleSet
 * are shared by every station. They decide which arrays exist, how text is parsed and written, and
 * how stations are labelled, so they must be set before stations are built or parsed. output and
 * the string constructor share one pipe-separated field layout, while outputForObservationRecord
 * writes a display row.
 */
namespace Algorithm
{
    using System;
    using System.Collections.Generic;
    using System.Text;

    //this class is about a specific level station object

    public class LevelStationInDegree
    {
        public int id;
        public double backDownWire;
        public double backUpWire;
        public double foreDownWire;
        public double foreUpWire;
        public double backSight1;//sight1
        public double backSight2;//sight2
        public double foreSight1;//sight1
        public double foreSight2;//sight2
        public string number;
        public double[] backVLs;
        public double[] foreVLs;

        /// <summary>
        /// Besides the values in this comment, ToString also checks for 31 and 41 to select paired
        /// labelling.
        /// </summary>
        public static int Degree = 3;//three degree means normal, 1 or 2 degree means digital level
        public static bool IsDigital = false;
        /// <summary>
        /// Sets the length of backVLs and foreVLs when a station is built or refreshVLs runs;
        /// changing it does not resize existing arrays by itself.
        /// </summary>
        public static int DigitalRepeatTimes = 2;//times when digital leveling measure, default is two times
        /// <summary>
        /// When true, outputForObservationRecord leaves the two K-plus-sight columns blank.
        /// </summary>
        public static bool isDoubleSet = false;//whether double set in the other part

        /// <summary>
        /// The derived values from here on are not computed in this class; it only formats them,
        /// and swapData leaves them unchanged.
        /// </summary>
        public double sumOfVr;
        public double backDist;
        public double foreDist;
        public double differenceOfDist;

        public double distance;
        public double backKplusSight;
        public double foreKplusSight;
        public double deltah1;
        public double deltah2;
        public double deltah1minush2;
        public double averageH;

        /// <summary>
        /// Number of the previous point; the observation record writes it before an arrow and this
        /// station's number.
        /// </summary>
        public string lastNumber;
        public static string LineBreak = "\n";

        public int currentId;

        public List<string> checkStr;

        public int pointType = 1;//1 represent normal level points, 2 represent change point


        public LevelStationInDegree(int id)
        {
            this.id = id;
        }

        /// <summary>
        /// The digital arrays are allocated, zero-filled, only if IsDigital is already true; the
        /// id-only constructor leaves them null until refreshVLs runs.
        /// </summary>
        public LevelStationInDegree(string number, int id, int pointType = 1)//initial for changing points
        {
            this.number = number;
            this.id = id;
            this.pointType = pointType;//1 for normal levelling,2 for changing points

            if (IsDigital)
            {
                backVLs = new double[DigitalRepeatTimes];
                foreVLs = new double[DigitalRepeatTimes];
            }
        }

        /// <summary>
        /// Expects at least 12 '|'-separated fields: 0-3 wires and 4-5 distances in normal mode, or
        /// fields 4-5 holding ';'-separated readings (at least DigitalRepeatTimes each) in digital
        /// mode; 6-9 sights, 10 point type, 11 number. Any field that fails to parse becomes 0.
        /// </summary>
        public LevelStationInDegree(int id, string str)
        {
            this.id = id;
            string[] strArray = str.Split('|');
            if (IsDigital)
            {
                //start to convert digital level observation data
                backVLs = new double[DigitalRepeatTimes];
                string[] backVl = strArray[4].Split(';');
                foreVLs = new double[DigitalRepeatTimes];
                string[] foreVs = strArray[5].Split(';');
                for (int i = 0; i < DigitalRepeatTimes; ++i)
                {
                    double.TryParse(backVl[i], out backVLs[i]);
                    double.TryParse(foreVs[i], out foreVLs[i]);
                }
            }
            else
            {
                double.TryParse(strArray[0], out backDownWire);
                double.TryParse(strArray[1], out backUpWire);
                double.TryParse(strArray[2], out foreDownWire);
                double.TryParse(strArray[3], out foreUpWire);
                double.TryParse(strArray[4], out backDist);
                double.TryParse(strArray[5], out foreDist);
            }
            double.TryParse(strArray[6], out backSight1);
            double.TryParse(strArray[7], out foreSight1);
            double.TryParse(strArray[8], out backSight2);
            double.TryParse(strArray[9], out foreSight2);
            // A missing or non-numeric type yields 0 rather than the default of 1, because
            // TryParse writes 0 on failure.
            int.TryParse(strArray[10], out pointType);
            this.number = strArray[11];
        }

        /// <summary>
        /// Writes the 12-field layout that the string constructor reads, and ends the record with
        /// '/' after the number.
        /// </summary>
        public string output()
        {
            StringBuilder sb = new StringBuilder();

            // In digital mode, four empty fields put the readings in fields 4 and 5, each joined
            // by ';' and closed by '|'. For example, readings 1.2 and 1.3 give "1.2;1.3|". Both
            // arrays need at least DigitalRepeatTimes entries.
            if (IsDigital)
            {
                //convert digital observation type to data strings
                sb.Append("|");
                sb.Append("|");
                sb.Append("|");
                sb.Append("|");

                for (int i = 0; i < DigitalRepeatTimes; ++i)
                {
                    if (i == DigitalRepeatTimes - 1)
                        sb.Append(backVLs[i].ToString() + "|");
                    else
                        sb.Append(backVLs[i].ToString() + ";");
                }
                for (int i = 0; i < DigitalRepeatTimes; ++i)
                {
                    if (i == DigitalRepeatTimes - 1)
                        sb.Append(foreVLs[i].ToString() + "|");
                    else
                        sb.Append(foreVLs[i].ToString() + ";");
                }
            }
            else//normal output strings
            {
                sb.Append(backDownWire.ToString() + "|");
                sb.Append(backUpWire.ToString() + "|");
                sb.Append(foreDownWire.ToString() + "|");
                sb.Append(foreUpWire.ToString() + "|");
                // The distance fields are written empty, so a normal station that is parsed back
                // gets backDist and foreDist of 0.
                sb.Append("|");
                sb.Append("|");
            }

            sb.Append(backSight1.ToString() + "|");
            sb.Append(foreSight1.ToString() + "|");
            sb.Append(backSight2.ToString() + "|");
            sb.Append(foreSight2.ToString() + "|");
            sb.Append(pointType.ToString() + "|");
            sb.Append(number + "/");
            return sb.ToString();
        }

        /// <summary>
        /// Builds one display row: readings, distances, sights, then distance difference, sum, the
        /// two height differences, K-plus-sight values, their difference and the average, with
        /// MathTools doing rounding and signs. In digital mode both arrays must be non-null, and
        /// their own length sets how many readings are written.
        /// </summary>
        public string outputForObservationRecord()
        {
            StringBuilder sb = new StringBuilder();

            if (IsDigital)
            {
                //convert digital observation type to data strings

                for (int i = 0; i < backVLs.Length; ++i)
                {
                    sb.Append(backVLs[i].ToString() + "|");
                }

                for (int i = 0; i < foreVLs.Length; ++i)
                {
                    sb.Append(foreVLs[i].ToString() + "|");
                }
            }
            else//normal output strings
            {
                sb.Append(backDownWire.ToString() + "|");
                sb.Append(backUpWire.ToString() + "|");
                sb.Append(foreDownWire.ToString() + "|");
                sb.Append(foreUpWire.ToString() + "|");
            }

            sb.Append(MathTools.RoundStr(backDist, 3, true) + "|");
            sb.Append(MathTools.RoundStr(foreDist, 3, true) + "|");

            sb.Append(backSight1.ToString() + "|");
            sb.Append(foreSight1.ToString() + "|");
            sb.Append(backSight2.ToString() + "|");
            sb.Append(foreSight2.ToString() + "|");

            sb.Append(MathTools.RoundStrWithSymbol(differenceOfDist, 1, true) + "|");
            sb.Append(MathTools.RoundStrWithSymbol(sumOfVr, 1, true) + "|");

            sb.Append(MathTools.RoundStrWithSymbol(deltah1, 4, true) + "|");
            sb.Append(MathTools.RoundStrWithSymbol(deltah2, 4, true) + "|");

            // Blank fields keep the column count the same whether or not a double set is used.
            if (isDoubleSet)
            {
                sb.Append("|");
                sb.Append("|");
            }
            else
            {
                sb.Append(MathTools.RoundStrWithSymbol(backKplusSight, 1, true) + "|");
                sb.Append(MathTools.RoundStrWithSymbol(foreKplusSight, 1, true) + "|");
            }

            sb.Append(MathTools.RoundStrWithSymbol(deltah1minush2, 2, true) + "|");
            sb.Append(MathTools.RoundStrWithSymbol(averageH, 4, true) + "|");

            // The last cell spans three lines: the previous number, an arrow, then the current
            // number.
            sb.Append(lastNumber + "\n→\n" + number);

            return sb.ToString();
        }

        public override string ToString()
        {
            // Pairs consecutive ids into one station number. An odd id gives (id+1)/2 with 右 and
            // an even id gives id/2 with 左, so ids 3 and 4 both show 2. Every other Degree shows
            // the id unchanged.
            if (Degree == 31 || Degree == 41)//classical method,left observation
            {
                if (!MathTools.IsNumberEven(this.id))
                {
                    return ((id + 1) / 2).ToString() + "右";
                }
                else
                    return (id / 2).ToString() + "左";
            }
            else
                return this.id.ToString();
        }

        /// <summary>
        /// Exchanges each back reading with its fore counterpart; in digital mode the array
        /// references are swapped, not their contents.
        /// </summary>
        public void swapData()
        {
            if (IsDigital)
            {
                double[] temp = backVLs;
                backVLs = foreVLs;
                foreVLs = temp;
            }
            else
            {
                MathTools.Swap(ref backDownWire, ref foreDownWire);
                MathTools.Swap(ref backUpWire, ref foreUpWire);
            }
            MathTools.Swap(ref backSight1, ref foreSight1);
            MathTools.Swap(ref backSight2, ref foreSight2);
        }

        /// <summary>
        /// Resizes both reading arrays to DigitalRepeatTimes, keeping the overlapping prefix and
        /// zero-filling the rest; a null array becomes all zeros. For example, three readings with
        /// DigitalRepeatTimes 2 keep the first two, and one reading r becomes [r, 0].
        /// </summary>
        public void refreshVLs()
        {
            double[] backVLTemp = new double[DigitalRepeatTimes];
            if (backVLs != null)
            {
                // maxCount is the smaller of the old length and DigitalRepeatTimes, which keeps
                // every index inside both arrays.
                for (int i = 0, maxCount = backVLs.Length <= DigitalRepeatTimes ? backVLs.Length : DigitalRepeatTimes; i < maxCount; ++i)
                {
                    backVLTemp[i] = backVLs[i];
                }
            }
            backVLs = backVLTemp;
            double[] foreVLTemp = new double[DigitalRepeatTimes];
            if (foreVLs != null)
            {
                for (int i = 0, maxCount = foreVLs.Length <= DigitalRepeatTimes ? foreVLs.Length : DigitalRepeatTimes; i < maxCount; ++i)
                {
                    foreVLTemp[i] = foreVLs[i];
                }
            }
            foreVLs = foreVLTemp;
        }
    }
}
