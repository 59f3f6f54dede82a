/*
 * Checks a second-order levelling line station by station against tolerances, then computes the
 * line's misclosure and spreads the correction over the measured points. The string constructor or
 * the caller fills the static settings, the end points and the stations, and those settings are
 * shared by every instance and copied into LevelStationInDegree statics. calculate drives the
 * work: it resets limits and accumulators, runs checkStation on each station in order, and
 * collects segment results into levelPoints. It then derives the closure limit through
 * calculateLimitf and distributes the correction. The Console* table methods read levelPoints and
 * the sums, so they need calculate to have run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Algorithm
{
    class SecondLevelCalculation:LevelCalculationInDegree
    {
        /// <summary>
        /// Recomputed on every read from the static LevelType, so changing LevelType at any time
        /// switches all instances between the digital and optical checks.
        /// </summary>
        public static bool IsDigitalLevel
        {
            get {
                if (LevelType == (int)LevelTypeInDegree.DigitalElectronic) return true;
                else return false;
            }
        }

        /// <summary>
        /// Known start benchmark; calculate puts it at levelPoints[0], and its height anchors the
        /// chained heights.
        /// </summary>
        public LevelPointInDegree startPt;
        /// <summary>
        /// Known end benchmark; its height enters the misclosure, and its number is given to the
        /// last station in calculate.
        /// </summary>
        public LevelPointInDegree endPt;
        /// <summary>
        /// Ordered stations; checkStation and removeStation rely on each station's id equalling its
        /// list index plus one.
        /// </summary>
        public List<LevelStationInDegree> stations;

        public int stationCount
        {
            get { return stations.Count; }
        }

        /// <summary>
        /// Index 0 is startPt, and each later entry is one segment closed by a MiddlePoint or
        /// EndPoint station; calculate rebuilds the list.
        /// </summary>
        public List<LevelPointInDegree> levelPoints;
        public int levelPtsCount
        {
            get { return levelPoints.Count; }
        }
        /// <summary>
        /// Misclosure in millimetres as labelled in the report, which is measured minus known
        /// height difference plus preCorrection.
        /// </summary>
        public double calculatedf = 0.0;
        /// <summary>
        /// Running sum of station mean height differences in ConvertHeight units; it is multiplied
        /// by 1000 for the summary row.
        /// </summary>
        double sumDeltah = 0.0;
        /// <summary>
        /// Running route length; each station distance is divided by 1000 and reported as
        /// kilometres.
        /// </summary>
        double sumOfL = 0.0;
        /// <summary>
        /// Static settings are shared by all instances, and the string constructor overwrites them,
        /// so loading one line changes the settings used by every other line.
        /// </summary>
        public static bool IsDoubleSetLevel = false;
        public static bool IsCheckAndAlert = true;
        public static int Type = 1;
        public static bool IsStationNumsAdjust = true;
        public static int LevelType = 1;
        /// <summary>
        /// Rod constants: the optical check adds one of them to black minus red, swapping which one
        /// by station parity, and their difference corrects the red-face height difference.
        /// </summary>
        public static double BackRuleK = 4687;
        public static double ForeRuleK = 4787;
        public static bool Is1CmRule = false;
        public static int Landforms = 1;
        public static int ReadingUnit = 1;
        public static int DigitalRepeatTimes = 1;
        /// <summary>
        /// When true, checkStation skips the sight-length and distance-difference checks, and
        /// station.distance keeps whatever value it already had.
        /// </summary>
        public static bool isCaluclateMode = false;

        /// <summary>
        /// Tolerance fields: the values here are only defaults, and setInitialParas overwrites all
        /// of them except f, which calculateLimitf sets.
        /// </summary>
        public double L = 750.0;
        public double maxl = 50.0;
        public double minl = 3;
        public double vr = 1.0;
        public double svr = 3.0;
        public double minH = 0.3;    // 最小视线高度
        public double maxH = 2.8;//最大视线高度
        public double deltar = 3;//上下中丝读数差
        public double deltaR = 0.4;//基辅(黑红)面读数差
        public double deltah = 0.6;//基辅(黑红)面高差的差
        public double f = 3;//往返较差或闭合差限差
        /// <summary>
        /// Added in millimetres to the misclosure; it is read from and written back to the first
        /// block of the stored string.
        /// </summary>
        public double preCorrection = 0.0;
        /// <summary>
        /// Per-segment accumulators that checkStation adds to until a segment-closing station;
        /// clearCalculateData and segment closing reset them.
        /// </summary>
        private double measuredDiff = 0.0;
        private int numberOfStations = 0;
        private double distanceOfLevelPt = 0.0;

        /// <summary>
        /// Sets the static LevelStationInDegree.Degree, which affects every station object, not
        /// only this line's stations.
        /// </summary>
        public SecondLevelCalculation()
        {
            stations = new List<LevelStationInDegree>();
            LevelStationInDegree.Degree = 2;
        }
        
        /// <summary>
        /// Parses the layout written by outputStrs: blocks split by '/', with the first block split
        /// by '|' into 16 settings fields. Each later block becomes a station whose id is that
        /// block's index. int and double TryParse set the target to 0 when parsing fails.
        /// </summary>
        public SecondLevelCalculation(string str) {
            stations = new List<LevelStationInDegree>();
            LevelStationInDegree.Degree = 2;
            string[] parts = str.Split('/');
            string[] blockParts = parts[0].Split('|');
            // The first field is a prefix, a full-width colon, then the pre-correction; only the
            // text after the colon is parsed.
            double.TryParse(blockParts[0].Split('：')[1], out preCorrection);               
            startPt = new LevelPointInDegree(blockParts[1]);
            endPt = new LevelPointInDegree(blockParts[2]);
            // bool.ToString writes "True", which these comparisons match; any other text reads as
            // false.
            IsDoubleSetLevel = blockParts[3] == "True" ? true : false;
            IsCheckAndAlert = blockParts[4] == "True" ? true : false;
            int.TryParse(blockParts[5], out Type);
            IsStationNumsAdjust = blockParts[6] == "True" ? true : false;
            int.TryParse(blockParts[7], out LevelType);
            double.TryParse(blockParts[8], out BackRuleK);
            double.TryParse(blockParts[9], out ForeRuleK);
            Is1CmRule = blockParts[10] == "True" ? true : false;
            int.TryParse(blockParts[11], out Landforms);
            int.TryParse(blockParts[12], out ReadingUnit);
            int.TryParse(blockParts[13], out DigitalRepeatTimes);
            isCaluclateMode = blockParts[14] == "True" ? true : false;
            int.TryParse(blockParts[15], out MathTools.RoundingType);
            // Pushes the freshly parsed statics into LevelStationInDegree before the stations are
            // built, presumably so station parsing sees the same mode.
            LevelStationInDegree.IsDigital = IsDigitalLevel;
            LevelStationInDegree.DigitalRepeatTimes = DigitalRepeatTimes;
            LevelStationInDegree.isDoubleSet = IsDoubleSetLevel;
            for (int i = 1; i < parts.Length; i++) {
                // Blocks of length 0 or 1, such as a trailing empty block after the last '/', are
                // skipped, but the index still advances.
                if (parts[i].Length>1)
                    stations.Add(new LevelStationInDegree(i, parts[i]));
            }
        }
        /// <summary>
        /// Resets all tolerances from the current static settings; calculate calls it first, so
        /// changing a setting and recalculating takes effect.
        /// </summary>
        public override void setInitialParas()
        {
            if (Type == 1)
                L = 750f;
            else
                L = 750f;
            // Landform 2 raises the route length limit by half, for example from 750 to 1125.
            if(Landforms == 2)
                L=L*3/2;
            // Digital levels use a higher minimum sight height and wider single and cumulative
            // distance-difference limits, 1.5 and 6, than optical ones, 1 and 3.
            if (IsDigitalLevel)
            {
                minl = 3f;
                minH = 0.55;
                vr=1.5f;
                svr=6f;
            }
            else
            {
                minl = 3f;
                minH = 0.3;
                vr=1f;
                svr=3f;
            }

            // The limit for the stadia mean versus middle-wire difference: 1.5 normally, 3 when
            // Is1CmRule is set.
            if (!Is1CmRule)
            {
                deltar = 1.5f;
            }
            else
            {
                deltar = 3f;
            }
            maxl = 50f;
            maxH = 2.8;
            deltaR = 0.4;
            deltah = 0.6;

            // Upper limits are nudged up and lower limits down by MathTools.Infinitesimal, so a
            // value exactly on a limit still passes the <= or >= tests despite floating-point
            // error.
            L = L + MathTools.Infinitesimal;
            maxl = maxl + MathTools.Infinitesimal;
            minl = minl - MathTools.Infinitesimal;
            vr = vr + MathTools.Infinitesimal;
            svr = svr + MathTools.Infinitesimal;
            minH = minH - MathTools.Infinitesimal;
            maxH = maxH + MathTools.Infinitesimal;
            deltar = deltar + MathTools.Infinitesimal;
            deltaR = deltaR + MathTools.Infinitesimal;
            deltah = deltah + MathTools.Infinitesimal;
        }

        /// <summary>
        /// Zeroes every accumulator that checkStation and calculate add to, so a repeated calculate
        /// on the same object starts from zero instead of doubling sums.
        /// </summary>
        private void clearCalculateData() {
            calculatedf = 0.0;
            sumDeltah = 0.0;
            sumOfL = 0.0;
            measuredDiff = 0.0;
            numberOfStations = 0;
            distanceOfLevelPt = 0.0;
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

        /// <summary>
        /// Returns the live list, so callers that change it change this calculation's stations.
        /// </summary>
        public override List<LevelStationInDegree> getStations()
        {
            return stations;
        }

        /// <summary>
        /// 检核一个测站，返回是否超限。
        /// </summary>
        /// <param name="station">检核的测站</param>
        /// <param name="str1">该测站过程中结果，如果超限项返回格式为：xx=xx;否则为yy=yy;</param>
        /// <param name="str2">该测站详细过程结果，返回时，如果超限项，格式前加入报警标记，否则一律不加入报警标记</param>
        /// <returns>是否超限</returns>
        public override bool checkStation(LevelStationInDegree station, ref string str1, ref List<String> str2)
        {
            // Any failed check clears this flag, but every later check still runs, so str1 and
            // str2 always carry the full set of results.
            bool isSatisfied = true;
            string alertStr = "";
            
            /*----视线长度--*/
            double l2, l1, sumOfDist = 0, L2 = 0, hh=0;
            string diffName="";
            
            
            // Sight-length and distance-difference checks run only outside calculate mode, because
            // they also derive station.distance and station.differenceOfDist.
            if (!isCaluclateMode)
            {
                // Digital distances are the average of the repeated instrument distance readings;
                // optical distances come from the spread between the lower and upper stadia wires.
                if (IsDigitalLevel)
                {
                    station.backDist = MathTools.GetAverageValue(station.backVLs);
                    station.foreDist = MathTools.GetAverageValue(station.foreVLs);
                }
                else
                {
                    station.backDist = Math.Abs(station.backDownWire - station.backUpWire);
                    station.foreDist = Math.Abs(station.foreDownWire - station.foreUpWire);
                }
                
                
                l2 = MathTools.ConvertReading(ReadingUnit, station.backDist) / 10.0;
                l1 = MathTools.ConvertReading(ReadingUnit, station.foreDist) / 10.0;

                // For digital levels the distances computed just above are replaced by
                // ConvertHeight of the raw distance.
                if (IsDigitalLevel)
                {
                    l2 = MathTools.ConvertHeight(ReadingUnit, station.backDist);
                    l1 = MathTools.ConvertHeight(ReadingUnit, station.foreDist);
                }
                
                // The longer of the back and fore sights is the one tested against the
                // sight-length limits.
                L2 = Math.Max(l2, l1);
                sumOfDist = l2 + l1;

                // Digital levels check both the minimum and maximum length, optical levels only
                // the maximum. str1 gets exactly one l= entry, because a length below 3 can never
                // also exceed 50.
                if (IsDigitalLevel)
                {
                    bool isMinlSatisfied = false;
                    
                    if (L2 >= minl)
                    {
                        isMinlSatisfied = true;
                        str2.Add("视线长度l=" + MathTools.SimplifyRoundStr(L2, 1) + "m≥" + MathTools.RoundStr(minl, 1, true) + "m;");
                    }
                    else
                    {
                        isSatisfied = false;
                        isMinlSatisfied = false;
                        str1 = str1 + OtherTools.AlertStr("l=" + MathTools.SimplifyRoundStr(L2, 1) + "m;");
                        alertStr = "视线长度l=" + MathTools.SimplifyRoundStr(L2, 1) + "m＜" + MathTools.RoundStr(minl, 1, true) + "m;";
                       
                        str2.Add(OtherTools.AlertStr(alertStr));
                    }

                    if (L2 <= maxl)
                    {
                        if (isMinlSatisfied) str1 = str1 + "l=" + MathTools.SimplifyRoundStr(L2, 1) + "m;";
                        str2.Add("视线长度l=" + MathTools.SimplifyRoundStr(L2, 1) + "m≤" + MathTools.RoundStr(maxl, 1, true) + "m;");
                    }
                    else
                    {
                        isSatisfied = false;
                        if (isMinlSatisfied)
                            str1 = str1 + OtherTools.AlertStr("l=" + MathTools.SimplifyRoundStr(L2, 1) + "m;");
                        alertStr = "视线长度l=" + MathTools.SimplifyRoundStr(L2, 1) + "m＞" + MathTools.RoundStr(maxl, 1, true) + "m;";
                       
                        str2.Add(OtherTools.AlertStr(alertStr));
                    }
                }
                else
                {
                    if (L2 <= maxl)
                    {
                        str1 = str1  + "l=" + MathTools.SimplifyRoundStr(L2, 1) + "m;";
                        str2.Add("视线长度l=" + MathTools.SimplifyRoundStr(L2, 1) + "m≤" + MathTools.RoundStr(maxl, 1, true) + "m;");
                    }
                    else
                    {
                        isSatisfied = false;
                        str1 = str1 + OtherTools.AlertStr("l=" + MathTools.SimplifyRoundStr(L2, 1) + "m;");
                        alertStr = "视线长度l=" + MathTools.SimplifyRoundStr(L2, 1) + "m＞" + MathTools.RoundStr(maxl, 1, true) + "m;";
                        
                        str2.Add(OtherTools.AlertStr(alertStr));
                    }
                }
               

                station.distance = sumOfDist;
                // Distance difference is back minus fore, so positive means the back sight was
                // longer.
                double deltal = l2 - l1;
                station.differenceOfDist = deltal;
                if (Math.Abs(deltal) <= vr)
                {
                    str1 = str1  + "d=" + MathTools.SimplifyRoundStr(deltal, 1) + "m;";
                    str2.Add("前后视距差d=" + MathTools.SimplifyRoundStr(deltal, 1) +
                        "m≤" + MathTools.RoundStr(vr, 1, false) + "m;");
                }
                else
                {
                    isSatisfied = false;
                    str1 = str1 + OtherTools.AlertStr( "d=" + MathTools.SimplifyRoundStr(deltal, 1) + "m;");
                    alertStr = "前后视距差d=" + MathTools.SimplifyRoundStr(deltal, 1) +
                        "m＞" + MathTools.RoundStr(vr, 1, false) + "m;";
                    
                    str2.Add(OtherTools.AlertStr(alertStr));
                }
                // The cumulative difference adds the previous station's stored total, found
                // through id minus 2. Example: d values of 0.4, -0.7 and 0.2 give ∑d of 0.4, -0.3
                // and -0.1. Earlier stations must therefore be checked before later ones.
                if (station.id==1)
                    station.sumOfVr = deltal;
                else
                    station.sumOfVr = deltal + stations[station.id - 2].sumOfVr;
                double sumOfVr = station.sumOfVr;
                if (Math.Abs(sumOfVr) <= svr)
                {
                    str1 = str1  + "∑d=" + MathTools.SimplifyRoundStr(sumOfVr, 1) + "m;";
                    str2.Add("累计视距差∑d=" + MathTools.SimplifyRoundStr(sumOfVr, 1) +
                        "m≤" + MathTools.RoundStr(svr, 1, false) + "m;");
                }
                else
                {
                    isSatisfied = false;
                    str1 = str1 + OtherTools.AlertStr("∑d=" + MathTools.SimplifyRoundStr(sumOfVr, 1) + "m;");
                    alertStr = "累计视距差∑d=" + MathTools.SimplifyRoundStr(sumOfVr, 1) +
                        "m＞" + MathTools.RoundStr(svr, 1, false) + "m;";
                    
                    str2.Add(OtherTools.AlertStr(alertStr));
                }
            }
            /*--- 视线高度--*/
            hh = 0;
            // l2, L2, l1 and hh are reused here as scratch for the four middle readings. Both the
            // lowest and highest readings must stay within minH and maxH.
            if (IsDigitalLevel)
            {
                l2 = MathTools.ConvertHeight(ReadingUnit, station.backSight1);
                L2 = MathTools.ConvertHeight(ReadingUnit, station.backSight2);
                l1 = MathTools.ConvertHeight(ReadingUnit, station.foreSight1);
                hh = MathTools.ConvertHeight(ReadingUnit, station.foreSight2);
                double miniH = MathTools.getMin(new double[] { l2, L2, l1, hh });
                double maxiH = MathTools.getMax(new double[] { l2, L2, l1, hh });
                if (miniH >= minH && maxiH <= maxH)
                {
                    str1 = str1  + "h=" + MathTools.SimplifyRoundStr(maxiH, 1) + "m;";
                    str2.Add("视线高度h=" + MathTools.SimplifyRoundStr(miniH, 1) +
                            "m≥" + MathTools.RoundStr(minH, 2, false) + "m;");
                    str2.Add("视线高度h=" + MathTools.SimplifyRoundStr(maxiH, 1) +
                        "m≤" + MathTools.RoundStr(maxH, 2, false) + "m;");
                }
                else
                {
                    isSatisfied = false;
                    // When the check fails, the report names the low reading if it is below minH,
                    // and otherwise the high reading.
                    if (miniH < minH)
                    {
                        str1 = str1 + OtherTools.AlertStr("h=" + MathTools.SimplifyRoundStr(miniH, 1) + "m;");
                        alertStr = "视线高度h=" + MathTools.SimplifyRoundStr(miniH, 1) +
                            "m＜" + MathTools.RoundStr(minH, 2, false) + "m;";
                    }
                    else {
                        str1 = str1 + OtherTools.AlertStr("h=" + MathTools.SimplifyRoundStr(maxiH, 1) + "m;");
                        alertStr = "视线高度h=" + MathTools.SimplifyRoundStr(maxiH, 1) +
                            "m＞" + MathTools.RoundStr(maxH, 2, false) + "m;";
                    }
                    str2.Add(OtherTools.AlertStr(alertStr));
                }
            }
            else
            {
                // Optical levels test only the lower-wire readings of the back and fore sights
                // against the minimum height.
                l2 = MathTools.ConvertHeight(ReadingUnit, station.backDownWire);
                L2 = MathTools.ConvertHeight(ReadingUnit, station.foreDownWire);
                double miniH = MathTools.getMin(new double[] { l2, L2 });
                if (miniH >= minH)
                {
                    str1 = str1  + "h=" + MathTools.SimplifyRoundStr(miniH, 1) + "m;";
                    str2.Add("视线高度h=" + MathTools.SimplifyRoundStr(miniH, 1) +
                        "m≥" + MathTools.RoundStr(minH, 1, false) + "m;");
                }
                else
                {
                    isSatisfied = false;
                    str1 = str1 + OtherTools.AlertStr("h=" + MathTools.SimplifyRoundStr(miniH, 1) + "m;");
                    alertStr = "视线高度h=" + MathTools.SimplifyRoundStr(miniH, 1) +
                        "m＜" + MathTools.RoundStr(minH, 1, false) + "m;";
                    
                    str2.Add(OtherTools.AlertStr(alertStr));
                }
            }
            
            /*--- 上下丝读数差是否≤1.5mm或3mm ---*/
            if (!IsDigitalLevel)
            {
                double deltar_l2 = MathTools.ConvertReading(ReadingUnit,
                    (station.backUpWire + station.backDownWire) / 2.0 - station.backSight1);
                if (Math.Abs(deltar_l2) <= deltar)
                {
                    str1 = str1 + "Δr后=" + MathTools.SimplifyRoundStr(deltar_l2, 1) + "mm;";
                    str2.Add("上下丝读数平均值与中丝读数的差Δr(后视)="+ LevelStationInDegree.LineBreak+MathTools.SimplifyRoundStr(deltar_l2, 1) +
                        "mm≤" + MathTools.RoundStr(deltar, 1, false) + "mm;");
                }
                else
                {
                    isSatisfied = false;
                    str1 = str1 + OtherTools.AlertStr("Δr后=" + MathTools.SimplifyRoundStr(deltar_l2, 1) + "mm;");
                    alertStr = "上下丝读数平均值与中丝读数的差Δr(后视)=" + LevelStationInDegree.LineBreak + 
                        MathTools.SimplifyRoundStr(deltar_l2, 1) + "mm＞" + MathTools.RoundStr(deltar, 1, false) + "mm;";
                   
                    str2.Add(OtherTools.AlertStr(alertStr));
                }

                double deltar_h2 = MathTools.ConvertReading(ReadingUnit,
                    (station.foreUpWire + station.foreDownWire) / 2.0 - station.foreSight1);
                if (Math.Abs(deltar_h2) <= deltar)
                {
                    str1 = str1 + "Δr前=" + MathTools.SimplifyRoundStr(deltar_h2, 1) + "mm;";
                    str2.Add("上下丝读数平均值与中丝读数的差Δr(前视)="+ LevelStationInDegree.LineBreak+MathTools.SimplifyRoundStr(deltar_h2, 1) +
                        "mm≤" + MathTools.RoundStr(deltar, 1, false) + "mm;");
                }
                else
                {
                    isSatisfied = false;
                    str1 = str1 + OtherTools.AlertStr("Δr前=" + MathTools.SimplifyRoundStr(deltar_h2, 1) + "mm;");
                    alertStr = "上下丝读数平均值与中丝读数的差Δr(前视)=" + LevelStationInDegree.LineBreak + 
                        MathTools.SimplifyRoundStr(deltar_h2, 1) + "mm＞" + MathTools.RoundStr(deltar, 1, false) + "mm;";
                    
                    str2.Add(OtherTools.AlertStr(alertStr));
                }
            }
            /*----基辅分划读数差是否≤1.0mm或3mm--*/
            if (!IsDoubleSetLevel)
            {
                if (IsDigitalLevel)
                {
                    double deltaR_l2 = MathTools.ConvertReading(ReadingUnit, station.backSight1
                        - station.backSight2);
                    station.backKplusSight = deltaR_l2;
                    if (Math.Abs(deltaR_l2) <= deltaR)
                    {
                        str1 = str1  + "ΔR后=" + MathTools.SimplifyRoundStr(deltaR_l2, 1) + "mm;";
                        str2.Add("基辅分划读数差ΔR(后视)=" + LevelStationInDegree.LineBreak+MathTools.SimplifyRoundStr(deltaR_l2, 1) +
                            "mm≤" + MathTools.RoundStr(deltaR, 1, false) + "mm;");
                    }
                    else
                    {
                        isSatisfied = false;
                        str1 = str1 + OtherTools.AlertStr("ΔR后=" + MathTools.SimplifyRoundStr(deltaR_l2, 1) + "mm;");
                        alertStr = "基辅分划读数差ΔR(后视)=" + LevelStationInDegree.LineBreak + 
                            MathTools.SimplifyRoundStr(deltaR_l2, 1) + "mm＞" + MathTools.RoundStr(deltaR, 1, false) + "mm;";
                       
                        str2.Add(OtherTools.AlertStr(alertStr));
                    }

                    double deltaR_h2 = MathTools.ConvertReading(ReadingUnit, station.foreSight1
                        - station.foreSight2);
                    station.foreKplusSight = deltaR_h2;
                    if (Math.Abs(deltaR_h2) <= deltaR)
                    {
                        str1 = str1  + "ΔR前=" + MathTools.SimplifyRoundStr(deltaR_h2, 1) + "mm;";
                        str2.Add("基辅分划读数差ΔR(前视)="+ LevelStationInDegree.LineBreak+MathTools.SimplifyRoundStr(deltaR_h2, 1) +
                            "mm≤" + MathTools.RoundStr(deltaR, 1, false) + "mm;");
                    }
                    else
                    {
                        isSatisfied = false;
                        str1 = str1 + OtherTools.AlertStr("ΔR前" + " = " + MathTools.SimplifyRoundStr(deltaR_h2, 1) + "mm;");
                        alertStr = "基辅分划读数差ΔR(前视)=" + LevelStationInDegree.LineBreak + 
                            MathTools.SimplifyRoundStr(deltaR_h2, 1) + "mm＞" + MathTools.RoundStr(deltaR, 1, false) + "mm;";
                       
                        str2.Add(OtherTools.AlertStr(alertStr));
                    }
                }
                else
                {
                    double deltaR_l2 = MathTools.ConvertReading(ReadingUnit, station.backSight1
                        - station.backSight2);
                    // On odd stations the back reading gets BackRuleK and the fore reading gets
                    // ForeRuleK, and even stations swap them. Example: with BackRuleK 4687, a
                    // converted black-minus-red of -4687.0 gives ΔR 0.0.
                    if (MathTools.IsNumberEven(station.id))
                        deltaR_l2 = deltaR_l2 + ForeRuleK;
                    else
                        deltaR_l2 = deltaR_l2 + BackRuleK;
                    station.backKplusSight = deltaR_l2;
                    if (Math.Abs(deltaR_l2) <= deltaR)
                    {
                        str1 = str1  + "ΔR后=" + MathTools.SimplifyRoundStr(deltaR_l2, 1) + "mm;";
                        str2.Add("黑红面读数差ΔR(后视)=" + LevelStationInDegree.LineBreak+"K + 黑-红=" + MathTools.SimplifyRoundStr(deltaR_l2, 1) +
                            "mm≤" + MathTools.RoundStr(deltaR, 1, false) + "mm;");
                    }
                    else
                    {
                        isSatisfied = false;
                        str1 = str1 + OtherTools.AlertStr("ΔR后=" + MathTools.SimplifyRoundStr(deltaR_l2, 1) + "mm;");
                        alertStr = "黑红面读数差ΔR(后视)=" + LevelStationInDegree.LineBreak+"K + 黑-红=" + 
                            MathTools.SimplifyRoundStr(deltaR_l2, 1) + "mm＞" + MathTools.RoundStr(deltaR, 1, false) + "mm;";
                     
                        str2.Add(OtherTools.AlertStr(alertStr));
                    }

                    double deltaR_h2 = MathTools.ConvertReading(ReadingUnit, station.foreSight1
                        - station.foreSight2);
                    if (MathTools.IsNumberEven(station.id))
                        deltaR_h2 = deltaR_h2 + BackRuleK;
                    else
                        deltaR_h2 = deltaR_h2 + ForeRuleK;
                    station.foreKplusSight = deltaR_h2;
                    if (Math.Abs(deltaR_h2) <= deltaR)
                    {
                        str1 = str1  + "ΔR前=" + MathTools.SimplifyRoundStr(deltaR_h2, 1) + "mm;";
                        str2.Add("黑红面读数差ΔR(前视)=" + LevelStationInDegree.LineBreak+"K+黑-红=" + MathTools.SimplifyRoundStr(deltaR_h2, 1) +
                            "mm≤" + MathTools.RoundStr(deltaR, 1, false) + "mm;");
                    }
                    else
                    {
                        isSatisfied = false;
                        str1 = str1 + OtherTools.AlertStr("ΔR前=" + MathTools.SimplifyRoundStr(deltaR_h2, 1) + "mm;");
                        alertStr = "黑红面读数差ΔR(前视)=" + LevelStationInDegree.LineBreak+"K+黑-红=" 
                            + MathTools.SimplifyRoundStr(deltaR_h2, 1) + "mm＞" + MathTools.RoundStr(deltaR, 1, false) + "mm;";
                       
                        str2.Add(OtherTools.AlertStr(alertStr));
                    }
                }
            }
            /*-----基辅分划高差之差-*/

            station.deltah1 = station.backSight1 - station.foreSight1;
            L2 = MathTools.ConvertReading(ReadingUnit, station.deltah1);
            diffName = "基、辅分划所测高差的差";
            station.deltah2 = station.backSight2 - station.foreSight2;
            l1 = MathTools.ConvertReading(ReadingUnit, station.deltah2);
            // Red-face differences are offset by the rod constant difference. With the defaults,
            // BackRuleK minus ForeRuleK is -100, so odd ids add 100 and even ids subtract 100
            // before comparing with the black-face difference.
            if (!IsDigitalLevel)
            {
                l1 = l1 + Math.Pow(-1.0, station.id) * (BackRuleK - ForeRuleK);
                diffName = "黑红面所测高差的差";
            }
            double deltahh = L2 - l1;
            station.deltah1minush2 = deltahh;
            if (Math.Abs(deltahh) <= deltah)
            {
                str1 = str1  + "Δh=" + MathTools.SimplifyRoundStr(deltahh, 1) + "mm;";
                str2.Add(diffName + "Δh=" + LevelStationInDegree.LineBreak+MathTools.SimplifyRoundStr(deltahh, 1) +
                    "mm≤" + MathTools.RoundStr(deltah, 1, false) + "mm;");
            }
            else
            {
                isSatisfied = false;
                str1 = str1 + OtherTools.AlertStr("Δh=" + MathTools.SimplifyRoundStr(deltahh, 1) + "mm;");
                alertStr = diffName + "Δh=" + LevelStationInDegree.LineBreak+
                    MathTools.SimplifyRoundStr(deltahh, 1) + "mm＞" + MathTools.RoundStr(deltah, 1, false) + "mm;";
                
                str2.Add(OtherTools.AlertStr(alertStr));
            }

            // The station height difference is the mean of the two sets. For optical levels the
            // same parity-signed rod offset is added, converted into reading units, before
            // halving.
            station.averageH = (station.deltah1 + station.deltah2) / 2;

            if (!IsDigitalLevel)
            {
                station.averageH = (station.deltah1 + station.deltah2 +
                    Math.Pow(-1.0, station.id) * MathTools.ConvertToReadingUnit(ReadingUnit, BackRuleK-ForeRuleK)) / 2;
            }
            // The previous point name is the start benchmark for the first station, and otherwise
            // the preceding station's number.
            if (station.id == 1) {
                station.lastNumber = startPt.number;
            }
            else
            {
                station.lastNumber = stations[station.id-2].number;
            }

            //把测量平差中报告形成测量高差（即levelPoint属性）用来输出平差过程表达式。
            if (levelPoints != null) {
                measuredDiff = measuredDiff + MathTools.ConvertReading(ReadingUnit, station.averageH);
                numberOfStations = numberOfStations + 1;
                distanceOfLevelPt = distanceOfLevelPt + station.distance / 1000.0;
                if (station.pointType == (int)LevelStationPtTypeInDegree.MiddlePoint || station.pointType == (int)LevelStationPtTypeInDegree.EndPoint) {
                    LevelPointInDegree levelPoint =
                        new LevelPointInDegree(station.number, numberOfStations, distanceOfLevelPt, measuredDiff);
                    levelPoints.Add(levelPoint);
                    measuredDiff = 0;
                    numberOfStations = 0;
                    distanceOfLevelPt = 0.0;
                }
            }

            return isSatisfied;
        }
        /// <summary>
        /// The order matters: tolerances and accumulators are reset, point types are fixed, and
        /// stations are checked in sequence so the cumulative sums chain correctly. Only then are
        /// the misclosure, its limit and the corrections computed. An empty station list throws at
        /// the last-station assignment.
        /// </summary>
        public override void calculate(ref List<string> strs,bool isNeedToCreateRecord=false)
        {
            //first,set minl,L....
            setInitialParas();
            //clear calculate data first 用于修正对话框中的计算BUG
            this.clearCalculateData();

            // When no station is marked MiddlePoint, every station is made one, so each station
            // becomes its own segment in levelPoints.
            if (this.isAllPointsMiddlePt()) {
                for (int i = 0; i < stationCount;i++ ) {
                    stations[i].pointType = (int)LevelStationPtTypeInDegree.MiddlePoint;           //如果是点之记中的里程增加方向而不是记录手簿中的方向。
                }
            }            
            // The last station always closes the final segment and takes the end benchmark's
            // number, so every station falls into some segment.
            stations[stationCount - 1].pointType = (int)LevelStationPtTypeInDegree.EndPoint;
            stations[stationCount - 1].number = endPt.number;

            levelPoints = new List<LevelPointInDegree>();
            levelPoints.Add(startPt);

            for (int i = 0; i < stationCount; i++)
            {
                string st = "";
                // With isNeedToCreateRecord the detailed lines are kept on each station; otherwise
                // they go to a throwaway list and only str1-style data and station fields remain.
                if (isNeedToCreateRecord)
                {
                    stations[i].checkStr = new List<string>();
                    checkStation(stations[i], ref st, ref stations[i].checkStr);
                }
                else {
                    List<String> tmpStrs = new List<string>();
                    checkStation(stations[i], ref st, ref tmpStrs);                
                }
                sumDeltah = sumDeltah + MathTools.ConvertHeight(ReadingUnit, stations[i].averageH);
                sumOfL = sumOfL + stations[i].distance / 1000;
            }
            // Must run before the comparisons below, because it sets f for the current route
            // length.
            string str3 = calculateLimitf(sumOfL);
            // Example: summed height difference 1.2345, start height 100.000 and end height
            // 101.233 give (1.2345 - 1.233) × 1000 = 1.5 mm, plus preCorrection.
            calculatedf = (sumDeltah - endPt.height + startPt.height) * 1000 + preCorrection;

            /*----全往返检测公式---*/
            if (Type == 1)
            {
                strs.Add("路线名：二等往返水准路线");
                if(IsStationNumsAdjust)
                    strs.Add("平差方式：根据测站数进行平差");
                else
                    strs.Add("平差方式：根据距离进行平差");
                string closureStr = "往返高差不符值f=" + MathTools.RoundStr(calculatedf, 1, true) + "mm";
                if (Math.Abs(calculatedf) <= f)
                {
                    closureStr = closureStr + "≤[f]" + LevelStationInDegree.LineBreak + "=" + str3 + "=±" + MathTools.RoundStr(f, 1, false) + "mm";
                }
                else
                {
                    closureStr = closureStr + "＞[f]" + LevelStationInDegree.LineBreak + "=" + str3 + "=±" + MathTools.RoundStr(f, 1, false) + "mm";
                    closureStr = OtherTools.AlertStr(closureStr);
                }
                strs.Add(closureStr);
            }
            else
            { 
                /*—-------附合检测公式--------*/
                strs.Add("路线名：二等附合水准路线");
                if (IsStationNumsAdjust)
                    strs.Add("平差方式：根据测站数进行平差");
                else
                    strs.Add("平差方式：根据距离进行平差");
                string closureStr = "闭合差f=" + MathTools.RoundStr(calculatedf, 1, true) + "mm";
                if (Math.Abs(calculatedf) <= f)
                {
                    closureStr = closureStr + "≤[f]" +LevelStationInDegree.LineBreak+ "=" + str3 + "=±" + MathTools.RoundStr(f, 1, false) + "mm";
                }
                else
                {
                    closureStr = closureStr + "＞[f]" + LevelStationInDegree.LineBreak+"=" + str3 + "=±" + MathTools.RoundStr(f, 1, false) + "mm";
                    closureStr = OtherTools.AlertStr(closureStr);
                }
                strs.Add(closureStr);
            }

            string str4 = "路线总长L=" + MathTools.RoundStr(sumOfL, 2, false) + "km";
            // The route length is compared with L, which setInitialParas set from Type and
            // Landforms.
            if (sumOfL <= L)
            {
                str4 = str4 + "≤[L]=" + MathTools.RoundStr(L, 1, true) + "km";
            }
            else
            {
                str4 = str4 + "＞[L]=" + MathTools.RoundStr(L, 1, true) + "km";
                str4 = OtherTools.AlertStr(str4);
            }
            strs.Add(str4);

            //平均分配闭合差；主要是给levelPoints数组赋值对改正数等值，用于平差过程表达式的生成。
            for (int i = 1; i < levelPoints.Count; i++) {
                if (IsStationNumsAdjust)
                {
                    levelPoints[i].correction = -calculatedf * levelPoints[i].numberOfLevelStations / stationCount;
                }
                else {
                    levelPoints[i].correction = -calculatedf * levelPoints[i].distance / sumOfL;
                }
                levelPoints[i].correctedDifference = levelPoints[i].measuredDifference + levelPoints[i].correction;
                levelPoints[i].height = levelPoints[i-1].height + levelPoints[i].correctedDifference / 1000.0;
            }  
        }
        //如果是点之记，中桩点应该为里程增加方向，皆为观测点，对点之记没有影响
        //所以假如一等水准和二等水准作业单位给的测量手簿是点之记中的里程增加方向，则不用关心
        //但一等水准中的复测记录手簿要把它的后点至前点的关系尹出来。这个是国家一等水准要求的。
        public bool isAllPointsMiddlePt() {
            for (int i = 0; i < stationCount; i++) {
                if (stations[i].pointType == (int)LevelStationPtTypeInDegree.MiddlePoint)
                    return false;
            }
            return true;
        }
        /// <summary>
        /// 计算限差。限差为一个字符串，计算出的限差值存于字段f。
        /// </summary>
        /// <param name="length">路线长度</param>
        /// <returns>返回限差格式为xx=xx，只为了格式化输出的需要。计算的极限误差存在于SecondLevelCalculation类的字段f（double类型）里面</returns>
        public override string calculateLimitf(double length)
        {
            // Type 1 clamps the length to at least 0.1 before taking the root, so a very short
            // round trip still gets a limit of about 1.26 mm. Example: 4 km gives f = 8 mm. For a
            // Type other than 1 or 2, f keeps its earlier value, still gains another
            // Infinitesimal, and the label is empty.
            string str = "";
            if (Type == 1)
            {
                if (length < 0.1)
                    length = 0.1;
                str = "±4√L";
                f = 4.0 * Math.Sqrt(length);
            }
            else if(Type==2)
            {
                str = "±4√L";
                f = 4.0 * Math.Sqrt(length);
            }
            f = f + MathTools.Infinitesimal;
            return str;
        }

        /// <summary>
        /// 输出高程选项卡中参数到字符串供存储
        /// </summary>
        public override string outputStrs()
        {
            // Produces the exact layout the string constructor parses, with fields in the same
            // order. The digital flag picks the prefix letter case, which the constructor ignores.
            StringBuilder splitStr = new StringBuilder();
            if (IsDigitalLevel)
                splitStr.Append("SVM_S：");
            else
                splitStr.Append("SVM_s：");
            splitStr.Append(preCorrection.ToString() + "|");

            splitStr.Append(startPt.number + ";" + startPt.height.ToString() + "|" + 
                endPt.number + ";" + endPt.height.ToString() + "|");

            splitStr.Append(IsDoubleSetLevel.ToString() + "|");
            splitStr.Append(IsCheckAndAlert.ToString() + "|");
            splitStr.Append(Type.ToString() + "|");
            splitStr.Append(IsStationNumsAdjust.ToString() + "|");
            splitStr.Append(LevelType.ToString() + "|");
            splitStr.Append(BackRuleK.ToString() + "|");
            splitStr.Append(ForeRuleK.ToString() + "|");
            splitStr.Append(Is1CmRule.ToString() + "|");
            splitStr.Append(Landforms.ToString() + "|");
            splitStr.Append(ReadingUnit.ToString() + "|");
            splitStr.Append(DigitalRepeatTimes.ToString() + "|");
            splitStr.Append(isCaluclateMode.ToString() + "|");
            splitStr.Append(MathTools.RoundingType.ToString() + "/");
            // Each station appends its own serialized block; the constructor treats each
            // '/'-separated block after the first as one station.
            foreach (LevelStationInDegree station in stations)
            {
                splitStr.Append(station.output());
            }
            return splitStr.ToString();
        }

        /// <summary>
        /// Row 0 is a header of column labels and each later row is one station's record, so the
        /// array is one longer than the station count.
        /// </summary>
        public override string[] ConsoleObservationRecord() {
            string[] strs = new string[stations.Count + 1];
            if (IsDigitalLevel)
            {
                // Digital levels label each repeated reading. Example: DigitalRepeatTimes 2 gives
                // "(1-1)|(1-2)|(2-1)|(2-2)|" before the fixed columns.
                if (DigitalRepeatTimes > 1)
                    strs[0] = "(1-1)|";
                else
                    strs[0] = "(1)|";
                for (int i = 1; i < DigitalRepeatTimes; i++)
                {
                    strs[0] = strs[0] + "(1-" + (i + 1).ToString() + ")|";
                }
                if (DigitalRepeatTimes > 1)
                    strs[0] = strs[0] + "(2-1)|";
                else
                    strs[0] = strs[0]+"(1)|";
                for (int i = 1; i < DigitalRepeatTimes; i++)
                {
                    strs[0] = strs[0] + "(2-" + (i + 1).ToString() + ")|";
                }
                strs[0] = strs[0] + "(12)|(13)|(3)|(4)|(8)|(7)|(14)|(15)|||(10)|(9)|(11)||后视点\n→\n前视点";
            }
            else
                strs[0] = "(1)|(2)|(5)|(6)|(12)|(13)|(3)|(4)|(8)|(7)|(14)|(15)|||(10)|(9)|(11)||后视点\n→\n前视点";
            for (int i = 0; i < stationCount; i++) {
                strs[i + 1] = stations[i].outputForObservationRecord();
            }
            return strs;
        }
        
            
        /// <summary>
        /// Rows have the form name;corrected difference;height. The start row has an empty
        /// difference, and the last row prints the known end height instead of the chained value.
        /// </summary>
        public override string[] ConsoleHeightTable() {
            string[] strs = new string[levelPtsCount];
            strs[0] = levelPoints[0].number + ";;" + startPt.height.ToString();
            for (int i = 1; i < levelPtsCount; i++) {
                strs[i] = levelPoints[i].number + ";";
                strs[i] = strs[i] + MathTools.RoundStr(levelPoints[i].correctedDifference, 1, false)
                    +";";
                if (i == levelPtsCount - 1)
                    strs[i] = strs[i] + endPt.height.ToString();
                else
                    strs[i] = strs[i] + MathTools.RoundStr(levelPoints[i].height, 3, false);
            }
            return strs;
        }
        
        /// <summary>
        /// Rows hold name, station count, distance, measured difference, correction, corrected
        /// difference and height. A final summary row totals stations, length, summed height
        /// difference in millimetres, total correction (-calculatedf) and summed corrected
        /// differences.
        /// </summary>
        public override string[] ConsoleDetailedAdjustmentTable() {    
            double sum = 0.0;
            string[] strs = new string[levelPtsCount + 1];
            strs[0] = levelPoints[0].number+";;;;;;"+startPt.height.ToString();
            for (int i = 1; i < levelPtsCount; i++) {
                strs[i] = levelPoints[i].number + ";";
                strs[i] = strs[i] + levelPoints[i].numberOfLevelStations.ToString()+";";
                strs[i] = strs[i] + MathTools.RoundStr(levelPoints[i].distance,3,false) + ";";
                strs[i] = strs[i] + MathTools.RoundStr(levelPoints[i].measuredDifference, 1, false) + ";";
                strs[i] = strs[i] + MathTools.RoundStr(levelPoints[i].correction, 2, false) + ";";
                strs[i] = strs[i] + MathTools.RoundStr(levelPoints[i].correctedDifference, 1, false) + ";";
                if (i == levelPtsCount - 1)
                    strs[i] = strs[i] + endPt.height.ToString();
                else
                    strs[i] = strs[i] + MathTools.RoundStr(levelPoints[i].height, 3, false);
                sum = sum + levelPoints[i].correctedDifference;
            }      
            strs[levelPtsCount] = "∑" + ";" + stationCount.ToString() + ";" + MathTools.RoundStr(sumOfL, 2, false) + ";" +
                MathTools.RoundStr(sumDeltah*1000.0, 2, false) + ";" + MathTools.RoundStr(-calculatedf, 1, false) + ";" +
                MathTools.RoundStr(sum, 1, true) + ";";    
            return strs;
        }

        public override double getPreCorrection()
        {
            return preCorrection;
        }

        
        /// <summary>
        /// stationNo is 1-based. The label is the station text in a size tag, followed by from → to
        /// point names. A single-station line takes its to-name from the station's own number,
        /// which calculate sets to the end benchmark.
        /// </summary>
        public override string getStationStr(int stationNo, out float spacing)
        {
            string str = "<size=15>" + stations[stationNo - 1].ToString() + "</size>\n";
            string str1 = "";
            string str2 = "";
            if (stationNo == 1)
            {
                str1 = startPt.number;
                str2 = stations[stationNo - 1].number;
            }
            else if (stationNo == stationCount)
            {
                str1 = stations[stationNo - 2].number;
                str2 = endPt.number;
            }
            else
            {
                str1 = stations[stationNo - 2].number;
                str2 = stations[stationNo - 1].number;
            }

            // Layout depends on the combined name length. Example: "BM1" and "BM2" total 6 and fit
            // on one line with spacing 1.5; up to 10 characters breaks after the arrow; anything
            // longer puts the arrow on its own line.
            if ((str1.Length + str2.Length) <= 6)
            {
                str = str + str1 + "→" + str2;
                spacing = 1.5f;
            }
            else if ((str1.Length + str2.Length) <= 10)
            {
                str = str + str1 + "→\n" + str2;
                spacing = 1f;
            }
            else {
                str = str + str1 + "\n→\n" + str2;
                spacing = 1f;
            }
            return str;
        }
                
        /// <summary>
        /// Inserts just before the final station so the end station stays last. Example: with 5
        /// stations the new one sits at index 4 with id 5, and the old last station becomes id 6.
        /// An empty list throws.
        /// </summary>
        public override void addNewStation(LevelStationInDegree station,LevelStationInDegree station2=null)
        {
            stations.Insert(stationCount - 1, station);
            station.id = stationCount - 1;
            stations[stationCount - 1].id = stationCount;
        }

        /// <summary>
        /// After removing the 1-based id, each following station's id is decremented so ids keep
        /// matching position plus one, which the cumulative checks rely on.
        /// </summary>
        public override void removeStation(int id)
        {
            stations.RemoveAt(id - 1);
            for (int i = id - 1; i < stationCount; i++)
            {
                stations[i].id = stations[i].id - 1;
            }
        }

        /// <summary>
        /// A Type 1 round-trip line starts and ends at the same point, so the new name goes to both
        /// benchmarks; other types rename only the end.
        /// </summary>
        public override void modifyEndPtNumber(string number)
        {
            if (Type == 1)
            {
                startPt.number = number;
                endPt.number = number;
            }
            else
                endPt.number = number;
        }
    }
}
