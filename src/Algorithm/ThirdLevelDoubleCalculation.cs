/*
 * Checks and adjusts a levelling run recorded in station pairs, where each odd id and the even id
 * after it are read side by side. The string constructor and outputStrs share one format of '/'
 * and '|' separated fields. Most settings are static, so every instance shares them and parsing
 * overwrites them. checkStation tests one station against the limits that setInitialParas sets,
 * writes short and long messages and, once levelPoints exists, groups stations into sections.
 * calculate reorders the stations into an outward run and a reversed return run, checks each one
 * in that order, then computes the closure f and spreads its correction over the sections that the
 * Console table methods print.
 */
using System;
using System.Text;
using System.Collections.Generic;
namespace Algorithm {
    class ThirdLevelDoubleCalculation : LevelCalculationInDegree {
        public LevelPointInDegree startPt;
        public LevelPointInDegree endPt;
        public List<LevelStationInDegree> stations;
        public List<LevelPointInDegree> levelPoints;
        /// <summary>
        /// Closure in mm set by calculate: the summed station height differences minus (end height
        /// − start height), times 1000, plus preCorrection. Its negative is shared out as section
        /// corrections.
        /// </summary>
        public double calculatedf;
        /// <summary>
        /// Sum of the station mean height differences after ConvertHeight, built only inside
        /// calculate; the detailed table prints it times 1000.
        /// </summary>
        private double sumDeltah;
        /// <summary>
        /// Route length in km, summed as station.distance / 1000 over every checked station.
        /// </summary>
        private double sumOfL;
        /// <summary>
        /// These settings are static, so the string constructor changes them for every instance,
        /// not just the one it builds.
        /// </summary>
        public static bool IsRecordMode = true;
        public static bool IsCheckAndAlert = true;
        /// <summary>
        /// Only value 1 selects the 200 km length limit, the ±8√L closure limit and the route
        /// summary lines in calculate.
        /// </summary>
        public static int Type = 1;
        public static bool IsStationNumsAdjust = true;
        public static int LevelType = 1;
        /// <summary>
        /// Analog only: the constant added to a reading difference depends on station parity.
        /// BackRuleK − ForeRuleK (−100 with these defaults) also corrects deltah2 and averageH.
        /// </summary>
        public static double BackRuleK = 4687;
        public static double ForeRuleK = 4787;
        public static bool IsOpticalMicrometer = true;
        public static int Landforms = 1;
        public static int ReadingUnit = 1;
        public static int DigitalRepeatTimes = 1;
        /// <summary>
        /// When true, checkStation skips the whole sight-distance block and keeps the stored
        /// station.distance and sumOfVr.
        /// </summary>
        public static bool isCaluclateMode = false;
        /// <summary>
        /// Limits, with units as the messages print them: L route km, maxl sight length m, vr
        /// per-station distance difference m, svr cumulative difference m, deltaR and deltah mm, f
        /// closure mm, deltat turning-point difference mm. setInitialParas and calculateLimitf
        /// overwrite them.
        /// </summary>
        public double L = 150;
        public double maxl = 75;
        public double vr = 2;
        public double svr = 5;
        public double deltaR = 2;
        public double deltah = 3;
        public double f = 3;
        public double deltat = 1.5;
        /// <summary>
        /// Extra mm added to the closure; it is read from the text after the full-width colon in
        /// the first header field.
        /// </summary>
        public double preCorrection = 0;
        /// <summary>
        /// These three accumulate the open section. checkStation turns them into a level point and
        /// resets them when a MiddlePoint or EndPoint station closes the section.
        /// </summary>
        private double measuredDiff = 0;
        private int numberOfStations = 0;
        private double distanceOfLevelPt = 0;
        /// <summary>
        /// True only during calculate's check loop. By then the list has been reordered, so
        /// checkStation switches from id-based parity and list lookups to currentId parity and
        /// running sums.
        /// </summary>
        private bool isInCalculate = false;
        /// <summary>
        /// Running cumulative distance difference, used while isInCalculate because stations[id -
        /// 2] no longer holds the previous station after reordering.
        /// </summary>
        private double sumVrTemp = 0;
        /// <summary>
        /// True for both digital level kinds; every other LevelType is handled as an analog
        /// black/red-face staff.
        /// </summary>
        public static bool IsDigitalLevel {
            get {
                if (LevelType == (int)LevelTypeInDegree.DigitalElectronic || LevelType == (int)LevelTypeInDegree.DigitalOpticalMechanical)
                    return true;
                return false;
            }
        }
        public int stationCount {
            get {
                return stations.Count;
            }
        }
        public int levelPtsCount {
            get {
                return levelPoints.Count;
            }
        }
        /// <summary>
        /// Leaves startPt, endPt and levelPoints null, so they must be assigned before checkStation
        /// or calculate is used.
        /// </summary>
        public ThirdLevelDoubleCalculation() {
            stations = new List<LevelStationInDegree>();
            LevelStationInDegree.Degree = 31;
        }
        /// <summary>
        /// Reads the layout that outputStrs writes. The part before the first '/' holds header
        /// fields split by '|', and each later '/' part is one station. A failed TryParse leaves 0
        /// in its target, including in the shared static fields.
        /// </summary>
        public ThirdLevelDoubleCalculation(string str) {
            stations = new List<LevelStationInDegree>();
            LevelStationInDegree.Degree = 31;
            string[] strs = str.Split('/');
            string[] strs1 = strs[0].Split('|');
            // The first field is split on the full-width colon, so the prefix tag that outputStrs
            // writes ("SVM_a" or "SVM_A") is ignored here.
            double.TryParse(strs1[0].Split('：')[1], out preCorrection);
            startPt = new LevelPointInDegree(strs1[1]);
            endPt = new LevelPointInDegree(strs1[2]);
            IsRecordMode = strs1[3] == "True" ? true : false;
            IsCheckAndAlert = strs1[4] == "True" ? true : false;
            int.TryParse(strs1[5], out Type);
            IsStationNumsAdjust = strs1[6] == "True" ? true : false;
            int.TryParse(strs1[7], out LevelType);
            double.TryParse(strs1[8], out BackRuleK);
            double.TryParse(strs1[9], out ForeRuleK);
            IsOpticalMicrometer = strs1[10] == "True" ? true : false;
            int.TryParse(strs1[11], out Landforms);
            int.TryParse(strs1[12], out ReadingUnit);
            int.TryParse(strs1[13], out DigitalRepeatTimes);
            isCaluclateMode = strs1[14] == "True" ? true : false;
            int.TryParse(strs1[15], out MathTools.RoundingType);
            // Copies the digital flag and repeat count into the shared station settings before any
            // station below is built.
            LevelStationInDegree.IsDigital = IsDigitalLevel;
            LevelStationInDegree.DigitalRepeatTimes = DigitalRepeatTimes;
            // Station ids are the part indexes, starting at 1. A part of length 0 or 1, such as
            // the empty tail after a trailing '/', is skipped but still uses up its index.
            for (int i = 1; i < strs.Length; i++) {
                if (strs[i].Length > 1)
                    stations.Add(new LevelStationInDegree(i, strs[i]));
            }
        }
        /// <summary>
        /// Derives every limit from the static settings. Example: Type 1 on Landforms 2 gives L =
        /// 200 × 1.5 = 300 km. A LevelType outside 1–4 keeps the previous maxl.
        /// </summary>
        public override void setInitialParas() {
            if (Type == 1)
                L = 200;
            if (Landforms == 2)
                L *= 1.5;
            switch (LevelType) {
                case 1:
                case 2:
                    maxl = 75;
                    break;
                case 3:
                case 4:
                    maxl = 100;
                    break;
            }
            if (IsOpticalMicrometer) {
                deltaR = 1;
                deltah = 1.5;
            } else {
                deltaR = 2;
                deltah = 3;
            }
            vr = 2;
            svr = 5;
            deltat = 1.5;
            // Each limit is widened by MathTools.Infinitesimal, so a value that lands exactly on a
            // limit is not rejected by floating-point rounding in the <= tests.
            L += MathTools.Infinitesimal;
            maxl += MathTools.Infinitesimal;
            vr += MathTools.Infinitesimal;
            svr += MathTools.Infinitesimal;
            deltaR += MathTools.Infinitesimal;
            deltah += MathTools.Infinitesimal;
            deltat += MathTools.Infinitesimal;
        }
        /// <summary>
        /// Resets every running total so that a repeated calculate starts from zero.
        /// </summary>
        private void clearCalculateData() {
            calculatedf = 0;
            sumDeltah = 0;
            sumOfL = 0;
            measuredDiff = 0;
            numberOfStations = 0;
            distanceOfLevelPt = 0;
            isInCalculate = false;
            sumVrTemp = 0;
        }
        #region 继承的方法
        public override bool getIsDigitalLevel() {
            return IsDigitalLevel;
        }
        public override bool getIsCaluclateMode() {
            return isCaluclateMode;
        }
        public override bool getIsCheckAndAlert() {
            return IsCheckAndAlert;
        }
        public override List<LevelStationInDegree> getStations() {
            return stations;
        }
        /// <summary>
        /// Runs each tolerance test on one station. Every result is appended to str1 as a short
        /// token and to str2 as a full line, and failures are wrapped by AlertStr. Returns false if
        /// any test fails. It also stores derived values (distance, sumOfVr, the K-corrected
        /// differences, averageH, lastNumber) on the station.
        /// </summary>
        public override bool checkStation(LevelStationInDegree station, ref string str1, ref List<string> str2) {
            bool isAllRight = true;
            string temps = "";
            double l = 0, distances = 0;
            if (!isCaluclateMode) {
                // Sight distance is the average of the digital distance readings, or the absolute
                // stadia wire spacing on an analog staff.
                if (IsDigitalLevel) {
                    station.backDist = MathTools.GetAverageValue(station.backVLs);
                    station.foreDist = MathTools.GetAverageValue(station.foreVLs);
                } else {
                    station.backDist = Math.Abs(station.backDownWire - station.backUpWire);
                    station.foreDist = Math.Abs(station.foreDownWire - station.foreUpWire);
                }
                // Analog spacing goes through ConvertReading and is divided by 10. For digital
                // levels both values are replaced by ConvertHeight of the averaged distances.
                double backDist = MathTools.ConvertReading(ReadingUnit, station.backDist) / 10d, foreDist = MathTools.ConvertReading(ReadingUnit, station.foreDist) / 10d;
                if (IsDigitalLevel) {
                    backDist = MathTools.ConvertHeight(ReadingUnit, station.backDist);
                    foreDist = MathTools.ConvertHeight(ReadingUnit, station.foreDist);
                }
                // The longer sight is tested against maxl, and both sights together become
                // station.distance.
                l = Math.Max(backDist, foreDist);
                distances = backDist + foreDist;
                if (l <= maxl) {
                    str1 += "l=" + MathTools.SimplifyRoundStr(l, 1) + "m;";
                    str2.Add("视线长度l=" + MathTools.SimplifyRoundStr(l, 1) + "m≤" + MathTools.RoundStr(maxl, 1, true) + "m;");
                } else {
                    isAllRight = false;
                    str1 += OtherTools.AlertStr("l=" + MathTools.SimplifyRoundStr(l, 1) + "m;");
                    temps = "视线长度l=" + MathTools.SimplifyRoundStr(l, 1) + "m＞" + MathTools.RoundStr(maxl, 1, true) + "m;";
                    str2.Add(OtherTools.AlertStr(temps));
                }
                station.distance = distances;
                double deltaLength = backDist - foreDist;
                station.differenceOfDist = deltaLength;
                if (Math.Abs(deltaLength) <= vr) {
                    str1 += "d=" + MathTools.SimplifyRoundStr(deltaLength, 1) + "m;";
                    str2.Add("前后视距差d=" + MathTools.SimplifyRoundStr(deltaLength, 1) + "m≤" + MathTools.RoundStr(vr, 1, false) + "m;");
                } else {
                    isAllRight = false;
                    str1 += OtherTools.AlertStr("d=" + MathTools.SimplifyRoundStr(deltaLength, 1) + "m;");
                    temps = "前后视距差d=" + MathTools.SimplifyRoundStr(deltaLength, 1) + "m＞" + MathTools.RoundStr(vr, 1, false) + "m;";
                    str2.Add(OtherTools.AlertStr(temps));
                }
                // Cumulative difference: station 1 starts the sum. Later stations add onto the
                // running sumVrTemp during calculate, or otherwise onto the stored sum of the
                // previous id (stations[id - 2]).
                if (station.id == 1) {
                    station.sumOfVr = deltaLength;
                    if (isInCalculate) {
                        sumVrTemp = station.sumOfVr;
                    }
                } else {
                    if (isInCalculate) {
                        station.sumOfVr = sumVrTemp + deltaLength;
                        sumVrTemp = station.sumOfVr;
                    } else
                        station.sumOfVr = deltaLength + stations[station.id - 2].sumOfVr;
                }
                double temp = station.sumOfVr;
                if (Math.Abs(temp) <= svr) {
                    str1 += "∑d=" + MathTools.SimplifyRoundStr(temp, 1) + "m;";
                    str2.Add("累计视距差∑d=" + MathTools.SimplifyRoundStr(temp, 1) + "m≤" + MathTools.RoundStr(svr, 1, false) + "m;");
                } else {
                    isAllRight = false;
                    str1 += OtherTools.AlertStr("∑d=" + MathTools.SimplifyRoundStr(temp, 1) + "m;");
                    temps = "累计视距差∑d=" + MathTools.SimplifyRoundStr(temp, 1) + "m＞" + MathTools.RoundStr(svr, 1, false) + "m;";
                    str2.Add(OtherTools.AlertStr(temps));
                }
            }
            // Digital: the two readings on each staff are compared directly, with no staff
            // constant.
            if (IsDigitalLevel) {
                double temp = MathTools.ConvertReading(ReadingUnit, station.backSight1 - station.backSight2);
                station.backKplusSight = temp;
                if (Math.Abs(temp) <= deltaR) {
                    str1 += "ΔR后=" + MathTools.SimplifyRoundStr(temp, 1) + "mm;";
                    str2.Add("基辅分划读数差ΔR(后视)=" + LevelStationInDegree.LineBreak + MathTools.SimplifyRoundStr(temp, 1) + "mm≤" + MathTools.RoundStr(deltaR, 1, false) + "mm;");
                } else {
                    isAllRight = false;
                    str1 += OtherTools.AlertStr("ΔR后=" + MathTools.SimplifyRoundStr(temp, 1) + "mm;");
                    temps = "基辅分划读数差ΔR(后视)=" + LevelStationInDegree.LineBreak + MathTools.SimplifyRoundStr(temp, 1) + "mm＞" + MathTools.RoundStr(deltaR, 1, false) + "mm;";
                    str2.Add(OtherTools.AlertStr(temps));
                }
                temp = MathTools.ConvertReading(ReadingUnit, station.foreSight1 - station.foreSight2);
                station.foreKplusSight = temp;
                if (Math.Abs(temp) <= deltaR) {
                    str1 += "ΔR前=" + MathTools.SimplifyRoundStr(temp, 1) + "mm;";
                    str2.Add("基辅分划读数差ΔR(前视)=" + LevelStationInDegree.LineBreak + MathTools.SimplifyRoundStr(temp, 1) + "mm≤" + MathTools.RoundStr(deltaR, 1, false) + "mm;");
                } else {
                    isAllRight = false;
                    str1 += OtherTools.AlertStr("ΔR前 = " + MathTools.SimplifyRoundStr(temp, 1) + "mm;");
                    temps = "基辅分划读数差ΔR(前视)=" + LevelStationInDegree.LineBreak + MathTools.SimplifyRoundStr(temp, 1) + "mm＞" + MathTools.RoundStr(deltaR, 1, false) + "mm;";
                    str2.Add(OtherTools.AlertStr(temps));
                }
            } else {
                // Analog: the constant added follows station parity. During calculate it follows
                // currentId parity; otherwise it follows ceil(id/2) parity, so ids 1–2 take
                // BackRuleK on the back staff, ids 3–4 take ForeRuleK, ids 5–6 BackRuleK again.
                double temp = MathTools.ConvertReading(ReadingUnit, station.backSight1 - station.backSight2);
                if (isInCalculate) {
                    if (MathTools.IsNumberEven(station.currentId))
                        temp += ForeRuleK;
                    else
                        temp += BackRuleK;
                } else {
                    // Both branches compute the parity of ceil(id/2). For example, id 4 gives 4/2
                    // = 2 (even) and id 3 gives (3+1)/2 = 2, so both use ForeRuleK here.
                    if (MathTools.IsNumberEven(station.id)) {
                        if (MathTools.IsNumberEven(station.id / 2)) {
                            temp += ForeRuleK;
                        } else {
                            temp += BackRuleK;
                        }
                    } else {
                        if (MathTools.IsNumberEven((station.id + 1) / 2)) {
                            temp += ForeRuleK;
                        } else {
                            temp += BackRuleK;
                        }
                    }
                }
                station.backKplusSight = temp;
                if (Math.Abs(temp) <= deltaR) {
                    str1 += "ΔR后=" + MathTools.SimplifyRoundStr(temp, 1) + "mm;";
                    str2.Add("黑红面读数差ΔR(后视)=" + LevelStationInDegree.LineBreak + "K + 黑-红=" + MathTools.SimplifyRoundStr(temp, 1) + "mm≤" + MathTools.RoundStr(deltaR, 1, false) + "mm;");
                } else {
                    isAllRight = false;
                    str1 += OtherTools.AlertStr("ΔR后=" + MathTools.SimplifyRoundStr(temp, 1) + "mm;");
                    temps = "黑红面读数差ΔR(后视)=" + LevelStationInDegree.LineBreak + "K + 黑-红=" + MathTools.SimplifyRoundStr(temp, 1) + "mm＞" + MathTools.RoundStr(deltaR, 1, false) + "mm;";
                    str2.Add(OtherTools.AlertStr(temps));
                }
                // The fore staff always takes the opposite constant to the back staff at the same
                // station.
                temp = MathTools.ConvertReading(ReadingUnit, station.foreSight1 - station.foreSight2);
                if (isInCalculate) {
                    if (MathTools.IsNumberEven(station.currentId))
                        temp += BackRuleK;
                    else
                        temp += ForeRuleK;
                } else {
                    if (MathTools.IsNumberEven(station.id)) {
                        if (MathTools.IsNumberEven(station.id / 2)) {
                            temp += BackRuleK;
                        } else {
                            temp += ForeRuleK;
                        }
                    } else {
                        if (MathTools.IsNumberEven((station.id + 1) / 2)) {
                            temp += BackRuleK;
                        } else {
                            temp += ForeRuleK;
                        }
                    }
                }
                station.foreKplusSight = temp;
                if (Math.Abs(temp) <= deltaR) {
                    str1 += "ΔR前=" + MathTools.SimplifyRoundStr(temp, 1) + "mm;";
                    str2.Add("黑红面读数差ΔR(前视)=" + LevelStationInDegree.LineBreak + "K+黑-红=" + MathTools.SimplifyRoundStr(temp, 1) + "mm≤" + MathTools.RoundStr(deltaR, 1, false) + "mm;");
                } else {
                    isAllRight = false;
                    str1 += OtherTools.AlertStr("ΔR前=" + MathTools.SimplifyRoundStr(temp, 1) + "mm;");
                    temps = "黑红面读数差ΔR(前视)=" + LevelStationInDegree.LineBreak + "K+黑-红=" + MathTools.SimplifyRoundStr(temp, 1) + "mm＞" + MathTools.RoundStr(deltaR, 1, false) + "mm;";
                    str2.Add(OtherTools.AlertStr(temps));
                }
            }
            // Raw height differences from each reading set. They stay in reading units on the
            // station, and converted copies are used for the test.
            station.deltah1 = station.backSight1 - station.foreSight1;
            double deltah1 = MathTools.ConvertReading(ReadingUnit, station.deltah1);
            string diffName = "基、辅分划所测高差的差";
            station.deltah2 = station.backSight2 - station.foreSight2;
            double deltah2 = MathTools.ConvertReading(ReadingUnit, station.deltah2);
            // Analog: deltah2 is shifted by ±(BackRuleK − ForeRuleK), with the sign from (−1)^n
            // and n being currentId or ceil(id/2). Example: n = 1 with the defaults gives −1 ×
            // (4687 − 4787) = +100.
            if (!IsDigitalLevel) {
                if (isInCalculate) {
                    deltah2 += Math.Pow(-1, station.currentId) * (BackRuleK - ForeRuleK);
                } else {
                    if (!MathTools.IsNumberEven(station.id)) {
                        deltah2 += Math.Pow(-1, (station.id + 1) / 2) * (BackRuleK - ForeRuleK);
                    } else {
                        deltah2 += Math.Pow(-1, station.id / 2) * (BackRuleK - ForeRuleK);
                    }
                }
                diffName = "黑红面所测高差的差";
            }
            double deltaH = deltah1 - deltah2;
            station.deltah1minush2 = deltaH;
            if (Math.Abs(deltaH) <= deltah) {
                str1 += "Δh=" + MathTools.SimplifyRoundStr(deltaH, 1) + "mm;";
                str2.Add(diffName + "Δh=" + LevelStationInDegree.LineBreak + MathTools.SimplifyRoundStr(deltaH, 1) + "mm≤" + MathTools.RoundStr(deltah, 1, false) + "mm;");
            } else {
                isAllRight = false;
                str1 += OtherTools.AlertStr("Δh=" + MathTools.SimplifyRoundStr(deltaH, 1) + "mm;");
                temps = diffName + "Δh=" + LevelStationInDegree.LineBreak + MathTools.SimplifyRoundStr(deltaH, 1) + "mm＞" + MathTools.RoundStr(deltah, 1, false) + "mm;";
                str2.Add(OtherTools.AlertStr(temps));
            }
            // Mean height difference in reading units. The analog branches add the same ±K offset,
            // converted to reading units, before halving.
            station.averageH = (station.deltah1 + station.deltah2) / 2;
            if (!IsDigitalLevel) {
                if (isInCalculate) {
                    station.averageH = (station.deltah1 + station.deltah2 + Math.Pow(-1, station.currentId) * MathTools.ConvertToReadingUnit(ReadingUnit, BackRuleK - ForeRuleK)) / 2;
                } else {
                    if (!MathTools.IsNumberEven(station.id)) {
                        station.averageH = (station.deltah1 + station.deltah2 + Math.Pow(-1, (station.id + 1) / 2) * MathTools.ConvertToReadingUnit(ReadingUnit, BackRuleK - ForeRuleK)) / 2;
                    } else {
                        station.averageH = (station.deltah1 + station.deltah2 + Math.Pow(-1, station.id / 2) * MathTools.ConvertToReadingUnit(ReadingUnit, BackRuleK - ForeRuleK)) / 2;
                    }
                }
            }
            // Outside calculate the back point is the start point for id 1 and the previous id's
            // point otherwise. calculate sets lastNumber itself while reordering.
            if (!isInCalculate) {
                if (station.id == 1) {
                    station.lastNumber = startPt.number;
                } else {
                    station.lastNumber = stations[station.id - 2].number;
                }
            }
            // Turning-point test for each even id from 4 up, outside calculate only. It needs the
            // previous pair, so id 2 is excluded.
            if (!isInCalculate && MathTools.IsNumberEven(station.id) && station.id != 2) {
                double temp = 0;
                if (!IsDigitalLevel) {
                    if (MathTools.IsNumberEven(station.id / 2)) {
                        temp = -BackRuleK;
                    } else {
                        temp = -ForeRuleK;
                    }
                }
                // For id 4 this reads the fore readings of ids 1 and 2 (indexes 0, 1) and the back
                // readings of ids 3 and 4 (indexes 2, 3). Each reading pair is summed with temp,
                // converted, then averaged with temp.
                double backSight11 = stations[station.id - 4].foreSight1 + stations[station.id - 4].foreSight2 + temp;
                backSight11 = MathTools.ConvertReading(ReadingUnit, backSight11);
                backSight11 = (backSight11 + temp) / 2;
                double backSight12 = stations[station.id - 3].foreSight1 + stations[station.id - 3].foreSight2 + temp;
                backSight12 = MathTools.ConvertReading(ReadingUnit, backSight12);
                backSight12 = (backSight12 + temp) / 2;
                double foreSight11 = stations[station.id - 2].backSight1 + stations[station.id - 2].backSight2 + temp;
                foreSight11 = MathTools.ConvertReading(ReadingUnit, foreSight11);
                foreSight11 = (foreSight11 + temp) / 2;
                double foreSight12 = stations[station.id - 1].backSight1 + stations[station.id - 1].backSight2 + temp;
                foreSight12 = MathTools.ConvertReading(ReadingUnit, foreSight12);
                foreSight12 = (foreSight12 + temp) / 2;
                // The difference between the two earlier fore readings is compared with the
                // difference between the two new back readings; the result is tested against
                // deltat.
                double deltat1Plust2 = backSight11 - backSight12 - (foreSight11 - foreSight12);
                if (Math.Abs(deltat1Plust2) <= deltat) {
                    str1 += "Δt=" + MathTools.SimplifyRoundStr(deltat1Plust2, 1) + "mm;";
                    str2.Add("左右路线转点差Δt=" + LevelStationInDegree.LineBreak + MathTools.SimplifyRoundStr(deltat1Plust2, 1) + "mm≤" + MathTools.RoundStr(deltat, 1, false) + "mm;");
                } else {
                    isAllRight = false;
                    str1 += OtherTools.AlertStr("Δt=" + MathTools.SimplifyRoundStr(deltat1Plust2, 1) + "mm;");
                    temps = "左右路线转点差Δt=" + LevelStationInDegree.LineBreak + MathTools.SimplifyRoundStr(deltat1Plust2, 1) + "mm＞" + MathTools.RoundStr(deltat, 1, false) + "mm;";
                    str2.Add(OtherTools.AlertStr(temps));
                }
            }
            // levelPoints is null until calculate creates it. From then on each checked station is
            // added to the open section.
            if (levelPoints != null) {
                measuredDiff += MathTools.ConvertReading(ReadingUnit, station.averageH);
                numberOfStations++;
                distanceOfLevelPt += station.distance / 1000;
                // A MiddlePoint or EndPoint station closes the section. The level point takes its
                // number plus the station count, km and mm difference since the last closing
                // point.
                if (station.pointType == (int)LevelStationPtTypeInDegree.MiddlePoint || station.pointType == (int)LevelStationPtTypeInDegree.EndPoint) {
                    LevelPointInDegree levelPt = new LevelPointInDegree(station.number, numberOfStations, distanceOfLevelPt, measuredDiff);
                    levelPoints.Add(levelPt);
                    measuredDiff = 0;
                    numberOfStations = 0;
                    distanceOfLevelPt = 0;
                }
            }
            return isAllRight;
        }
        /// <summary>
        /// Full adjustment. It resets limits and totals, reorders the stations, checks each one in
        /// the new order while grouping them into level points, then forms the closure f and writes
        /// the route, closure and length lines to strs before assigning corrections and heights.
        /// </summary>
        public override void calculate(ref List<string> strs, bool isNeedToCreateRecord = false) {
            setInitialParas();
            clearCalculateData();
            // When no station is marked MiddlePoint, every station is marked as one, so each
            // station becomes its own section.
            if (isAllPointsMiddlePt()) {
                for (int i = 0; i < stationCount; i++) {
                    stations[i].pointType = (int)LevelStationPtTypeInDegree.MiddlePoint;
                }
            }
            // Reordering example with ids A1 B2 C3 D4: the odd ids go first in order (A, C), then
            // the even ids in reverse (D, B). currentId becomes 1..4 in that order. D takes B's
            // number and type, and B keeps its own number.
            List<LevelStationInDegree> levelStations1 = new List<LevelStationInDegree>();
            // With an odd station count the integer halving leaves the last station out of the
            // rebuilt list.
            int doubleStationCount = stationCount / 2;
            for (int i = 0; i < doubleStationCount; i++) {
                levelStations1.Add(stations[i * 2]);
                stations[i * 2].currentId = levelStations1.Count;
                if (i != 0)
                    stations[i * 2].lastNumber = stations[i * 2 - 2].number;
            }
            for (int id = doubleStationCount; id > 0; id--) {
                levelStations1.Add(stations[id * 2 - 1]);
                stations[id * 2 - 1].currentId = levelStations1.Count;
                stations[id * 2 - 1].lastNumber = stations[id * 2 - 1].number;
                if (id != 1) {
                    stations[id * 2 - 1].number = stations[id * 2 - 3].number;
                    stations[id * 2 - 1].pointType = stations[id * 2 - 3].pointType;
                }
            }
            // The field now holds the reordered list, so later calls, including
            // ConsoleObservationRecord and outputStrs, see this order.
            stations = levelStations1;
            stations[0].lastNumber = startPt.number;
            // The last station in the new order always closes the route at the end point.
            stations[stationCount - 1].pointType = (int)LevelStationPtTypeInDegree.EndPoint;
            stations[stationCount - 1].number = endPt.number;
            // swapData is called on each station with an even original id, which are exactly the
            // ones in the reversed second half.
            for (int i = 0; i < stationCount; i++) {
                if (MathTools.IsNumberEven(stations[i].id)) {
                    stations[i].swapData();
                }
            }
            // Must be set before the loop so checkStation uses currentId parity and running sums;
            // it is cleared again right after the loop.
            isInCalculate = true;
            levelPoints = new List<LevelPointInDegree>();
            levelPoints.Add(startPt);
            // When a record is wanted, the detailed lines are kept on each station in checkStr;
            // otherwise they are discarded.
            for (int i = 0; i < stationCount; i++) {
                string str1 = "";
                if (isNeedToCreateRecord) {
                    stations[i].checkStr = new List<string>();
                    checkStation(stations[i], ref str1, ref stations[i].checkStr);
                } else {
                    List<string> str2 = new List<string>();
                    checkStation(stations[i], ref str1, ref str2);
                }
                sumDeltah += MathTools.ConvertHeight(ReadingUnit, stations[i].averageH);
                sumOfL += stations[i].distance / 1000;
            }
            isInCalculate = false;
            sumVrTemp = 0;
            string limitStr = calculateLimitf(sumOfL);
            // Example: sumDeltah = 0.0042 with equal start and end heights and no preCorrection
            // gives f = 4.2 mm.
            calculatedf = (sumDeltah - endPt.height + startPt.height) * 1000 + preCorrection;
            // Only Type 1 writes the route name, adjustment mode and closure check against ±8√L.
            if (Type == 1) {
                strs.Add("路线名：三等往返水准路线(单程双转点)");
                if (IsStationNumsAdjust)
                    strs.Add("平差方式：根据测站数进行平差");
                else
                    strs.Add("平差方式：根据距离进行平差");
                string str = "往返高差不符值f=" + MathTools.RoundStr(calculatedf, 1, true) + "mm";
                if (Math.Abs(calculatedf) <= f) {
                    str += "≤[f]" + LevelStationInDegree.LineBreak + "=" + limitStr + "=±" + MathTools.RoundStr(f, 1, false) + "mm";
                } else {
                    str += "＞[f]" + LevelStationInDegree.LineBreak + "=" + limitStr + "=±" + MathTools.RoundStr(f, 1, false) + "mm";
                    str = OtherTools.AlertStr(str);
                }
                strs.Add(str);
            }
            // Route length is tested against L; over the limit the line is wrapped as an alert.
            string temp = "路线总长L=" + MathTools.RoundStr(sumOfL, 2, false) + "km";
            if (sumOfL <= L) {
                temp += "≤[L]=" + MathTools.RoundStr(L, 1, true) + "km";
            } else {
                temp += "＞[L]=" + MathTools.RoundStr(L, 1, true) + "km";
                temp = OtherTools.AlertStr(temp);
            }
            strs.Add(temp);
            // Each section takes a share of −f: by station count, or by km. Example: f = 6 mm, 12
            // stations and a 3-station section give −1.5 mm. Heights chain from startPt, and the
            // mm difference is divided by 1000.
            for (int i = 1; i < levelPoints.Count; i++) {
                if (IsStationNumsAdjust) {
                    levelPoints[i].correction = -calculatedf * levelPoints[i].numberOfLevelStations / stationCount;
                } else {
                    levelPoints[i].correction = -calculatedf * levelPoints[i].distance / sumOfL;
                }
                levelPoints[i].correctedDifference = levelPoints[i].measuredDifference + levelPoints[i].correction;
                levelPoints[i].height = levelPoints[i - 1].height + levelPoints[i].correctedDifference / 1000;
            }
        }
        /// <summary>
        /// Returns false as soon as any station is a MiddlePoint, so it is true only when none is
        /// marked, and also for an empty list.
        /// </summary>
        public bool isAllPointsMiddlePt() {
            for (int i = 0; i < stationCount; i++) {
                if (stations[i].pointType == (int)LevelStationPtTypeInDegree.MiddlePoint)
                    return false;
            }
            return true;
        }
        /// <summary>
        /// For Type 1, f = 8√L mm, e.g. 4 km gives 16 mm. Other types only add the margin to the
        /// existing f.
        /// </summary>
        public override string calculateLimitf(double length) {
            string limitStr = "";
            if (Type == 1) {
                limitStr = "±8√L";
                f = 8 * Math.Sqrt(length);
            }
            f += MathTools.Infinitesimal;
            return limitStr;
        }
        /// <summary>
        /// Writes the header in the field order the string constructor reads at indexes 0–15. Start
        /// and end points are written as number;height. Each station's own output follows the '/'.
        /// </summary>
        public override string outputStrs() {
            StringBuilder sb = new StringBuilder();
            if (IsDigitalLevel)
                sb.Append("SVM_a：");
            else
                sb.Append("SVM_A：");
            sb.Append(preCorrection.ToString() + "|");
            sb.Append(startPt.number + ";" + startPt.height + "|" + endPt.number + ";" + endPt.height + "|");

            sb.Append(IsRecordMode.ToString() + "|");
            sb.Append(IsCheckAndAlert.ToString() + "|");
            sb.Append(Type.ToString() + "|");
            sb.Append(IsStationNumsAdjust.ToString() + "|");
            sb.Append(LevelType.ToString() + "|");
            sb.Append(BackRuleK.ToString() + "|");
            sb.Append(ForeRuleK.ToString() + "|");
            sb.Append(IsOpticalMicrometer.ToString() + "|");
            sb.Append(Landforms.ToString() + "|");
            sb.Append(ReadingUnit.ToString() + "|");
            sb.Append(DigitalRepeatTimes.ToString() + "|");
            sb.Append(isCaluclateMode.ToString() + "|");
            sb.Append(MathTools.RoundingType.ToString() + "/");
            foreach (LevelStationInDegree station in stations) {
                sb.Append(station.output());
            }
            return sb.ToString();
        }
        /// <summary>
        /// Row 0 holds the column labels and each later row is one station's record, in the current
        /// list order.
        /// </summary>
        public override string[] ConsoleObservationRecord() {
            string[] strs = new string[stations.Count + 1];
            if (IsDigitalLevel) {
                if (DigitalRepeatTimes > 1)
                    strs[0] = "(1-1)|";
                else
                    strs[0] = "(1)|";
                // For digital levels with repeats, each of the two reading sets gets one label per
                // repeat. Example: 3 repeats give (1-1)|(1-2)|(1-3)| and then (2-1)|(2-2)|(2-3)|.
                for (int i = 1; i < DigitalRepeatTimes; i++) {
                    strs[0] += "(1-" + (i + 1).ToString() + ")|";
                }
                if (DigitalRepeatTimes > 1)
                    strs[0] += "(2-1)|";
                else
                    strs[0] += "(2)|";
                for (int i = 1; i < DigitalRepeatTimes; i++) {
                    strs[0] += "(2-" + (i + 1).ToString() + ")|";
                }
                strs[0] += "(12)|(13)|(3)|(4)|(8)|(7)|(14)|(15)|||(10)|(9)|(11)||后视点\n→\n前视点";
            } else {
                strs[0] = "(1)|(2)|(5)|(6)|(12)|(13)|(3)|(4)|(8)|(7)|(14)|(15)|||(10)|(9)|(11)||后视点\n→\n前视点";
            }
            for (int i = 0; i < stationCount; i++) {
                strs[i + 1] = stations[i].outputForObservationRecord();
            }
            return strs;
        }
        /// <summary>
        /// Needs levelPoints from calculate. Each row is number;corrected difference;height, and
        /// the first row has no difference.
        /// </summary>
        public override string[] ConsoleHeightTable() {
            string[] strs = new string[levelPtsCount];
            strs[0] = levelPoints[0].number + ";;" + startPt.height;
            for (int i = 1; i < levelPtsCount; i++) {
                strs[i] = levelPoints[i].number + ";";
                strs[i] += MathTools.RoundStr(levelPoints[i].correctedDifference, 1, false) + ";";
                // The last row prints the given end height rather than the computed one.
                if (i == levelPtsCount - 1)
                    strs[i] += endPt.height;
                else
                    strs[i] += MathTools.RoundStr(levelPoints[i].height, 3, false);
            }
            return strs;
        }
        /// <summary>
        /// Rows are number;stations;km;measured;correction;corrected;height. One extra total row
        /// prints stationCount, sumOfL, sumDeltah in mm, −f and the sum of corrected differences.
        /// </summary>
        public override string[] ConsoleDetailedAdjustmentTable() {
            double sumOfCorredctedDifference = 0;
            string[] strs = new string[levelPtsCount + 1];
            strs[0] = levelPoints[0].number + ";;;;;;" + startPt.height;
            for (int i = 1; i < levelPtsCount; i++) {
                strs[i] = levelPoints[i].number + ";";
                strs[i] += levelPoints[i].numberOfLevelStations + ";";
                strs[i] += MathTools.RoundStr(levelPoints[i].distance, 3, false) + ";";
                strs[i] += MathTools.RoundStr(levelPoints[i].measuredDifference, 1, false) + ";";
                strs[i] += MathTools.RoundStr(levelPoints[i].correction, 2, false) + ";";
                strs[i] += MathTools.RoundStr(levelPoints[i].correctedDifference, 1, false) + ";";
                if (i == levelPtsCount - 1)
                    strs[i] += endPt.height;
                else
                    strs[i] += MathTools.RoundStr(levelPoints[i].height, 3, false);
                sumOfCorredctedDifference += levelPoints[i].correctedDifference;
            }
            strs[levelPtsCount] = "∑;" + stationCount + ";" + MathTools.RoundStr(sumOfL, 2, false) + ";" + MathTools.RoundStr(sumDeltah * 1000, 1, false) + ";" + MathTools.RoundStr(-calculatedf, 1, false) + ";" + MathTools.RoundStr(sumOfCorredctedDifference, 1, true) + ";";
            return strs;
        }
        public override double getPreCorrection() {
            return preCorrection;
        }
        /// <summary>
        /// Builds the station label and its from→to line. stationNo is 1-based, and the from-point
        /// is that of the station two places earlier, i.e. the previous station of the same pair
        /// side.
        /// </summary>
        public override string getStationStr(int stationNo, out float spacing) {
            string str = "<size=15>" + stations[stationNo - 1].ToString() + "</size>\n";
            string fromStationNo = "";
            string toStationNo = "";
            // The first two stations both start at the start point.
            if (stationNo == 1 || stationNo == 2) {
                fromStationNo = startPt.number;
                toStationNo = stations[stationNo - 1].number;
            } else {
                fromStationNo = stations[stationNo - 3].number;
                toStationNo = stations[stationNo - 1].number;
            }
            // Layout depends on the combined name length. Up to 6 characters fit on one line
            // (spacing 1.5), up to 10 break after the arrow, and longer names put the arrow on its
            // own line.
            if (fromStationNo.Length + toStationNo.Length <= 6) {
                str += fromStationNo + "→" + toStationNo;
                spacing = 1.5f;
            } else if (fromStationNo.Length + toStationNo.Length <= 10) {
                str += fromStationNo + "→\n" + toStationNo;
                spacing = 1f;
            } else {
                str += fromStationNo + "\n→\n" + toStationNo;
                spacing = 1f;
            }
            return str;
        }
        /// <summary>
        /// Inserts the new pair just before the last pair and renumbers the last four. Example: 6
        /// stations become 8, the new pair gets ids 5 and 6, and the old last pair moves to 7 and
        /// 8. At least two stations must already exist.
        /// </summary>
        public override void addNewStation(LevelStationInDegree station1, LevelStationInDegree station2) {
            int count = stationCount;
            stations.Insert(count - 2, station1);
            stations.Insert(count - 1, station2);
            station1.id = stationCount - 3;
            station2.id = stationCount - 2;
            stations[stationCount - 2].id = stationCount - 1;
            stations[stationCount - 1].id = stationCount;
        }
        /// <summary>
        /// Removes the pair starting at this id, i.e. ids id and id + 1, and shifts every later id
        /// down by 2.
        /// </summary>
        public override void removeStation(int id) {
            stations.RemoveRange(id - 1, 2);
            for (int i = id - 1; i < stationCount; i++) {
                stations[i].id -= 2;
            }
        }
        /// <summary>
        /// Both stations of the final pair end on the same point, so both take the new number.
        /// </summary>
        public override void modifyEndPtNumber(string number) {
            stations[stationCount - 1].number = number;
            stations[stationCount - 2].number = number;
        }
        #endregion
    }
}
