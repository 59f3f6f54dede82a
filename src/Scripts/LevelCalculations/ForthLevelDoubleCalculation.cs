/*
 * Checks and adjusts a levelling line observed as two interleaved routes, whose stations come in
 * pairs. The string constructor and outputStrs exchange the settings and stations as '|' and '/'
 * separated text. checkStation tests one station: sight lengths, sight-distance differences,
 * reading differences and the height-difference difference, plus, for even ids, the turning-point
 * difference between the two routes. It writes text for each test and flags any failure. calculate
 * reorders the stations, runs checkStation over all of them with isInCalculate set, and compares
 * the summed height difference with the known end heights. It then spreads the misclosure over the
 * level points, which the Console methods format; the settings are static and shared by every
 * instance.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;

namespace Algorithm
{
    class ForthLevelDoubleCalculation : LevelCalculationInDegree
    {
        /// <summary>
        /// True for either digital level type. It decides whether distances come from averaged
        /// distance readings or from stadia wires, and whether rule constants enter the reading
        /// checks.
        /// </summary>
        public static bool IsDigitalLevel
        {
            get
            {
                if (LevelType == (int)LevelTypeInDegree.DigitalElectronic || LevelType == (int)LevelTypeInDegree.DigitalOpticalMechanical) return true;
                return false;
            }
        }

        public int stationCount
        {
            get
            {
                return stations.Count;
            }
        }

        public int levelPtsCount
        {
            get
            {
                return levelPoints.Count;
            }
        }

        /// <summary>
        /// These settings are static, so all instances share them and the string constructor
        /// overwrites them for all; outputStrs writes them back in the same order.
        /// </summary>
        public static bool IsRecordMode = true;
        public static bool IsCheckAndAlert = true;
        public static int Type = 1;
        public static bool IsStationNumsAdjust = true;
        public static int LevelType = 1;
        public static double BackRuleK = 4687;
        public static double ForeRuleK = 4787;
        public static bool IsOpticalMicrometer = false;
        public static int Landforms = 1;
        public static int ReadingUnit = 1;
        public static int DigitalRepeatTimes = 1;
        public static bool isCaluclateMode = false;
        /// <summary>
        /// Limits used by the checks. L is the route length in km; maxl is the longest sight, vr
        /// the per-station and svr the cumulative sight-distance difference, all in m. deltaR,
        /// deltah and deltat are reading-difference limits in mm, and f is the misclosure limit in
        /// mm. setInitialParas and calculateLimitf overwrite them.
        /// </summary>
        public double L = 100;
        public double maxl = 100;
        public double vr = 3;
        public double svr = 10;
        public double deltaR = 3;
        public double deltah = 5;
        public double f = 3;
        public double deltat = 4;
        public double preCorrection = 0;

        public LevelPointInDegree startPt;
        public LevelPointInDegree endPt;
        public List<LevelStationInDegree> stations;
        public List<LevelPointInDegree> levelPoints;

        /// <summary>
        /// Running totals for the level point being built in checkStation; they reset each time a
        /// middle or end station closes a level point.
        /// </summary>
        private double measuredDiff = 0;
        private int numberOfStations = 0;
        private double distanceOfLevelPt = 0;

        /// <summary>
        /// Whole-route totals from calculate: the summed height difference in the units of the
        /// point heights, and the route length in km.
        /// </summary>
        private double sumDeltah;
        private double sumOfL;
        public double calculatedf = 0;
        /// <summary>
        /// Switches checkStation to calculate mode. In that mode stations are taken in list order,
        /// parity comes from currentId, and the cumulative sight difference runs in sumVrTemp
        /// instead of being read from stations[id - 2].
        /// </summary>
        private bool isInCalculate = false;
        private double sumVrTemp = 0;

        public ForthLevelDoubleCalculation()
        {
            stations = new List<LevelStationInDegree>();
            LevelStationInDegree.Degree = 41;
        }

        /// <summary>
        /// Parses the text that outputStrs produces. The part before the first '/' holds the '|'
        /// separated settings; each later part is one station whose id is its part index. The first
        /// field must contain the full-width colon '：' with the pre-correction after it, and the
        /// text before the colon is ignored. A failed int or double parse leaves 0 in that setting,
        /// and any bool text other than "True" reads as false.
        /// </summary>
        public ForthLevelDoubleCalculation(string str)
        {
            stations = new List<LevelStationInDegree>();
            LevelStationInDegree.Degree = 41;
            string[] strs = str.Split(new char[] { '/' });
            string[] strs1 = strs[0].Split(new char[] { '|' });

            double.TryParse(strs1[0].Split(new char[] { '：' })[1], out preCorrection);
            startPt = new LevelPointInDegree(strs1[1]);
            endPt = new LevelPointInDegree(strs1[2]);

            IsRecordMode = (strs1[3] == "True") ? true : false;
            IsCheckAndAlert = (strs1[4] == "True") ? true : false;
            int.TryParse(strs1[5], out Type);
            IsStationNumsAdjust = (strs1[6] == "True") ? true : false;
            int.TryParse(strs1[7], out LevelType);
            double.TryParse(strs1[8], out BackRuleK);
            double.TryParse(strs1[9], out ForeRuleK);
            IsOpticalMicrometer = (strs1[10] == "True") ? true : false;
            int.TryParse(strs1[11], out Landforms);
            int.TryParse(strs1[12], out ReadingUnit);
            int.TryParse(strs1[13], out DigitalRepeatTimes);
            isCaluclateMode = (strs1[14] == "True") ? true : false;
            int.TryParse(strs1[15], out MathTools.RoundingType);
            LevelStationInDegree.IsDigital = IsDigitalLevel;
            LevelStationInDegree.DigitalRepeatTimes = DigitalRepeatTimes;
            for (int i = 1; i < strs.Length; i++)
            {
                // Parts of one character or less, such as an empty part after a trailing '/', are
                // skipped; later stations still take their part index as id.
                if (strs[i].Length > 1) stations.Add(new LevelStationInDegree(i, strs[i]));
            }
        }

        /// <summary>
        /// Resets the limits for the current settings. Landforms 2 scales the route limit by 1.5,
        /// so 100 km becomes 150 km. LevelType values outside 1 to 4 leave maxl unchanged.
        /// </summary>
        public override void setInitialParas()
        {
            if (Type == 1) L = 100;
            if (Landforms == 2) L *= 1.5;

            switch (LevelType)
            {
                case 1:
                case 2:
                    maxl = 100;
                    break;
                case 3:
                case 4:
                    maxl = 150;
                    break;
            }
            vr = 3;
            svr = 10;

            deltaR = 3;
            deltah = 5;
            deltat = 4;
            // Widens each limit by MathTools.Infinitesimal so that a value equal to it up to
            // floating-point error still passes the <= tests.
            L += MathTools.Infinitesimal;
            maxl += MathTools.Infinitesimal;
            vr += MathTools.Infinitesimal;
            svr += MathTools.Infinitesimal;
            deltaR += MathTools.Infinitesimal;
            deltah += MathTools.Infinitesimal;
            deltat += MathTools.Infinitesimal;
        }

        /// <summary>
        /// Called at the start of calculate so totals from an earlier run don't carry over.
        /// </summary>
        private void clearCalculateData()
        {
            calculatedf = 0;
            sumDeltah = 0;
            sumOfL = 0;
            measuredDiff = 0;
            numberOfStations = 0;
            distanceOfLevelPt = 0;
            isInCalculate = false;
            sumVrTemp = 0;
        }

        public override bool getIsDigitalLevel()
        {
            return IsDigitalLevel;
        }

        public override bool getIsCaluclateMode()
        {
            return isCaluclateMode;
        }

        public override bool getIsCheckAndAlert()
        {
            return IsCheckAndAlert;
        }

        public override List<LevelStationInDegree> getStations()
        {
            return stations;
        }

        // str1 每站的检核数据
        // str2 检核信息
        public override bool checkStation(LevelStationInDegree station, ref string str1, ref List<string> str2)
        {
            // Each check appends a short result to str1 and a detailed line to str2, wraps
            // failures with OtherTools.AlertStr and stores derived values on the station; one
            // failure makes the result false. Outside calculate, neighbours are read as
            // stations[id - 2] and similar, so list position must equal id - 1.
            bool isMeetSpec = true;
            string alertStr = "";
            double l1 = 0;
            double l2 = 0;
            // In calculate mode the sight-distance checks are skipped, so station.distance and
            // sumOfVr keep whatever values the station already holds.
            if (!isCaluclateMode)
            {
                if (IsDigitalLevel)
                {
                    station.backDist = MathTools.GetAverageValue(station.backVLs);
                    station.foreDist = MathTools.GetAverageValue(station.foreVLs);
                }
                else
                {
                    // Optical levels take the stadia interval as the absolute difference of the
                    // lower and upper wire readings.
                    station.backDist = Math.Abs(station.backDownWire - station.backUpWire);
                    station.foreDist = Math.Abs(station.foreDownWire - station.foreUpWire);
                }

                // For optical levels the interval is converted with ConvertReading and divided by
                // 10. For digital levels both values are replaced just below by ConvertHeight of
                // the averaged distances.
                double backDist = MathTools.ConvertReading(ReadingUnit, station.backDist) / 10;
                double foreDist = MathTools.ConvertReading(ReadingUnit, station.foreDist) / 10;
                if (IsDigitalLevel)
                {
                    backDist = MathTools.ConvertHeight(ReadingUnit, station.backDist);
                    foreDist = MathTools.ConvertHeight(ReadingUnit, station.foreDist);
                }
                // l1, the longer of the two sights, is tested against maxl. l2, both sights
                // together, becomes the station length that calculate sums into the route length.
                l1 = Math.Max(backDist, foreDist);
                l2 = backDist + foreDist;
                if (l1 <= maxl)
                {
                    str1 += "l=" + MathTools.SimplifyRoundStr(l1, 1) + "m;";
                    str2.Add("视线长度l=" + MathTools.SimplifyRoundStr(l1, 1) + "m≤" + MathTools.RoundStr(maxl, 1, true) + "m;");
                }
                else
                {
                    isMeetSpec = false;
                    str1 += OtherTools.AlertStr("l=" + MathTools.SimplifyRoundStr(l1, 1) + "m;");
                    alertStr = "视线长度l=" + MathTools.SimplifyRoundStr(l1, 1) + "m＞" + MathTools.RoundStr(maxl, 1, true) + "m;";
                    str2.Add(OtherTools.AlertStr(alertStr));
                }

                station.distance = l2;


                // 前后视距差|Σ(后)L-Σ(前)L|≤3.0m
                double d = backDist - foreDist;
                // d is back minus fore, so it is positive when the back sight is longer.
                station.differenceOfDist = d;
                if (Math.Abs(d) <= vr)
                {
                    str1 += "d=" + MathTools.SimplifyRoundStr(d, 1) + "m;";
                    str2.Add("前后视距差d=" + MathTools.SimplifyRoundStr(d, 1) + "m≤" + MathTools.RoundStr(vr, 1, false) + "m;");
                }
                else
                {
                    isMeetSpec = false;
                    str1 += OtherTools.AlertStr("d=" + MathTools.SimplifyRoundStr(d, 1) + "m;");
                    alertStr = "前后视距差d=" + MathTools.SimplifyRoundStr(d, 1) + "m＞" + MathTools.RoundStr(vr, 1, false) + "m;";
                    str2.Add(OtherTools.AlertStr(alertStr));
                }

                // 前后视距累积差|∑(前)Li-∑(后)Li|≤10.0m
                if (station.id == 1)
                {
                    // The cumulative difference restarts at the station with id 1. In calculate
                    // mode the list is reordered, so the running total is kept in sumVrTemp in
                    // processing order. Otherwise it adds the stored total of stations[id - 2],
                    // which must already have been checked. Example: d values of 1.2 m then -0.5 m
                    // give totals of 1.2 m and 0.7 m.
                    station.sumOfVr = d;
                    if (isInCalculate)
                    {
                        sumVrTemp = station.sumOfVr;
                    }
                }
                else
                {
                    if (isInCalculate)
                    {
                        station.sumOfVr = sumVrTemp + d;
                        sumVrTemp = station.sumOfVr;
                    }
                    else
                        station.sumOfVr = d + stations[station.id - 2].sumOfVr;
                }
                double s = station.sumOfVr;
                if (Math.Abs(s) <= svr)
                {
                    str1 += "∑d=" + MathTools.SimplifyRoundStr(s, 1) + "m;";
                    str2.Add("累计视距差∑d=" + MathTools.SimplifyRoundStr(s, 1) + "m≤" + MathTools.RoundStr(svr, 1, false) + "m;");
                }
                else
                {
                    isMeetSpec = false;
                    str1 += OtherTools.AlertStr("∑d=" + MathTools.SimplifyRoundStr(s, 1) + "m;");
                    alertStr = "累计视距差∑d=" + MathTools.SimplifyRoundStr(s, 1) + "m＞" + MathTools.RoundStr(svr, 1, false) + "m;";
                    str2.Add(OtherTools.AlertStr(alertStr));
                }
            }

            // ΔR≤3.0mm
            if (IsDigitalLevel)
            {
                // Digital levels check the difference between the two readings of each sight
                // directly, with no rule constant.
                double backDeltaR_mm = MathTools.ConvertReading(ReadingUnit, station.backSight1 - station.backSight2);
                station.backKplusSight = backDeltaR_mm;
                if (Math.Abs(backDeltaR_mm) <= deltaR)
                {
                    str1 += "ΔR后=" + MathTools.SimplifyRoundStr(backDeltaR_mm, 1) + "mm;";
                    str2.Add("基辅分划读数差ΔR(后视)=" + LevelStationInDegree.LineBreak + MathTools.SimplifyRoundStr(backDeltaR_mm, 1) + "mm≤" + MathTools.RoundStr(deltaR, 1, false) + "mm;");
                }
                else
                {
                    isMeetSpec = false;
                    str1 += OtherTools.AlertStr("ΔR后=" + MathTools.SimplifyRoundStr(backDeltaR_mm, 1) + "mm;");
                    alertStr = "基辅分划读数差ΔR(后视)=" + LevelStationInDegree.LineBreak + MathTools.SimplifyRoundStr(backDeltaR_mm, 1) + "mm＞" + MathTools.RoundStr(deltaR, 1, false) + "mm;";
                    str2.Add(OtherTools.AlertStr(alertStr));
                }

                double foreDeltaR_mm = MathTools.ConvertReading(ReadingUnit, station.foreSight1 - station.foreSight2);
                station.foreKplusSight = foreDeltaR_mm;
                if (Math.Abs(foreDeltaR_mm) <= deltaR)
                {
                    str1 += "ΔR前=" + MathTools.SimplifyRoundStr(foreDeltaR_mm, 1) + "mm;";
                    str2.Add("基辅分划读数差ΔR(前视)=" + LevelStationInDegree.LineBreak + MathTools.SimplifyRoundStr(foreDeltaR_mm, 1) + "mm≤" + MathTools.RoundStr(deltaR, 1, false) + "mm;");
                }
                else
                {
                    isMeetSpec = false;
                    str1 += OtherTools.AlertStr("ΔR前 = " + MathTools.SimplifyRoundStr(foreDeltaR_mm, 1) + "mm;");
                    alertStr = "基辅分划读数差ΔR(前视)=" + LevelStationInDegree.LineBreak + MathTools.SimplifyRoundStr(foreDeltaR_mm, 1) + "mm＞" + MathTools.RoundStr(deltaR, 1, false) + "mm;";
                    str2.Add(OtherTools.AlertStr(alertStr));
                }
            }
            else
            {

                // 对于DS3
                double backDeltaR_mm = MathTools.ConvertReading(ReadingUnit, station.backSight1 - station.backSight2);
                // Optical levels add a rule constant to the difference of the two readings, so the
                // check passes only when the converted difference nearly cancels it. In calculate
                // mode the constant is chosen by the parity of currentId. Otherwise ids are
                // grouped in pairs (1-2, 3-4, ...) and the pair number, id/2 or (id+1)/2, decides.
                // Example: id 3 gives pair 2, which is even, so the back sight gets ForeRuleK and
                // the fore sight BackRuleK; ids 1 and 2 get the opposite.
                if (isInCalculate)
                {
                    if (MathTools.IsNumberEven(station.currentId))
                        backDeltaR_mm += ForeRuleK;
                    else
                        backDeltaR_mm += BackRuleK;
                }
                else
                {
                    if (MathTools.IsNumberEven(station.id))
                    {
                        if (MathTools.IsNumberEven(station.id / 2))// 偶数
                        {
                            backDeltaR_mm += ForeRuleK;
                        }
                        else
                        {
                            backDeltaR_mm += BackRuleK;
                        }
                    }
                    else
                    {
                        if (MathTools.IsNumberEven((station.id + 1) / 2))// 偶数
                        {
                            backDeltaR_mm += ForeRuleK;
                        }
                        else
                        {
                            backDeltaR_mm += BackRuleK;
                        }
                    }
                }
                station.backKplusSight = backDeltaR_mm;
                if (Math.Abs(backDeltaR_mm) <= deltaR)
                {
                    str1 += "ΔR后=" + MathTools.SimplifyRoundStr(backDeltaR_mm, 1) + "mm;";
                    str2.Add("黑红面读数差ΔR(后视)=" + LevelStationInDegree.LineBreak + "K + 黑-红=" + MathTools.SimplifyRoundStr(backDeltaR_mm, 1) + "mm≤" + MathTools.RoundStr(deltaR, 1, false) + "mm;");
                }
                else
                {
                    isMeetSpec = false;
                    str1 += OtherTools.AlertStr("ΔR后=" + MathTools.SimplifyRoundStr(backDeltaR_mm, 1) + "mm;");
                    alertStr = "黑红面读数差ΔR(后视)=" + LevelStationInDegree.LineBreak + "K + 黑-红=" + MathTools.SimplifyRoundStr(backDeltaR_mm, 1) + "mm＞" + MathTools.RoundStr(deltaR, 1, false) + "mm;";
                    str2.Add(OtherTools.AlertStr(alertStr));
                }


                double foreDeltaR_mm = MathTools.ConvertReading(ReadingUnit, station.foreSight1 - station.foreSight2);
                // The fore sight takes the other constant of the same pair, mirroring the
                // back-sight choice above.
                if (isInCalculate)
                {
                    if (MathTools.IsNumberEven(station.currentId))
                        foreDeltaR_mm += BackRuleK;
                    else
                        foreDeltaR_mm += ForeRuleK;
                }
                else
                {
                    if (MathTools.IsNumberEven(station.id))
                    {
                        if (MathTools.IsNumberEven(station.id / 2))// 偶数
                        {
                            foreDeltaR_mm += BackRuleK;
                        }
                        else
                        {
                            foreDeltaR_mm += ForeRuleK;
                        }
                    }
                    else
                    {
                        if (MathTools.IsNumberEven((station.id + 1) / 2))// 偶数
                        {
                            foreDeltaR_mm += BackRuleK;
                        }
                        else
                        {
                            foreDeltaR_mm += ForeRuleK;
                        }
                    }
                }
                station.foreKplusSight = foreDeltaR_mm;
                if (Math.Abs(foreDeltaR_mm) <= deltaR)
                {
                    str1 += "ΔR前=" + MathTools.SimplifyRoundStr(foreDeltaR_mm, 1) + "mm;";
                    str2.Add("黑红面读数差ΔR(前视)=" + LevelStationInDegree.LineBreak + "K+黑-红=" + MathTools.SimplifyRoundStr(foreDeltaR_mm, 1) + "mm≤" + MathTools.RoundStr(deltaR, 1, false) + "mm;");
                }
                else
                {
                    isMeetSpec = false;
                    str1 += OtherTools.AlertStr("ΔR前=" + MathTools.SimplifyRoundStr(foreDeltaR_mm, 1) + "mm;");
                    alertStr = "黑红面读数差ΔR(前视)=" + LevelStationInDegree.LineBreak + "K+黑-红=" + MathTools.SimplifyRoundStr(foreDeltaR_mm, 1) + "mm＞" + MathTools.RoundStr(deltaR, 1, false) + "mm;";
                    str2.Add(OtherTools.AlertStr(alertStr));
                }
            }

            // 基辅分划或黑红面(不同等级不同限差)所测高差之差
            station.deltah1 = station.backSight1 - station.foreSight1;
            // deltah1 and deltah2 are the height differences from the first and second readings.
            // They are kept on the station in reading units and converted to mm only for the
            // check.
            double deltah1_mm = MathTools.ConvertReading(ReadingUnit, station.deltah1);
            string diffName = "基、辅分划所测高差的差";
            station.deltah2 = station.backSight2 - station.foreSight2;
            double deltah2_mm = MathTools.ConvertReading(ReadingUnit, station.deltah2);
            // 奇数：则取黑面高差+K1-K2
            // 偶数：则去红面高差-K1+K2
            if (!IsDigitalLevel)
            {
                // For optical levels the second difference is shifted by ±(BackRuleK - ForeRuleK),
                // with the sign alternating with currentId or the pair number. With the default
                // constants that difference is -100, so pair 1 (sign -1) adds 100 and pair 2
                // subtracts 100.
                if (isInCalculate)
                {
                    deltah2_mm += Math.Pow(-1, station.currentId) * (BackRuleK - ForeRuleK);
                }
                else
                {
                    if (!MathTools.IsNumberEven(station.id))
                    {
                        deltah2_mm += Math.Pow(-1, (station.id + 1) / 2) * (BackRuleK - ForeRuleK); // 通过id计算currentId
                    }
                    else
                    {
                        deltah2_mm += Math.Pow(-1, station.id / 2) * (BackRuleK - ForeRuleK); // 通过id计算currentId
                    }
                }
                diffName = "黑红面所测高差的差";
            }

            // The local deltah shadows the limit field, which is why the comparison uses
            // this.deltah.
            double deltah = deltah1_mm - deltah2_mm;
            station.deltah1minush2 = deltah;
            if (Math.Abs(deltah) <= this.deltah)
            {
                str1 += "Δh=" + MathTools.SimplifyRoundStr(deltah, 1) + "mm;";
                str2.Add(diffName + "Δh=" + LevelStationInDegree.LineBreak + MathTools.SimplifyRoundStr(deltah, 1) + "mm≤" + MathTools.RoundStr(this.deltah, 1, false) + "mm;");
            }
            else
            {
                isMeetSpec = false;
                str1 += OtherTools.AlertStr("Δh=" + MathTools.SimplifyRoundStr(deltah, 1) + "mm;");
                alertStr = diffName + "Δh=" + LevelStationInDegree.LineBreak + MathTools.SimplifyRoundStr(deltah, 1) + "mm＞" + MathTools.RoundStr(this.deltah, 1, false) + "mm;";
                str2.Add(OtherTools.AlertStr(alertStr));
            }

            // averageH is the station's height difference in reading units: the mean of both
            // differences, after the same alternating shift (converted with ConvertToReadingUnit)
            // for optical levels. calculate and the level-point totals sum it.
            station.averageH = (station.deltah1 + station.deltah2) / 2;
            if (!IsDigitalLevel)
            {
                if (isInCalculate)
                {
                    station.averageH = (station.deltah1 + station.deltah2 + Math.Pow(-1, station.currentId) * MathTools.ConvertToReadingUnit(ReadingUnit, (BackRuleK - ForeRuleK))) / 2;
                }
                else
                {
                    if (!MathTools.IsNumberEven(station.id))
                    {
                        station.averageH = (station.deltah1 + station.deltah2 + Math.Pow(-1, (station.id + 1) / 2) * MathTools.ConvertToReadingUnit(ReadingUnit, (BackRuleK - ForeRuleK))) / 2;
                    }
                    else
                    {
                        station.averageH = (station.deltah1 + station.deltah2 + Math.Pow(-1, station.id / 2) * MathTools.ConvertToReadingUnit(ReadingUnit, (BackRuleK - ForeRuleK))) / 2;
                    }
                }
            }


            // Outside calculate, the from-point is the start point for id 1 and the previous
            // station's number otherwise; calculate sets lastNumber itself while reordering.
            if (!isInCalculate)
            {
                if (station.id == 1)
                {
                    station.lastNumber = startPt.number;
                }
                else
                {
                    station.lastNumber = stations[station.id - 2].number;
                }
            }

            // 左右路线高差检核，((后-前)1+(后-前)2)L-((后-前)1+(后-前)2)R
            if (!isInCalculate && MathTools.IsNumberEven(station.id) && station.id != 2)
            {
                // Runs only outside calculate, for even ids from 4 on, and reads the four stations
                // at indices id - 4 to id - 1, which must exist in id order. Example for id 4: Δt
                // is the gap between the fore sights of stations[0] and stations[1] minus the gap
                // between the back sights of stations[2] and stations[3]. minusRuleK is the
                // negated constant chosen by the parity of id/2 for optical levels and 0 for
                // digital ones.
                double minusRuleK = 0.0;
                if (!IsDigitalLevel)
                {
                    if (MathTools.IsNumberEven(station.id / 2))//偶数
                    {
                        minusRuleK = -BackRuleK;
                    }
                    else
                    {
                        minusRuleK = -ForeRuleK;
                    }
                }
                // Each term adds minusRuleK to the sum of one sight's two readings, converts the
                // result, adds minusRuleK again and halves.
                double backPrev2 = MathTools.ConvertReading(ReadingUnit, stations[station.id - 4].foreSight1 + stations[station.id - 4].foreSight2 + minusRuleK);
                backPrev2 = (backPrev2 + minusRuleK) / 2;

                double forePrev2 = MathTools.ConvertReading(ReadingUnit, stations[station.id - 3].foreSight1 + stations[station.id - 3].foreSight2 + minusRuleK);
                forePrev2 = (forePrev2 + minusRuleK) / 2;

                double backPrev1 = MathTools.ConvertReading(ReadingUnit, stations[station.id - 2].backSight1 + stations[station.id - 2].backSight2 + minusRuleK);
                backPrev1 = (backPrev1 + minusRuleK) / 2;

                double forePrev1 = MathTools.ConvertReading(ReadingUnit, stations[station.id - 1].backSight1 + stations[station.id - 1].backSight2 + minusRuleK);
                forePrev1 = (forePrev1 + minusRuleK) / 2;

                double deltat = backPrev2 - forePrev2 - (backPrev1 - forePrev1);
                if (Math.Abs(deltat) <= this.deltat)
                {
                    str1 += "Δt=" + MathTools.SimplifyRoundStr(deltat, 1) + "mm;";
                    str2.Add("左右路线转点差Δt=" + LevelStationInDegree.LineBreak + MathTools.SimplifyRoundStr(deltat, 1) + "mm≤" + MathTools.RoundStr(this.deltat, 1, false) + "mm;");
                }
                else
                {
                    isMeetSpec = false;
                    str1 += OtherTools.AlertStr("Δt=" + MathTools.SimplifyRoundStr(deltat, 1) + "mm;");
                    alertStr = "左右路线转点差Δt=" + LevelStationInDegree.LineBreak + MathTools.SimplifyRoundStr(deltat, 1) + "mm＞" + MathTools.RoundStr(this.deltat, 1, false) + "mm;";
                    str2.Add(OtherTools.AlertStr(alertStr));
                }
            }

            // 补充站点
            if (levelPoints != null)
            {
                // levelPoints is null until calculate first creates it and stays set afterwards,
                // so checkStation calls made outside calculate keep appending to it. Height
                // differences add up in mm and station lengths in km until a middle or end station
                // closes a level point with these totals.
                measuredDiff += MathTools.ConvertReading(ReadingUnit, station.averageH);
                numberOfStations++;
                distanceOfLevelPt += station.distance / 1000.0;
                if (station.pointType == (int)LevelStationPtTypeInDegree.MiddlePoint || station.pointType == (int)LevelStationPtTypeInDegree.EndPoint)
                {
                    LevelPointInDegree levelPt = new LevelPointInDegree(station.number, numberOfStations, distanceOfLevelPt, measuredDiff);
                    levelPoints.Add(levelPt);
                    measuredDiff = 0;
                    numberOfStations = 0;
                    distanceOfLevelPt = 0;
                }
            }
            return isMeetSpec;
        }

        /// <summary>
        /// Reorders the stations, checks each one in calculate mode, computes the misclosure and
        /// its limit, and appends summary lines to strs. It then corrects every level point. With
        /// isNeedToCreateRecord, each station's detailed check lines are kept in its checkStr.
        /// </summary>
        public override void calculate(ref List<string> strs, bool isNeedToCreateRecord = false)
        {

            setInitialParas();
            clearCalculateData();
            // 全都是中间点
            if (isAllPointsMiddlePt())
            {
                // isAllPointsMiddlePt is true only when no station is marked as a middle point. In
                // that case every station becomes one, so each station closes its own level point.
                for (int i = 0; i < stationCount; i++)
                {
                    stations[i].pointType = (int)LevelStationPtTypeInDegree.MiddlePoint;
                }
            }


            // 排序,使中间点与中间点之间的数据为一条路线，方便以后处理
            // 首尾点补充
            List<LevelStationInDegree> list = new List<LevelStationInDegree>();
            // Stations at even indices (ids 1, 3, 5, ...) go first in order, then those at odd
            // indices in reverse, so the second route is walked backward. Only 2 × (count / 2)
            // stations are copied. Example with six stations: the new order is indices 0, 2, 4, 5,
            // 3, 1.
            int doubleStationCount = stationCount / 2;
            for (int i = 0; i < doubleStationCount; i++)
            {
                list.Add(stations[i * 2]);
                stations[i * 2].currentId = list.Count;
                if (i != 0)
                    stations[i * 2].lastNumber = stations[i * 2 - 2].number;
            }
            for (int i = doubleStationCount; i > 0; i--)
            {
                list.Add(stations[(i - 1) * 2 + 1]);
                stations[(i - 1) * 2 + 1].currentId = list.Count;
                // Walking backward swaps each odd-index station's ends. Its old number becomes
                // lastNumber, and its number and point type come from the odd-index station before
                // it. The loop runs downward so each station reads that predecessor before the
                // predecessor is changed.
                stations[(i - 1) * 2 + 1].lastNumber = stations[(i - 1) * 2 + 1].number;
                if (i != 1)
                {
                    stations[(i - 1) * 2 + 1].number = stations[(i - 2) * 2 + 1].number;
                    stations[(i - 1) * 2 + 1].pointType = stations[(i - 2) * 2 + 1].pointType;
                }
            }
            stations = list;


            // The reordered line starts at the start point, and its last station is forced to be
            // the end point, so every station's totals land in some level point.
            stations[0].lastNumber = startPt.number;
            stations[stationCount - 1].pointType = (int)LevelStationPtTypeInDegree.EndPoint;
            stations[stationCount - 1].number = endPt.number;

            // 数据交换
            // 注：B、F交换的目的是为了表格输出的格式比较好看，实际上，不需要这一步，程序中的计算是不用交换的。
            for (int i = 0; i < stationCount; i++)
            {
                if (MathTools.IsNumberEven(stations[i].id))
                {
                    stations[i].swapData();
                }
            }

            // From here on, checkStation uses list order and currentId instead of id positions.
            isInCalculate = true;
            // 补充站点
            levelPoints = new List<LevelPointInDegree>();
            // The start point is levelPoints[0]; the correction loop below starts at index 1.
            levelPoints.Add(startPt);

            // 进行计算
            for (int i = 0; i < stationCount; i++)
            {
                string str1 = "";
                List<string> str2 = new List<string>();
                if (isNeedToCreateRecord)
                {
                    stations[i].checkStr = new List<string>();
                    checkStation(stations[i], ref str1, ref stations[i].checkStr);
                }
                else
                {
                    checkStation(stations[i], ref str1, ref str2);
                }

                // sumDeltah is in the units of the point heights, which is why the misclosure
                // below multiplies by 1000 to get mm.
                sumDeltah += MathTools.ConvertHeight(ReadingUnit, stations[i].averageH);
                sumOfL += stations[i].distance / 1000;
            }

            // Reset so that later checkStation calls go back to id-based lookups.
            isInCalculate = false;
            sumVrTemp = 0;

            // calculateLimitf sets f from the route length before f is compared below.
            string str = calculateLimitf(sumOfL);
            // The misclosure in mm is the measured total minus the known rise from start to end,
            // plus preCorrection. Example: sumDeltah 1.2345 with start 10.000 and end 11.232 gives
            // 2.5 mm before preCorrection. A 2 km route allows 14√2 ≈ 19.8 mm.
            calculatedf = ((sumDeltah - endPt.height + startPt.height) * 1000 + preCorrection);

            if (Type == 1)
            {
                strs.Add("路线名：四等往返水准路线(单程双转点)");
                if (IsStationNumsAdjust)
                    strs.Add("平差方式：根据测站数进行平差");
                else
                    strs.Add("平差方式：根据距离进行平差");
                string str0 = "往返高差不符值f=" + MathTools.RoundStr(calculatedf, 1, true) + "mm";
                if (Math.Abs(calculatedf) <= f)
                {
                    str0 += "≤[f]" + LevelStationInDegree.LineBreak + "=" + str + "=±" + MathTools.RoundStr(f, 1, false) + "mm";
                }
                else
                {
                    str0 += "＞[f]" + LevelStationInDegree.LineBreak + "=" + str + "=±" + MathTools.RoundStr(f, 1, false) + "mm";
                    str0 = OtherTools.AlertStr(str0);
                }
                strs.Add(str0);
            }


            string str4 = "路线总长L=" + MathTools.RoundStr(sumOfL, 2, false) + "km";
            if (sumOfL <= L)
            {
                str4 += "≤[L]=" + MathTools.RoundStr(L, 1, true) + "km";
            }
            else
            {
                str4 += "＞[L]=" + MathTools.RoundStr(L, 1, true) + "km";
                str4 = OtherTools.AlertStr(str4);
            }
            strs.Add(str4);

            // Distributes -calculatedf over the level points by station count or by length. Every
            // station falls in exactly one level point, so the counts add up to stationCount, the
            // lengths to sumOfL, and the corrections to -calculatedf. Example: f = 6 mm over 12
            // stations gives a point with 4 stations -2 mm. Heights chain from the previous point
            // using the corrected difference converted back from mm.
            for (int i = 1; i < (levelPoints.Count); i++) // 1开始，考虑首尾水准点
            {
                if (IsStationNumsAdjust)
                {
                    levelPoints[i].correction = -calculatedf * levelPoints[i].numberOfLevelStations / (stationCount); // 权
                }
                else
                {
                    levelPoints[i].correction = -calculatedf * levelPoints[i].distance / sumOfL; // 权
                }
                levelPoints[i].correctedDifference = levelPoints[i].measuredDifference + levelPoints[i].correction;
                levelPoints[i].height = levelPoints[i - 1].height + (levelPoints[i].correctedDifference) / 1000;
            }
        }

        /// <summary>
        /// Returns false at the first middle point, so it is true when none is marked, including
        /// for an empty list.
        /// </summary>
        public bool isAllPointsMiddlePt()
        {
            for (int i = 0; i < stationCount; i++)
            {
                if (stations[i].pointType == (int)LevelStationPtTypeInDegree.MiddlePoint)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Only Type 1 sets a limit: f = 14√length mm, with length in km, so 4 km gives 28 mm. The
        /// returned text is the formula shown in the report.
        /// </summary>
        public override string calculateLimitf(double length)
        {
            string str = "";
            if (Type == 1)
            {
                str = "±14√L";
                f = 14 * Math.Sqrt(length);
            }
            f += MathTools.Infinitesimal;
            return str;
        }

        /// <summary>
        /// Writes the settings header in the field order the string constructor reads back, then
        /// each station's own output. The prefix before '：' differs between digital and optical
        /// levels, and the constructor ignores it.
        /// </summary>
        public override string outputStrs()
        {
            StringBuilder str = new StringBuilder();
            if (IsDigitalLevel)
                str.Append("SVM_c：");
            else
                str.Append("SVM_C：");



            str.Append(preCorrection.ToString() + "|");

            str.Append(startPt.number + ";" + startPt.height.ToString() + "|");
            str.Append(endPt.number + ";" + endPt.height.ToString() + "|");
            str.Append(IsRecordMode.ToString() + "|");
            str.Append(IsCheckAndAlert.ToString() + "|");
            str.Append(Type.ToString() + "|");
            str.Append(IsStationNumsAdjust.ToString() + "|");
            str.Append(LevelType.ToString() + "|");
            str.Append(BackRuleK.ToString() + "|");
            str.Append(ForeRuleK.ToString() + "|");
            str.Append(IsOpticalMicrometer.ToString() + "|");
            str.Append(Landforms.ToString() + "|");
            str.Append(ReadingUnit.ToString() + "|");
            str.Append(DigitalRepeatTimes.ToString() + "|");
            str.Append(isCaluclateMode.ToString() + "|");
            str.Append(MathTools.RoundingType.ToString() + "/");

            foreach (LevelStationInDegree s in stations)
            {
                str.Append(s.output());
            }
            return str.ToString();
        }

        /// <summary>
        /// 将数据作为输出的数组。
        /// </summary>
        /// <returns></returns>
        public override string[] ConsoleObservationRecord()
        {
            // Row 0 holds the column labels, followed by one row per station. For digital levels
            // each repeat gets its own column: with DigitalRepeatTimes 2 the row starts
            // (1-1)|(1-2)|(2-1)|(2-2)|.
            string[] strs = new string[stations.Count + 1];
            if (IsDigitalLevel)
            {
                if (DigitalRepeatTimes > 1)
                    strs[0] = "(1-1)|";
                else
                    strs[0] = "(1)|";
                for (int i = 1; i < DigitalRepeatTimes; i++)
                    strs[0] += "(1-" + (i + 1).ToString() + ")|";

                if (DigitalRepeatTimes > 1)
                    strs[0] += "(2-1)|";
                else
                    strs[0] += "(2)|";
                for (int i = 1; i < DigitalRepeatTimes; i++)
                    strs[0] += "(2-" + (i + 1).ToString() + ")|";

                strs[0] += "(12)|(13)|(3)|(4)|(8)|(7)|(14)|(15)|||(10)|(9)|(11)||后视点\n→\n前视点";
            }
            else
            {
                strs[0] = "(1)|(2)|(5)|(6)|(12)|(13)|(3)|(4)|(8)|(7)|(14)|(15)|||(10)|(9)|(11)||后视点\n→\n前视点";
            }
            for (int i = 0; i < stationCount; i++)
                strs[i + 1] = stations[i].outputForObservationRecord();
            return strs;
        }

        /// <summary>
        /// Builds one ';' separated row per level point and is valid only after calculate has
        /// filled levelPoints. The first row shows the start height, and the last row shows the
        /// given end height rather than the computed one.
        /// </summary>
        public override string[] ConsoleHeightTable()
        {
            string[] strs = new string[levelPtsCount];
            strs[0] = levelPoints[0].number + ";;" + startPt.height.ToString();
            for (int i = 1; i < levelPtsCount; i++)
            {
                strs[i] = levelPoints[i].number + ";";
                strs[i] += MathTools.RoundStr(levelPoints[i].correctedDifference, 1, false) + ";";
                if (i == levelPtsCount - 1)
                    strs[i] += endPt.height.ToString();
                else
                    strs[i] += MathTools.RoundStr(levelPoints[i].height, 3, false);
            }
            return strs;
        }

        /// <summary>
        /// Works like ConsoleHeightTable but adds station count, length, measured difference and
        /// correction for each point. The extra array slot holds a closing row of totals.
        /// </summary>
        public override string[] ConsoleDetailedAdjustmentTable()
        {
            double sumOfDifference = 0;
            string[] strs = new string[levelPtsCount + 1];
            strs[0] = levelPoints[0].number + ";;;;;;" + startPt.height.ToString();
            for (int i = 1; i < levelPtsCount; i++)
            {
                strs[i] = levelPoints[i].number + ";";
                strs[i] += levelPoints[i].numberOfLevelStations + ";";
                strs[i] += MathTools.RoundStr(levelPoints[i].distance, 3, false) + ";";
                strs[i] += MathTools.RoundStr(levelPoints[i].measuredDifference, 1, false) + ";";
                strs[i] += MathTools.RoundStr(levelPoints[i].correction, 2, false) + ";";
                strs[i] += MathTools.RoundStr(levelPoints[i].correctedDifference, 1, false) + ";";
                if (i == levelPtsCount - 1)
                    strs[i] += endPt.height.ToString();
                else
                    strs[i] += MathTools.RoundStr(levelPoints[i].height, 3, false);
                sumOfDifference += levelPoints[i].correctedDifference;
            }
            strs[levelPtsCount] = "∑;" + stationCount + ";" + MathTools.RoundStr(sumOfL, 2, false) + ";" + MathTools.RoundStr(sumDeltah * 1000, 1, false) + ";" + MathTools.RoundStr(-calculatedf, 1, false) + ";" + MathTools.RoundStr(sumOfDifference, 1, true) + ";";
            return strs;
        }

        public override double getPreCorrection()
        {
            return preCorrection;
        }

        /// <summary>
        /// stationNo is 1-based. The from-point is the start point for stations 1 and 2, and
        /// otherwise the station two places earlier, on the same route. Layout depends on the
        /// combined name length: "A1" and "B2" total 4 and fit on one line with spacing 1.5; over 6
        /// breaks after the arrow, and over 10 puts the arrow on its own line.
        /// </summary>
        public override string getStationStr(int stationNo, out float spacing)
        {
            string str = "<size=15>" + stations[stationNo - 1].ToString() + "</size>\n";
            string str1 = "";
            string str2 = "";
            if (stationNo == 1 || stationNo == 2)
            {
                str1 = startPt.number;
                str2 = stations[stationNo - 1].number;
            }
            else
            {
                str1 = stations[stationNo - 3].number;
                str2 = stations[stationNo - 1].number;
            }
            if (str1.Length + str2.Length <= 6)
            {
                str += (str1 + "→" + str2);
                spacing = 1.5f;
            }
            else if (str1.Length + str2.Length <= 10)
            {
                str += (str1 + "→\n" + str2);
                spacing = 1f;
            }
            else
            {
                str += (str1 + "\n→\n" + str2);
                spacing = 1f;
            }
            return str;
        }

        /// <summary>
        /// Inserts the new pair just before the last two stations, so the final pair still ends the
        /// line, then renumbers from the insert on. Example with six stations: the new pair gets
        /// ids 5 and 6, and the old last two become 7 and 8. Needs at least two stations.
        /// </summary>
        public override void addNewStation(LevelStationInDegree station1, LevelStationInDegree station2)
        {
            int count = stationCount;
            stations.Insert(count - 2, station1);
            stations.Insert(count - 1, station2);

            station1.id = stationCount - 3;
            station2.id = stationCount - 2;
            stations[stationCount - 2].id = stationCount - 1;
            stations[stationCount - 1].id = stationCount;
        }

        /// <summary>
        /// Removes the station with this id and the one after it, then shifts later ids down by 2;
        /// id must be the first of a pair and match its list position. Example: removing id 3 from
        /// eight stations drops ids 3 and 4, and ids 5 to 8 become 3 to 6.
        /// </summary>
        public override void removeStation(int id)
        {
            stations.RemoveRange(id - 1, 2);
            for (int i = id - 1; i < stationCount; i++)
            {
                stations[i].id -= 2;
            }
        }

        /// <summary>
        /// Both routes end at the last two stations, so both take the new end number.
        /// </summary>
        public override void modifyEndPtNumber(string number)
        {
            stations[stationCount - 1].number = number;
            stations[stationCount - 2].number = number;
        }
    }
}
