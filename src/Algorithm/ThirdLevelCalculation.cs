/*
 * Checks a third-order levelling route and adjusts its point heights. The constructor parses a
 * serialized route: a '|'-separated header of settings, then '/'-separated station records. It
 * writes the settings into static fields shared by every instance, by LevelStationInDegree and by
 * MathTools. calculate must run before the table methods: it resets the accumulators, sets the
 * limits, and passes over the stations in order with checkStation, which validates each station
 * and groups stations into point-to-point segments in levelPoints. It then computes the misclosure
 * f, adds the route summary lines and spreads corrections over the segments. outputStrs writes the
 * same header and station layout that the constructor reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Algorithm
{
    /// <summary>
    /// Implements the abstract levelling-calculation contract for degree 3; most overrides below
    /// expose or act on the stations list and the static settings.
    /// </summary>
    class ThirdLevelCalculation:LevelCalculationInDegree
    {

        /// <summary>
        /// These settings are static, so parsing any route string overwrites them for every other
        /// instance as well.
        /// </summary>
        public static bool IsRecordMode = true;
        public static bool IsCheckAndAlert = true;
        /// <summary>
        /// Type 1 gives the 200 km base length limit and the round-trip summary text; any other
        /// value gives 150 km and the other route text.
        /// </summary>
        public static int Type = 1;
        public static bool IsStationNumsAdjust = true;
        /// <summary>
        /// Compared with LevelTypeInDegree values by IsDigitalLevel; setInitialParas maps 1–2 to a
        /// 75 m and 3–4 to a 100 m sight-length limit.
        /// </summary>
        public static int LevelType = 1;
        /// <summary>
        /// For optical levels these rod constants are added to black-minus-red reading differences,
        /// swapping between back and fore sight on alternate stations.
        /// </summary>
        public static double BackRuleK = 4687;
        public static double ForeRuleK = 4787;
        public static bool IsOpticalMicrometer = false;
        public static int Landforms = 1;
        public static int ReadingUnit = 1;
        public static int DigitalRepeatTimes = 1;
        /// <summary>
        /// When true, checkStation skips the sight-distance checks and leaves the station distances
        /// as they were.
        /// </summary>
        public static bool isCaluclateMode = false;

        /// <summary>
        /// startPt and endPt carry the known heights; startPt also becomes entry 0 of levelPoints,
        /// from which the heights are propagated.
        /// </summary>
        public LevelPointInDegree startPt;
        public LevelPointInDegree endPt;
        public List<LevelStationInDegree> stations;
        /// <summary>
        /// Stays null until calculate creates it; checkStation appends segment points only while it
        /// is non-null.
        /// </summary>
        public List<LevelPointInDegree> levelPoints;
        public static bool IsDigitalLevel
        {
            get
            {
                if (LevelType == (int)LevelTypeInDegree.DigitalElectronic || LevelType == (int)LevelTypeInDegree.DigitalOpticalMechanical)
                {
                    return true;
                }
                else
                {
                    return false;
                }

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
        /// These limits are defaults; setInitialParas reassigns them on each calculate, and
        /// calculateLimitf replaces f from the route length.
        /// </summary>
        public double L = 150;//(km)水准路线长度限值
        public double maxl = 75;//（m),视线长度
        public double vr = 2;//（m），前后视距差
        public double svr = 5;// (m),累积计算前后视距差
        public double deltaR = 2; //（Mm),基辅分划读数差或黑红面读数差
        public double deltah = 3; //（mm)，基辅分划或黑红面所测高差之差
        public double f = 3;//(mm),往返高差不符值限值
        /// <summary>
        /// Added in millimetres to the misclosure; read from the first header field, after the
        /// full-width colon.
        /// </summary>
        public double preCorrection = 0;
        /// <summary>
        /// Summed from ConvertHeight values. calculate subtracts point heights from it and then
        /// scales by 1000 to get millimetres.
        /// </summary>
        private double sumDeltah = 0;//累计往返测的高差
        private double sumOfL = 0;//累计距离

        /// <summary>
        /// Running totals for the segment being built. checkStation emits them as a level point and
        /// zeroes them at each station whose pointType is 2 or 3.
        /// </summary>
        private double measuredDiff = 0;//实测高差
        private int numberOfStations = 0;//测站数
        private double distanceOfLevelPt = 0;//距离


        /// <summary>
        /// Misclosure in millimetres, kept after calculate for the summary row and the corrections.
        /// </summary>
        public double calculatedf = 0;

        /// <summary>
        /// Leaves startPt, endPt and levelPoints null. Setting the static
        /// LevelStationInDegree.Degree affects every station object.
        /// </summary>
        public ThirdLevelCalculation()
        {
            stations = new List<LevelStationInDegree>();
            LevelStationInDegree.Degree = 3;
            
        }
        //字符串转为水准路线类
        //e.g. SVE：5000?|HGD-2;12.888|HGD-3;17.888|False|True|1|True|3|209.877|210.666|True|2|1|1|True/
        public ThirdLevelCalculation(string str)
        {

            // Expects at least 16 header fields, or indexing throws. Each failed TryParse sets its
            // target, a static setting included, to 0 rather than keeping the default.
            stations = new List<LevelStationInDegree>();
            LevelStationInDegree.Degree = 3;
            //先分站
            //e.g. 
            //SVE：5000?|HGD-2;12.888|HGD-3;17.888|False|True|1|True|3|209.877|210.666|True|2|1|1|True/1:1.333:0.1/4
            string[] strs = str.Split('/');

            //从第一站获取到相关参数
            //e.g. 
            //SVE：5000?|HGD-2;12.888|HGD-3;17.888|False|True|1|True|3|209.877|210.666|True|2|1|1|True
            string[] paras = strs[0].Split('|');

            #region 读取相关参数
            // Only the text after the full-width colon is used, so the SVE, SVM_D and SVM_O
            // prefixes all parse the same way.
            double.TryParse(paras[0].Split('：')[1], out preCorrection);
            // Each point field has the "number;height" form that outputStrs writes.
            startPt = new LevelPointInDegree(paras[1]);
            endPt = new LevelPointInDegree(paras[2]);
            // Matches exactly the "True" produced by bool.ToString(); any other text, including
            // lowercase "true", reads as false.
            IsRecordMode = paras[3] == "True";
            IsCheckAndAlert = paras[4] == "True";
            int.TryParse(paras[5], out Type);
            IsStationNumsAdjust = paras[6] == "True";
            int.TryParse(paras[7], out LevelType);
            double.TryParse(paras[8], out BackRuleK);
            double.TryParse(paras[9], out ForeRuleK);
            IsOpticalMicrometer = paras[10] == "True";
            int.TryParse(paras[11], out Landforms);
            int.TryParse(paras[12], out ReadingUnit);
            int.TryParse(paras[13], out DigitalRepeatTimes);
            isCaluclateMode = paras[14] == "True";
            // Writes straight into MathTools.RoundingType, which changes rounding for all later
            // formatting.
            int.TryParse(paras[15], out MathTools.RoundingType);


            // Set once LevelType and DigitalRepeatTimes have been read, and before the station
            // segments below are parsed.
            LevelStationInDegree.IsDigital = IsDigitalLevel;
            LevelStationInDegree.DigitalRepeatTimes = DigitalRepeatTimes;
            #endregion

            #region 读取水准站信息
            //i初始值为1，从第二站读取测站信息
            for (int i = 1; i < strs.Length; i++)
            {
                // Segments of zero or one character, such as the empty one after a trailing '/',
                // are skipped. The segment index i becomes the station id, which later code treats
                // as list index plus one.
                if (strs[i].Length > 1)
                    stations.Add(new LevelStationInDegree(i, strs[i]));
            }
            #endregion
        }

        //设置相关参数
        public override void setInitialParas()
        {
            //线路长度限值
            if (Type == 1) L = 200;
            else L = 150;

            // Multiplies the limit by 1.5, e.g. Type 1: 200 km becomes 300 km.
            if (Landforms == 2)//线路穿过城镇等困难地区是，长度限值可以适当之放宽
                L *= 1.5;

            //视线长度
            switch (LevelType)
            {
                // Any other LevelType leaves maxl at its current value.
                case 1:
                case 2:
                    maxl = 75; break;//DS3、DSZ3 ≤75m
                case 3:
                case 4:
                    maxl = 100; break;//使用测微器的DS3、DSZ3 ≤100m
                default: break;
            }

            // Using the optical micrometer tightens the reading-difference limit to 1 mm and the
            // height-difference limit to 1.5 mm.
            if (IsOpticalMicrometer)
            {
                deltaR = 1;
                deltah = 1.5;
            }
            else
            {
                deltaR = 2;
                deltah = 3;
            }

            vr = 2; svr = 5;

            // Widens each limit by MathTools.Infinitesimal, so a value that lands on the limit
            // after floating-point arithmetic still passes the <= tests. L, vr, svr, deltaR and
            // deltah are reassigned above, so the increment does not stack for them across calls.
            L += MathTools.Infinitesimal;
            maxl += MathTools.Infinitesimal;
            vr += MathTools.Infinitesimal;
            svr += MathTools.Infinitesimal;
            deltaR += MathTools.Infinitesimal;
            deltah += MathTools.Infinitesimal;

        }

        /// <summary>
        /// Lets calculate be run repeatedly without totals from the previous run leaking in.
        /// </summary>
        private void clearCalculateData()
        {
            calculatedf = 0;
            sumDeltah = 0;
            sumOfL = 0;

            measuredDiff = 0;
            numberOfStations = 0;
            distanceOfLevelPt = 0;
        }

        #region 实现抽象类方法
        /// <summary>
        /// These getters expose the static settings through the base-class contract.
        /// </summary>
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
        /// <summary>
        /// Runs every check for one station and returns false if any check fails. Short results are
        /// appended to str1, and one detailed line per check is added to str2; failures are wrapped
        /// by OtherTools.AlertStr. It also fills the station's derived fields and, during
        /// calculate, builds the level-point segments.
        /// </summary>
        public override Boolean checkStation(LevelStationInDegree station, ref string str1, ref List<string> str2)
        {
            Boolean flag = true;
            string msg = "";

            double max = 0, sum = 0;
            // Distance checks run only outside calculate mode.
            if (!isCaluclateMode)
            {
                if (IsDigitalLevel)
                {
                    // A digital level averages its repeated sight lengths. An optical level uses
                    // the absolute stadia interval between the down and up wires.
                    station.backDist = MathTools.GetAverageValue(station.backVLs);
                    station.foreDist = MathTools.GetAverageValue(station.foreVLs);
                }
                else
                {
                    station.backDist = Math.Abs(station.backDownWire - station.backUpWire);
                    station.foreDist = Math.Abs(station.foreDownWire - station.foreUpWire);
                }
                    
                
                // ConvertReading gives millimetres, so dividing by 10 yields 100 times the
                // interval in metres: a 500 mm interval gives 50 m.
                double backL = MathTools.ConvertReading(ReadingUnit, station.backDist) / 10;
                double foreL = MathTools.ConvertReading(ReadingUnit, station.foreDist) / 10;

                // Digital distances are already lengths, so ConvertHeight replaces the
                // stadia-based values computed above.
                if (IsDigitalLevel)
                {
                    backL = MathTools.ConvertHeight(ReadingUnit, station.backDist);
                    foreL = MathTools.ConvertHeight(ReadingUnit, station.foreDist);
                }

                //最大视线长度
                max = Math.Max(backL, foreL);
                //前后视距和
                sum = backL + foreL;
                // Only the longer of the two sights is tested against maxl.
                if (max <= maxl)
                {
                    str1 += "l=" + MathTools.SimplifyRoundStr(max, 1) + "m;";
                    str2.Add("视线长度l=" + MathTools.SimplifyRoundStr(max, 1) + "m≤" + MathTools.RoundStr(maxl, 1, true) + "m;");
                }
                else
                {
                    flag = false;
                    str1 += OtherTools.AlertStr("l=" + MathTools.SimplifyRoundStr(max, 1) + "m;");
                    msg = "视线长度l=" + MathTools.SimplifyRoundStr(max, 1) + "m＞" + MathTools.RoundStr(maxl, 1, true) + "m;";
                    str2.Add(OtherTools.AlertStr(msg));
                }

                station.distance = sum;

                // Back minus fore, in metres; a positive value means the back sight is longer.
                double dif = backL - foreL;
                station.differenceOfDist = dif;
                if (Math.Abs(dif) <= vr)
                {
                    str1 += "d=" + MathTools.SimplifyRoundStr(dif, 1) + "m;";
                    str2.Add("前后视距差d=" + MathTools.SimplifyRoundStr(dif, 1) + "m≤" + MathTools.RoundStr(vr, 1, false) + "m;");
                }
                else
                {
                    flag = false;
                    str1 += OtherTools.AlertStr("d=" + MathTools.SimplifyRoundStr(dif, 1) + "m;");
                    msg = "前后视距差d=" + MathTools.SimplifyRoundStr(dif, 1) + "m＞" + MathTools.RoundStr(vr, 1, false) + "m;";
                    str2.Add(OtherTools.AlertStr(msg));
                }
                // The cumulative difference adds the previous station's total, found at
                // stations[id - 2]. This needs ids to equal list index plus one, and the earlier
                // station checked first in the same pass. Example: d1 = 1.2 and d2 = -0.5 give ∑d
                // = 0.7 m.
                if (station.id == 1)
                    station.sumOfVr = dif;
                else
                    station.sumOfVr = dif + stations[station.id - 2].sumOfVr;

                double sovr = station.sumOfVr;
                if (Math.Abs(sovr) <= svr)
                {
                    str1 += "∑d=" + MathTools.SimplifyRoundStr(sovr, 1) + "m;";
                    str2.Add("累计视距差∑d=" + MathTools.SimplifyRoundStr(sovr, 1) + "m≤" + MathTools.RoundStr(svr, 1, false) + "m;");
                }
                else
                {
                    flag = false;
                    str1 += OtherTools.AlertStr("∑d=" + MathTools.SimplifyRoundStr(sovr, 1) + "m;");
                    msg = "累计视距差∑d=" + MathTools.SimplifyRoundStr(sovr, 1) + "m＞" + MathTools.RoundStr(svr, 1, false) + "m;";
                    str2.Add(OtherTools.AlertStr(msg));
                }



            }

            // A digital level compares its two readings of the same rod directly, in millimetres.
            if (IsDigitalLevel)
            {
                double kplus = MathTools.ConvertReading(ReadingUnit, station.backSight1 - station.backSight2);
                station.backKplusSight = kplus;

                if (Math.Abs(kplus) <= deltaR)
                {
                    str1 += "ΔR后=" + MathTools.SimplifyRoundStr(kplus, 1) + "mm;";
                    str2.Add("基辅分划读数差ΔR(后视)=" + LevelStationInDegree.LineBreak + MathTools.SimplifyRoundStr(kplus, 1) + "mm≤" + MathTools.RoundStr(deltaR, 1, false) + "mm;");
                }
                else
                {
                    flag = false;
                    str1 += OtherTools.AlertStr("ΔR后=" + MathTools.SimplifyRoundStr(kplus, 1) + "mm;");
                    msg = "基辅分划读数差ΔR(后视)=" + LevelStationInDegree.LineBreak + MathTools.SimplifyRoundStr(kplus, 1) + "mm＞" + MathTools.RoundStr(deltaR, 1, false) + "mm;";
                    str2.Add(OtherTools.AlertStr(msg));
                }

                double kplus2 = MathTools.ConvertReading(ReadingUnit, station.foreSight1 - station.foreSight2);
                station.foreKplusSight = kplus2;
                if (Math.Abs(kplus2) <= deltaR)
                {
                    str1 += "ΔR前=" + MathTools.SimplifyRoundStr(kplus2, 1) + "mm;";
                    str2.Add("基辅分划读数差ΔR(前视)=" + LevelStationInDegree.LineBreak + MathTools.SimplifyRoundStr(kplus2, 1) + "mm≤" + MathTools.RoundStr(deltaR, 1, false) + "mm;");
                }
                else
                {
                    flag = false;
                    str1 += OtherTools.AlertStr("ΔR前 = " + MathTools.SimplifyRoundStr(kplus2, 1) + "mm;");
                    msg = "基辅分划读数差ΔR(前视)=" + LevelStationInDegree.LineBreak + MathTools.SimplifyRoundStr(kplus2, 1) + "mm＞" + MathTools.RoundStr(deltaR, 1, false) + "mm;";
                    str2.Add(OtherTools.AlertStr(msg));
                }
            }
            else
            {
                // For an optical level, black minus red plus the rod constant should be near zero.
                // Odd station ids use BackRuleK for the back sight and even ids use ForeRuleK.
                double kplusb = MathTools.ConvertReading(ReadingUnit, station.backSight1 - station.backSight2);
                if (MathTools.IsNumberEven(station.id))
                    kplusb += ForeRuleK;
                else
                    kplusb += BackRuleK;
                station.backKplusSight = kplusb;

                if (Math.Abs(kplusb) <= deltaR)
                {
                    str1 += "ΔR后=" + MathTools.SimplifyRoundStr(kplusb, 1) + "mm;";
                    str2.Add("黑红面读数差ΔR(后视)=" + LevelStationInDegree.LineBreak +
                        "K + 黑-红=" + MathTools.SimplifyRoundStr(kplusb, 1) + "mm≤" + MathTools.RoundStr(deltaR, 1, false) + "mm;");
                }
                else
                {
                    flag = false;
                    str1 += OtherTools.AlertStr("ΔR后=" + MathTools.SimplifyRoundStr(kplusb, 1) + "mm;");
                    msg = "黑红面读数差ΔR(后视)=" + LevelStationInDegree.LineBreak +
                        "K + 黑-红=" + MathTools.SimplifyRoundStr(kplusb, 1) + "mm＞" + MathTools.RoundStr(deltaR, 1, false) + "mm;";
                    str2.Add(OtherTools.AlertStr(msg));
                }

                // The fore sight always uses the constant that the back sight of the same station
                // does not use.
                double kplusf = MathTools.ConvertReading(ReadingUnit, station.foreSight1 - station.foreSight2);
                if (MathTools.IsNumberEven(station.id))
                    kplusf += BackRuleK;
                else
                    kplusf += ForeRuleK;
                station.foreKplusSight = kplusf;

                if (Math.Abs(kplusf) <= deltaR)
                {
                    str1 += "ΔR前=" + MathTools.SimplifyRoundStr(kplusf, 1) + "mm;";
                    str2.Add("黑红面读数差ΔR(前视)=" + LevelStationInDegree.LineBreak +
                        "K+黑-红=" + MathTools.SimplifyRoundStr(kplusf, 1) + "mm≤" + MathTools.RoundStr(deltaR, 1, false) + "mm;");
                }
                else
                {
                    flag = false;
                    str1 += OtherTools.AlertStr("ΔR前=" + MathTools.SimplifyRoundStr(kplusf, 1) + "mm;");
                    msg = "黑红面读数差ΔR(前视)=" + LevelStationInDegree.LineBreak +
                        "K+黑-红=" + MathTools.SimplifyRoundStr(kplusf, 1) + "mm＞" + MathTools.RoundStr(deltaR, 1, false) + "mm;";
                    str2.Add(OtherTools.AlertStr(msg));
                }
            }



            //高差值计算及检查
            station.deltah1 = station.backSight1 - station.foreSight1;
            // The station keeps the raw reading-unit difference; this local copy is converted to
            // millimetres for the check.
            double deltah1 = MathTools.ConvertReading(ReadingUnit, station.deltah1);
            string str = "基、辅分划所测高差的差";

            station.deltah2 = station.backSight2 - station.foreSight2;
            double deltah2 = MathTools.ConvertReading(ReadingUnit, station.deltah2);
            // Red-face height differences are offset by the difference between the two constants,
            // with a sign that alternates by station. With the defaults, BackRuleK - ForeRuleK is
            // -100, so odd ids add +100 and even ids add -100.
            if (!IsDigitalLevel)
            {
                deltah2 += Math.Pow(-1, station.id) * (BackRuleK - ForeRuleK);
                str = "黑红面所测高差的差";
            }

            // The two independently measured height differences must agree within deltah.
            double diff = deltah1 - deltah2;
            station.deltah1minush2 = diff;

            if (Math.Abs(diff) <= deltah)
            {
                str1 += "Δh=" + MathTools.SimplifyRoundStr(diff, 1) + "mm;";
                str2.Add(str + "Δh=" + LevelStationInDegree.LineBreak + MathTools.SimplifyRoundStr(diff, 1) + "mm≤" + MathTools.RoundStr(deltah, 1, false) + "mm;");
            }
            else
            {
                flag = false;
                str1 += OtherTools.AlertStr("Δh=" + MathTools.SimplifyRoundStr(diff, 1) + "mm;");
                msg = str + "Δh=" + LevelStationInDegree.LineBreak + MathTools.SimplifyRoundStr(diff, 1) + "mm＞" + MathTools.RoundStr(deltah, 1, false) + "mm;";
                str2.Add(OtherTools.AlertStr(msg));
            }


            //高差计算部分
            //e.g. 【1086.32847（前基-后基）+（-1210.42731（前辅-后辅））】/2=-61.54942
            station.averageH = (station.deltah1 + station.deltah2) / 2;
            // The same alternating offset is applied here, but converted into the reading unit,
            // because deltah1 and deltah2 are still in reading units.
            if (!IsDigitalLevel)
            {
                station.averageH = (station.deltah1 + station.deltah2 + Math.Pow(-1, station.id) * MathTools.ConvertToReadingUnit(ReadingUnit, BackRuleK - ForeRuleK)) / 2;
            }


            //简化表格要求
            if (station.id == 1)
            {
                // Previous point name for the simplified table: startPt for the first station,
                // otherwise the preceding station's number.
                station.lastNumber = startPt.number;
            }
            else
            {
                station.lastNumber = stations[station.id - 2].number;
            }


            #region 逐站改正数计算用
            // levelPoints is non-null only inside calculate, so a standalone check adds no points.
            // Height is summed in millimetres and distance in kilometres. A station of pointType 2
            // or 3 closes the segment into a new point, which gets no height until calculate
            // assigns one.
            if (levelPoints != null)
            {
                measuredDiff += MathTools.ConvertReading(ReadingUnit, station.averageH);
                numberOfStations++;
                distanceOfLevelPt += station.distance / 1000;//改正数相关操作,由米转换为公里为单位
                if (station.pointType == 2 || station.pointType==3) //添加施测结果
                {
                    LevelPointInDegree ptHasNoHeight = new LevelPointInDegree(station.number, numberOfStations, distanceOfLevelPt, measuredDiff);
                    levelPoints.Add(ptHasNoHeight);

                    measuredDiff = 0;
                    numberOfStations = 0;
                    distanceOfLevelPt = 0;
                }
            }
            #endregion

            return flag;
        }
        /// <summary>
        /// Order matters: reset the accumulators, set the limits, mark point types, check stations
        /// in id order, then compute f and its limit, and finally distribute the corrections. strs
        /// receives the route name, the adjustment method, the f line and the length line.
        /// </summary>
        public override void calculate(ref List<string> strs, bool isNeedToCreateRecord=false)
        {
            clearCalculateData();
            setInitialParas();

            // isAllPointsMiddlePt is true only when no station is marked MiddlePoint. In that case
            // every station is set to MiddlePoint.
            if (isAllPointsMiddlePt())
            {
                for (int i = 0; i < stationCount; ++i)
                {
                    stations[i].pointType = (int)LevelStationPtTypeInDegree.MiddlePoint;
                }
            }
            // The last station is forced to be the end point and named after endPt. With no
            // stations, index -1 throws.
            stations[stationCount - 1].pointType = (int)LevelStationPtTypeInDegree.EndPoint;
            stations[stationCount - 1].number = endPt.number;

            // A fresh list on each run, with startPt at index 0 as the known height base.
            levelPoints = new List<LevelPointInDegree>();
            levelPoints.Add(startPt);

            for (int i = 0; i < stationCount; i++)
            {
                string str1 = "";
                // With isNeedToCreateRecord, the detailed messages are kept on each station in
                // checkStr; otherwise they are discarded.
                if (isNeedToCreateRecord)
                {
                    stations[i].checkStr = new List<string>();
                    checkStation(stations[i], ref str1, ref stations[i].checkStr);
                }
                else
                {
                    List<string> strList = new List<string>();
                    checkStation(stations[i], ref str1, ref strList);
                }

                // The route totals use ConvertHeight and kilometres, while the segments use
                // ConvertReading in millimetres.
                sumDeltah += MathTools.ConvertHeight(ReadingUnit, stations[i].averageH);
                sumOfL += stations[i].distance / 1000;//由米转换为公里为单位
            }

            // Must run before the comparisons below, since it sets f from the total length in km.
            string str = calculateLimitf(sumOfL);
            // The measured sum minus the known height difference, in millimetres, plus
            // preCorrection. Example: sum 1.2345, start 10.000, end 11.230 gives 0.0045 × 1000 =
            // 4.5 mm.
            calculatedf = (sumDeltah - endPt.height + startPt.height) * 1000 + preCorrection;
            

            // Both branches compare |f| with the same limit; only the wording differs.
            if (Type == 1)//闭合水准路线的计算和检查
            {
                strs.Add("路线名：三等往返水准路线");
                if (IsStationNumsAdjust)
                    strs.Add("平差方式：根据测站数进行平差");
                else
                    strs.Add("平差方式：根据距离进行平差");

                string str3 = "往返高差不符值f=" + MathTools.RoundStr(calculatedf, 1, true) + "mm";
                //    往返高差闭合差的计算结果
                if (Math.Abs(calculatedf) <= f)
                {
                    str3 += "≤[f]" + LevelStationInDegree.LineBreak + "=" + str + "=±" + MathTools.RoundStr(f, 1, false) + "mm";
                }
                else
                {
                    str3 += "＞[f]" + LevelStationInDegree.LineBreak + "=" + str + "=±" + MathTools.RoundStr(f, 1, false) + "mm";
                    str3 = OtherTools.AlertStr(str3);
                }
                strs.Add(str3);
            }
            else
            {
                strs.Add("路线名：三等附合水准路线");
                if (IsStationNumsAdjust)
                    strs.Add("平差方式：根据测站数进行平差");
                else
                    strs.Add("平差方式：根据距离进行平差");

                string str3 = "闭合差f=" + MathTools.RoundStr(calculatedf, 1, true) + "mm";
                //路线高程闭合差的计算结果
                if (Math.Abs(calculatedf) <= f)
                {
                    str3 += "≤[f]" + LevelStationInDegree.LineBreak + "=" + str + "=±" + MathTools.RoundStr(f, 1, false) + "mm";
                }
                else
                {
                    str3 += "＞[f]" + LevelStationInDegree.LineBreak + "=" + str + "=±" + MathTools.RoundStr(f, 1, false) + "mm";
                    str3 = OtherTools.AlertStr(str3);
                }
                strs.Add(str3);
            }

            // Total length in km is checked against L, which includes the landform factor.
            string str2 = "路线总长L=" + MathTools.RoundStr(sumOfL, 2, false) + "km";
            if (sumOfL <= L)
            {
                str2 += "≤[L]=" + MathTools.RoundStr(L, 1, true) + "km";
            }
            else
            {
                str2 += "＞[L]=" + MathTools.RoundStr(L, 1, true) + "km";
                str2 = OtherTools.AlertStr(str2);
            }
            strs.Add(str2);

            // Each segment gets a share of -f in proportion to its station count or its distance.
            // Example: f = 6 mm, 20 stations, a segment of 5 stations gives -1.5 mm. Heights chain
            // from the previous point, with millimetres converted to metres.
            for (int i = 1; i < levelPoints.Count; i++)
            {
                if (IsStationNumsAdjust)
                {
                    levelPoints[i].correction = -calculatedf * levelPoints[i].numberOfLevelStations / stationCount;
                }
                else
                {
                    levelPoints[i].correction = -calculatedf * levelPoints[i].distance / sumOfL;
                }
                levelPoints[i].correctedDifference = levelPoints[i].measuredDifference + levelPoints[i].correction;

                levelPoints[i].height = levelPoints[i - 1].height + levelPoints[i].correctedDifference / 1000;
            }
        }
        /// <summary>
        /// Also returns true for an empty station list.
        /// </summary>
        public Boolean isAllPointsMiddlePt()
        {
            for (int i = 0; i < stationCount; ++i)
            {
                if (stations[i].pointType == (int)LevelStationPtTypeInDegree.MiddlePoint)
                {
                    return false;
                }

            }
            return true;
        }

        /// <summary>
        /// Sets f in millimetres from the length in km: 12√L, e.g. L = 4 km gives 24 mm. Type 2
        /// with Landforms other than 1 uses 15√L. For any Type other than 1 or 2, f keeps its
        /// previous value and the label is empty.
        /// </summary>
        public override string calculateLimitf(double length)
        {
            string str = "";
            if (Type == 1)
            {
                str = "±12√L";
                f = 12 * Math.Sqrt(length);
            }
            else if (Type == 2)
            {
                if (Landforms == 1)
                {
                    str = "±12√L";
                    f = 12 * Math.Sqrt(length);
                }
                else//丘陵/山区
                {
                    str = "±15√L";
                    f = 15 * Math.Sqrt(length);
                }
            }

            f += MathTools.Infinitesimal;
            return str;
        }
        /// <summary>
        /// Writes the fields in the order the string constructor reads them. The prefix depends on
        /// IsDigitalLevel, but the constructor ignores it.
        /// </summary>
        public override string outputStrs()
        {
            StringBuilder sb = new StringBuilder();
            if (IsDigitalLevel)
                sb.Append("SVM_D：");
            else
                sb.Append("SVM_O：");

            sb.Append(preCorrection.ToString() + "|");
            sb.Append(startPt.number + ";" + startPt.height.ToString() + "|" + endPt.number + ";" + endPt.height.ToString() + "|");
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
            foreach (LevelStationInDegree station in stations)
            {
                sb.Append(station.output());
            }

            return sb.ToString();
        }


        /// <summary>
        /// Row 0 is the column-header row and rows 1..n are the stations. For a digital level the
        /// first two columns repeat per reading: DigitalRepeatTimes 2 gives
        /// "(1-1)|(1-2)|(2-1)|(2-2)|", while 1 gives "(1)|(1)|".
        /// </summary>
        public override string[] ConsoleObservationRecord()
        {
            string[] strs = new string[stations.Count + 1];
            if (IsDigitalLevel)
            {
                if (DigitalRepeatTimes > 1)
                    strs[0] = "(1-1)|";
                else
                    strs[0] = "(1)|";

                for (int i = 1; i < DigitalRepeatTimes; ++i)
                {
                    strs[0] += "(1-" + (i + 1).ToString() + ")|";
                }
                if (DigitalRepeatTimes > 1)
                    strs[0] += "(2-1)|";
                else
                    strs[0] += "(1)|";

                for (int i = 1; i < DigitalRepeatTimes; ++i)
                {
                    strs[0] += "(2-" + (i + 1).ToString() + ")|";
                }
                strs[0] += "(12)|(13)|(3)|(4)|(8)|(7)|(14)|(15)|||(10)|(9)|(11)||后视点\n→\n前视点";
            }
            else
            {
                strs[0] = "(1)|(2)|(5)|(6)|(12)|(13)|(3)|(4)|(8)|(7)|(14)|(15)|||(10)|(9)|(11)||后视点\n→\n前视点";
            }

            for (int i = 0; i < stationCount; i++)
            {
                strs[i + 1] = stations[i].outputForObservationRecord();
                
            }

            return strs;
        }
        /// <summary>
        /// Needs levelPoints from calculate. Each row is number;corrected difference;height. The
        /// first and last rows show the known start and end heights, not the computed ones.
        /// </summary>
        public override string[] ConsoleHeightTable()
        {
            string[] strs = new string[levelPtsCount];

            strs[0] = levelPoints[0].number + ";;" + startPt.height.ToString();
            for (int i = 1; i < levelPtsCount; ++i)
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
        /// Adds a final ∑ row with the station count, total km, measured total in mm, total
        /// correction (-f) and the summed corrected differences.
        /// </summary>
        public override string[] ConsoleDetailedAdjustmentTable()
        {
            double temp = 0;
            string[] strs = new string[levelPtsCount + 1];

            strs[0] = levelPoints[0].number + ";;;;;;" + startPt.height.ToString();
            for (int i = 1; i < levelPtsCount; ++i)
            {
                strs[i] = levelPoints[i].number + ";";
                strs[i] += levelPoints[i].numberOfLevelStations.ToString() + ";";
                strs[i] += MathTools.RoundStr(levelPoints[i].distance, 3, false) + ";";
                strs[i] += MathTools.RoundStr(levelPoints[i].measuredDifference, 1, false) + ";";
                strs[i] += MathTools.RoundStr(levelPoints[i].correction, 2, false) + ";";
                strs[i] += MathTools.RoundStr(levelPoints[i].correctedDifference, 1, false) + ";";
                if (i == levelPtsCount - 1)
                    strs[i] += endPt.height.ToString();
                else
                    strs[i] += MathTools.RoundStr(levelPoints[i].height, 3, false);


                temp += levelPoints[i].correctedDifference;
            }

            strs[levelPtsCount] = "∑;" + stationCount.ToString() + ";" + MathTools.RoundStr(sumOfL, 2, false) + ";" + MathTools.RoundStr(sumDeltah * 1000, 1, false) + ";" + MathTools.RoundStr(-calculatedf, 1, false) + ";" + MathTools.RoundStr(temp, 1, true) + ";";

            return strs;
        }

        public override double getPreCorrection()
        {
            return preCorrection;
        }

        
        /// <summary>
        /// stationNo is 1-based. The caption wraps the station text in a size tag, then joins the
        /// previous and current point names. Names totalling up to 6 characters fit on one line
        /// with spacing 1.5; longer ones break after or around the arrow. The first-station branch
        /// takes priority when there is only one station.
        /// </summary>
        public override string getStationStr(int stationNo,out float spacing)
        {
            string str = "<size=15>" + stations[stationNo - 1].ToString() +"</size>\n" ;
            string front ="", back="";
            if (stationNo == 1)
            {
                front = startPt.number;
                back  = stations[stationNo-1].number;
            }
            else if (stationNo == stationCount)
            {
                front = stations[stationNo-2].number;
                back = endPt.number;
            }
            else
            {
                front   = stations[stationNo-2].number;
                back    = stations[stationNo-1].number;
            }
            if (front.Length + back.Length <= 6)
            {
                str += front + "→" + back;
                spacing = 1.5f;
            }
            else if (front.Length + back.Length <= 10)
            {
                str += front + "→\n" + back;
                spacing = 1.0f;
            }
            else
            {
                str += front + "\n→\n" + back;
                spacing = 1.0f;
            }
            return str;
        }

        /// <summary>
        /// Inserts just before the last station, so the end station stays last. Example: with 3
        /// stations, the count becomes 4, the new station gets id 3 and the last gets id 4.
        /// station2 is unused.
        /// </summary>
        public override void addNewStation(LevelStationInDegree station, LevelStationInDegree station2=null)
        {
            stations.Insert(stationCount-1,station);
            station.id = stationCount - 1;
            stations[stationCount - 1].id = stationCount;
            
        }

        /// <summary>
        /// id is 1-based. Every later station's id drops by one, keeping id equal to index plus
        /// one.
        /// </summary>
        public override void removeStation(int id)
        {
            stations.RemoveAt(id - 1);

            for (int i = id - 1; i < stationCount; ++i)
            {
                stations[i].id--;
            }
        }

        public override void modifyEndPtNumber(string number)
        {
            
            // For Type 1 both startPt and endPt take the new number; otherwise only endPt does.
            if(Type == 1) 
            {
                startPt.number = number;
                endPt.number = number;
            }
            else
            {
                endPt.number = number;
            }
        }

       
        #endregion
    }


}
