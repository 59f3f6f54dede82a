/*
 * Checks first-order levelling observations station by station, then computes the route
 * misclosure, spreads it over the segment points and formats the results as record and table rows.
 * Route settings live mostly in static fields. The string constructor and outputStrs read and
 * write them in the same '|' field order, so loading one route changes the settings for every
 * instance. calculate drives the work in a fixed order: setInitialParas fixes the limits,
 * clearCalculateData resets the totals, then checkStation runs for each station in list order,
 * then calculateLimitf sets f before the misclosure is compared and distributed. checkStation
 * reads the previous station's running distance difference and number, so stations must be checked
 * in order with ids matching positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Algorithm
{
    /// <summary>
    /// 计算类：一等测量
    /// </summary>
    class FirstLevelCalculation : LevelCalculationInDegree
    {
        /// <summary>
        /// 第一个点的名称和高程
        /// </summary>
        public LevelPointInDegree startPt;
        /// <summary>
        /// 最后一个点的名称和高程
        /// </summary>
        public LevelPointInDegree endPt;
        /// <summary>
        /// 测站集合
        /// </summary>
        public List<LevelStationInDegree> stations;
        /// <summary>
        /// 分段点集合
        /// </summary>
        public List<LevelPointInDegree> levelPoints;
        /// <summary>
        /// 附加改正数
        /// </summary>
        public double preCorrection = 0;
        /// <summary>
        /// 路线长
        /// </summary>
        private double sumOfL = 0;
        /// <summary>
        /// 累积h
        /// </summary>
        private double sumDeltah = 0;
        /// <summary>
        /// 闭合差（往返高差不符值）
        /// </summary>
        public double calculatedf = 0;
        /// <summary>
        /// Per-segment accumulators: measured difference, station count and distance (km) built up
        /// in checkStation and reset each time a segment closes.
        /// </summary>
        private double measuredDiff = 0;
        private int numberOfStations = 0;
        private double distanceOfLevelPt = 0;

        /// <summary>
        /// 是否是电子水准路线
        /// </summary>
        public static bool IsDigitalLevel
        {
            // Follows the shared static LevelType, so every instance sees the same answer.
            get
            {
                // Only the DigitalElectronic level type counts as digital; any other value,
                // including a 0 left by a failed parse, is treated as optical.
                if (FirstLevelCalculation.LevelType == (int)LevelTypeInDegree.DigitalElectronic)
                    return true;
                else
                    return false;
            }
        }
        /// <summary>
        /// 单双标尺
        /// </summary>
        public static bool IsDoubleSetLevel = false;
        /// <summary>
        /// 是否检查并警告
        /// </summary>
        public static bool IsCheckAndAlert = true;
        /// <summary>
        /// 路线类型：1 = 往返，2 = 附合
        /// </summary>
        public static int Type = 1;

		/// <summary>
		/// 【总长限】km = 1600
		/// </summary>
		public double L = 1600;
		/// <summary>
		/// 【单程视距】m  = 30
		/// </summary>
		public double maxl = 30;
		/// <summary>
		/// 【最小视线长度】m  = 4
		/// </summary>
		public double minl = 4;

		/// <summary>
		/// 【视距差限，前后视距差】m  = 0.5
		/// </summary>
		public double vr = 0.5;
		/// <summary>
		/// 【后视累计视距差】m  = 1.5 (Σd1 = 1.5)
		/// </summary>
		public double svr = 1.5;

		/// <summary>
		/// 【视线离地面最低高度】m  = 0.5
		/// </summary>
		public double minH = 0.5;
		/// <summary>
		/// 【视线离地面最高高度】m  = 2.8
		/// </summary>
		public double maxH = 2.8;

		/// <summary>
		/// 上下丝读数平均值与中丝读数的差【Δr 的限差】mm  = 3
		/// </summary>
		public double deltar = 3;
        /// <summary>
        /// Chooses how calculate spreads the misclosure: by each segment's share of stations when
        /// true, by its share of distance when false.
        /// </summary>
        public static bool IsStationNumsAdjust = true;
        /// <summary>
        /// Parsed from header field 7 and written back by outputStrs; it decides IsDigitalLevel.
        /// </summary>
        public static int LevelType = 1;

        /// <summary>
        /// Rule constants used only for optical double-face readings: one is added to each
        /// black-minus-red difference, alternating with station parity. Their difference offsets
        /// the red-face height difference. With the defaults, BackRuleK − ForeRuleK = −100.
        /// </summary>
        public static double BackRuleK = 4687;
        public static double ForeRuleK = 4787;
        /// <summary>
        /// Picks the Δr limit in setInitialParas: 3 when true, 1.5 when false.
        /// </summary>
        public static bool Is1CmRule = false;
		/// <summary>
		/// 【基辅分划（黑红面）读数差】mm  = 0.3
		/// </summary>
		public double deltaR = 0.3;
		/// <summary>
		/// 【同一站所测高差之差】mm  = 0.4
		/// </summary>
		public double deltah = 0.4;
		/// <summary>
		/// 【地形分类】1 = 山地
		/// </summary>
		public static int Landforms = 1;
		/// <summary>
		///【读数单位】1 = 毫米
		/// </summary>
		public static int ReadingUnit = 1;
		/// <summary>
		/// 【往返测高差不符值(附合路线是闭合差) / mm】
		/// </summary>
		public double f = 3;

		/// <summary>
		/// 【重复测量次数】
		/// </summary>
		public static int DigitalRepeatTimes = 1;
		/// <summary>
		/// 是否是算法【推算数据模式】(非模拟器模式和非实测数据模式)
		/// </summary>
        public static bool isCaluclateMode = false;

		/// <summary>
		/// 测站数
		/// </summary>
		public int stationCount
        {
            // stations is created in both constructors, so this is safe to read right after
            // construction.
            get { return stations.Count; }
        }  

        public int levelPtsCount
        {
            // levelPoints is created only in calculate in this class, so the table methods that
            // use this count need calculate to have run first.
            get { return levelPoints.Count; }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public FirstLevelCalculation()
        {
            // Sets the shared LevelStationInDegree.Degree to 1 for first-order work before any
            // station is added.
            stations = new List<LevelStationInDegree>();
			LevelStationInDegree.Degree = 1;
		}
        public FirstLevelCalculation(string str)
        {
            stations = new List<LevelStationInDegree>();
			LevelStationInDegree.Degree = 1;
			// Expects a header, then one station record per '/'-separated part; this matches what
			// outputStrs writes.
			string[] aa = str.Split(new char[1] { '/' });

			// The header holds 16 '|' fields in the order outputStrs writes them. Field 0 carries
			// a prefix, and its value follows the full-width colon '：'.
			string[] a = aa[0].Split(new char[1] { '|'});
			// TryParse stores 0 when parsing fails, so a bad field resets the setting to 0 instead
			// of keeping its default. The same holds for each TryParse below.
			double.TryParse(a[0].Split(new char[1] { '：' })[1], out preCorrection);
			// Each end point field has the form number;height, as written by outputStrs.
			startPt = new LevelPointInDegree(a[1]);
			endPt = new LevelPointInDegree(a[2]);
			// bool.ToString writes "True", so the flags round-trip through outputStrs; any other
			// text gives false.
			IsDoubleSetLevel = a[3] == "True" ? true : false;
            IsCheckAndAlert = a[4] == "True" ? true : false;
			// Parses straight into the static field, which changes the route type for all
			// instances.
			int.TryParse(a[5], out FirstLevelCalculation.Type);
			IsStationNumsAdjust = a[6] == "True" ? true : false;
			int.TryParse(a[7], out FirstLevelCalculation.LevelType);
			double.TryParse(a[8], out FirstLevelCalculation.BackRuleK);
			double.TryParse(a[9], out FirstLevelCalculation.ForeRuleK);
			Is1CmRule = a[10] == "True" ? true : false;
			int.TryParse(a[11], out FirstLevelCalculation.Landforms);
			int.TryParse(a[12], out FirstLevelCalculation.ReadingUnit);
			int.TryParse(a[13], out FirstLevelCalculation.DigitalRepeatTimes);
			isCaluclateMode = a[14] == "True" ? true : false;
			// The last header field sets the shared MathTools.RoundingType.
			int.TryParse(a[15], out MathTools.RoundingType);

			// Copies the digital, repeat-count and double-set settings onto LevelStationInDegree's
			// statics before the station records below are parsed.
			LevelStationInDegree.IsDigital = IsDigitalLevel;
			LevelStationInDegree.DigitalRepeatTimes = FirstLevelCalculation.DigitalRepeatTimes;
			LevelStationInDegree.isDoubleSet = IsDoubleSetLevel;
			// Station ids are the part's index, starting at 1; parts of length 0 or 1, such as an
			// empty text after a final '/', are skipped.
			for (int i = 1; i < aa.Length; i++) { if (aa[i].Length > 1) stations.Add(new LevelStationInDegree(i, aa[i])); }
		}

        /// <summary>
        /// 设置一二等的初始值
        /// </summary>
        public override void setInitialParas()
        {
            // The Landforms test below always sets L, so the length limit ends up 2000 km when
            // Landforms is 2 and 1600 km otherwise.
            if (FirstLevelCalculation.Type == 1)
                L = 1600;
            if (FirstLevelCalculation.Landforms == 2)
                L = 2000;
            else
                L = 1600;
            // Digital levels get looser distance-difference limits (1 m per station, 3 m
            // accumulated) and a higher minimum sight height (0.65 m) than optical ones.
            if (IsDigitalLevel)
            {
                minl = 4;
                minH = 0.65;
                vr = 1;
                svr = 3;
            }
            else
            {
                minl = 4;
                minH = 0.5;
                vr = 0.5;
                svr = 1.5;
            }
            // A 1 cm rule allows Δr up to 3 mm; otherwise the limit is 1.5 mm.
            if (!Is1CmRule)
                deltar = 1.5;
            else
                deltar = 3;
            // These limits are the same for both level types.
            maxl = 30;
            maxH = 2.8;
            deltaR = 0.3;
            deltah = 0.4;

            ///进行误差补偿
            L += MathTools.Infinitesimal;
            // Each upper limit is raised and each lower limit lowered by MathTools.Infinitesimal,
            // so a value exactly at a limit is not failed by floating-point rounding in the <= and
            // >= tests.
            maxl += MathTools.Infinitesimal;
            minl -= MathTools.Infinitesimal;
            vr += MathTools.Infinitesimal;
            svr += MathTools.Infinitesimal;
            minH -= MathTools.Infinitesimal;
            maxH += MathTools.Infinitesimal;
            deltar += MathTools.Infinitesimal;
            deltaR += MathTools.Infinitesimal;
            deltah += MathTools.Infinitesimal;
        }
        #region 计算水准路线
        /// <summary>
        /// 清空计算相关参数
        /// </summary>
        private void clearCalculateData()
        {
            // Resets the route totals and the segment accumulators so calculate can run again on
            // the same stations without old sums carrying over.
            calculatedf = 0;
            sumDeltah = 0;
            sumOfL = 0;
            measuredDiff = 0;
            numberOfStations = 0;
            distanceOfLevelPt = 0;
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
        /// Returns the live list, so changes made by the caller affect later calculations.
        /// </summary>
        public override List<LevelStationInDegree> getStations()
        {
            return stations;
        }
        /// <summary>
        /// Checks one station against the limits. It appends a short summary to str1 and one
        /// detailed line per test to str2, with failing items wrapped by OtherTools.AlertStr. It
        /// returns false if any test fails, and it still runs every test. It also stores derived
        /// distances, differences and mean height difference on the station. While levelPoints
        /// exists, it adds the station to the current segment.
        /// </summary>
        public override bool checkStation(LevelStationInDegree station, ref string str1, ref List<string> str2)
        {
            // b starts true and only ever turns false, so one failed test is enough to fail the
            // station.
            bool b = true;
            string alert = "";
            string alert_new = "";
			double deltah1, deltah2, deltah1minush2, min, max, h1, h2, h3, h4;
            string deltah1_2_name;
            double D = 0;

            // In calculate mode the distance, sight-length and distance-difference checks are
            // skipped, and station.distance and sumOfVr keep whatever values they already have.
            if (!isCaluclateMode)
            {
                if (IsDigitalLevel)
                {
                    // Digital: each distance is the mean of the repeated sight-length readings.
                    station.backDist = MathTools.GetAverageValue(station.backVLs);
                    station.foreDist = MathTools.GetAverageValue(station.foreVLs);
                }
                else
                {
                    // Optical: each distance is the absolute difference of the lower and upper
                    // stadia wires, before unit conversion.
                    station.backDist = Math.Abs(station.backDownWire - station.backUpWire);
                    station.foreDist = Math.Abs(station.foreDownWire - station.foreUpWire);
                }
                /// 计算前后视距和前后视距差
                // (m)
                double d1 = MathTools.ConvertReading(FirstLevelCalculation.ReadingUnit, station.backDist) / 10.0;
                // (m)
                double d2 = MathTools.ConvertReading(FirstLevelCalculation.ReadingUnit, station.foreDist) / 10.0;
                // For digital levels d1 and d2 are replaced by ConvertHeight values, so the
                // ConvertReading/10 result above is used only for optical stadia intervals.
                if (IsDigitalLevel)
                {
                    // (m)
                    d1 = MathTools.ConvertHeight(FirstLevelCalculation.ReadingUnit, station.backDist);
                    d2 = MathTools.ConvertHeight(FirstLevelCalculation.ReadingUnit, station.foreDist);
                }
                // (m)
                double l = Math.Max(d1, d2);
                // (m)
                D = d1 + d2;

                /// 检验
                if (IsDigitalLevel)
                {
                    // Digital levels test both a minimum and a maximum sight length, where l is
                    // the longer of the two sights. b1 remembers whether the minimum passed, so
                    // str1 gets exactly one l entry. For example, l = 3 m adds an alert at the
                    // minimum test, and l = 35 m adds one at the maximum test.
                    bool b1 = true;
                    if (l >= minl)
                    {
                        b1 = true;
						alert_new = "视线长度l=" + MathTools.SimplifyRoundStr(l, 1) + "m≥" + MathTools.RoundStr(minl, 1, true) + "m;";
						str2.Add(alert_new);
                    }
                    else
                    {
                        b = false;
                        b1 = false;
                        str1 += OtherTools.AlertStr("l=" + MathTools.SimplifyRoundStr(l, 1) + "m;");
                        alert = "视线长度l=" + MathTools.SimplifyRoundStr(l, 1) + "m＜" + MathTools.RoundStr(minl, 1, true) + "m;";
                        str2.Add(OtherTools.AlertStr(alert));
                    }
                    if (l <= maxl)
                    {
                        if (b1)
                            str1 += "l=" + MathTools.SimplifyRoundStr(l, 1) + "m;";
						alert_new = "视线长度l=" + MathTools.SimplifyRoundStr(l, 1) + "m≤" + MathTools.RoundStr(maxl, 1, true) + "m;";             
						str2.Add(alert_new);
                    }
                    else
                    {
                            b = false;
                        if (b1)
                            str1 += OtherTools.AlertStr("l=" + MathTools.SimplifyRoundStr(l, 1) + "m;");
                        alert = "视线长度l=" + MathTools.SimplifyRoundStr(l, 1) + "m＞" + MathTools.RoundStr(maxl, 1, true) + "m;";
                        str2.Add(OtherTools.AlertStr(alert));
                    }
                }
                else
                {
                    // Optical levels test only the maximum sight length.
                    if (l <= maxl)
                    {
                        str1 += "l=" + MathTools.SimplifyRoundStr(l, 1) + "m;";
						alert_new = "视线长度l=" + MathTools.SimplifyRoundStr(l, 1) + "m≤" + MathTools.RoundStr(maxl, 1, true) + "m;";
						str2.Add(alert_new);
                    }
                    else
                    {
                            b = false;
                        str1 += OtherTools.AlertStr("l=" + MathTools.SimplifyRoundStr(l, 1) + "m;");
                        alert = "视线长度l=" + MathTools.SimplifyRoundStr(l, 1) + "m＞" + MathTools.RoundStr(maxl, 1, true) + "m;";
                        str2.Add(OtherTools.AlertStr(alert));
                    }
                }
                // Stored in metres; calculate divides by 1000 to sum the route length in km.
                station.distance = D;

                // (m)
                double dd = d1 - d2;
                // Signed as back minus fore, so the running total below can cancel out.
                station.differenceOfDist = dd;

                // Compared by absolute value, so a 0.4 m surplus on either side passes the 0.5 m
                // optical limit.
                if (Math.Abs(dd) <= vr)
                {
                    str1 += "d=" + MathTools.SimplifyRoundStr(dd, 1) + "m;";
					alert_new = "前后视距差d=" + MathTools.SimplifyRoundStr(dd, 1) + "m≤" + MathTools.RoundStr(vr, 1, false) + "m;";
					str2.Add(alert_new);
                }
                else
                {
                        b = false;
                    str1 += OtherTools.AlertStr("d=" + MathTools.SimplifyRoundStr(dd, 1) + "m;");
                    alert = "前后视距差d=" + MathTools.SimplifyRoundStr(dd, 1) + "m＞" + MathTools.RoundStr(vr, 1, false) + "m;";
                    str2.Add(OtherTools.AlertStr(alert));
                }
                // Running sum of distance differences: station 1 starts it, and each later station
                // adds to the value stored at stations[id−2]. This is why stations must be checked
                // in order. For example, differences 0.3, −0.5 and 0.4 give sums 0.3, −0.2 and
                // 0.2.
                if (station.id == 1)
                    station.sumOfVr = dd;
                else
                    station.sumOfVr = dd + stations[station.id - 2].sumOfVr;
                // (m)
                double sd = station.sumOfVr;
                if (Math.Abs(sd) <= svr)
                {
                    str1 += "∑d=" + MathTools.SimplifyRoundStr(sd, 1) + "m;";
					alert_new = "累计视距差∑d=" + MathTools.SimplifyRoundStr(sd, 1) + "m≤" + MathTools.RoundStr(svr, 1, false) + "m;";
					str2.Add(alert_new);
                }
                else
                {
                        b = false;
                    str1 += OtherTools.AlertStr("∑d=" + MathTools.SimplifyRoundStr(sd, 1) + "m;");
                    alert = "累计视距差∑d=" + MathTools.SimplifyRoundStr(sd, 1) + "m＞" + MathTools.RoundStr(svr, 1, false) + "m;";
                    str2.Add(OtherTools.AlertStr(alert));
                }
            }
            // Digital: all four middle readings must lie within [minH, maxH]. Optical: only the
            // lower wires are checked, and only against minH.
            if (IsDigitalLevel)
            {
                // (m)
                h1 = MathTools.ConvertHeight(FirstLevelCalculation.ReadingUnit, station.backSight1);
                // (m)
                h2 = MathTools.ConvertHeight(FirstLevelCalculation.ReadingUnit, station.backSight2);
                // (m)
                h3 = MathTools.ConvertHeight(FirstLevelCalculation.ReadingUnit, station.foreSight1);
                // (m)
                h4 = MathTools.ConvertHeight(FirstLevelCalculation.ReadingUnit, station.foreSight2);
                // The lowest and highest of the four readings decide both bounds.
                min = MathTools.getMin(new double[] { h1, h2, h3, h4 });
                max = MathTools.getMax(new double[] { h1, h2, h3, h4 });
                // If both bounds fail, only the low reading is reported, because it is tested
                // first.
                if ((min >= minH) && (max <= maxH))
                {
                    str1 += "h=" + MathTools.SimplifyRoundStr(max, 1) + "m;";
					alert_new = "视线高度h="+ MathTools.SimplifyRoundStr(min, 1) + "m≥" + MathTools.RoundStr(minH, 2, false) + "m;";
					str2.Add(alert_new);
					str2.Add("视线高度h=" + MathTools.SimplifyRoundStr(max, 1) + "m≤" + MathTools.RoundStr(maxH, 2, false) + "m;");
				}
                else
                {
                    b = false;
                    // The low-height message shows the minimum reading and the high-height message
                    // shows the maximum.
                    if (min < minH)
                    {
                        str1 += OtherTools.AlertStr("h=" + MathTools.SimplifyRoundStr(min, 1) + "m;");
                        alert = "视线高度h=" + MathTools.SimplifyRoundStr(min, 1) + "m＜" + MathTools.RoundStr(minH, 2, false) + "m;";
                    }
                    else
                    {
                        str1 += OtherTools.AlertStr("h=" + MathTools.SimplifyRoundStr(max, 1) + "m;");
                        alert = "视线高度h=" + MathTools.SimplifyRoundStr(max, 1) + "m＞" + MathTools.RoundStr(maxH, 2, false) + "m;";
                    }
                    str2.Add(OtherTools.AlertStr(alert));
                }
            }
            else
            {
                // (m)
                h1 = MathTools.ConvertHeight(FirstLevelCalculation.ReadingUnit, station.backDownWire);
                // (m)
                h2 = MathTools.ConvertHeight(FirstLevelCalculation.ReadingUnit, station.foreDownWire);
                // Uses the lower of the back and fore lower-wire readings.
                min = MathTools.getMin(new double[] { h1, h2 });
                if (min >= minH)
                {
                    str1 += "h=" + MathTools.SimplifyRoundStr(min, 1) + "m;";
					alert_new = "视线高度h=" + MathTools.SimplifyRoundStr(min, 1) + "m≥" + MathTools.RoundStr(minH, 1, false) + "m;";
					str2.Add(alert_new);
				}
                else
                {
                    b = false;
                    str1 += OtherTools.AlertStr("h=" + MathTools.SimplifyRoundStr(min, 1) + "m;");
                    alert = "视线高度h=" + MathTools.SimplifyRoundStr(min, 1) + "m＜" + MathTools.RoundStr(minH, 1, false) + "m;";
                    str2.Add(OtherTools.AlertStr(alert));
                }
            }

            // 检验
            if (!IsDigitalLevel)
            {
                // Δr is the mean of the upper and lower wires minus the middle reading, converted
                // by ConvertReading and compared in mm. It applies to optical levels only.
                double dr1 = MathTools.ConvertReading(FirstLevelCalculation.ReadingUnit, (station.backUpWire + station.backDownWire) / 2.0 - station.backSight1);
                if (Math.Abs(dr1) <= deltar)
                {
                    str1 += "Δr后=" + MathTools.SimplifyRoundStr(dr1, 1) + "mm;";
					alert_new = "上下丝读数平均值与中丝读数的差Δr(后视)=" + LevelStationInDegree.LineBreak + (MathTools.SimplifyRoundStr(dr1, 1) + "mm≤" + MathTools.RoundStr(deltar, 1, false)+ "mm;");
					str2.Add(alert_new);
                }
                else
                {
                    b = false;
                    str1 += OtherTools.AlertStr("Δr后=" + MathTools.SimplifyRoundStr(dr1, 1) + "mm;");
                    alert = "上下丝读数平均值与中丝读数的差Δr(后视)=" + LevelStationInDegree.LineBreak + (MathTools.SimplifyRoundStr(dr1, 1) + "mm＞" + MathTools.RoundStr(deltar, 1, false) + "mm;");
                    str2.Add(OtherTools.AlertStr(alert));
                }

                // Same test for the fore rule.
                double dr2 = MathTools.ConvertReading(FirstLevelCalculation.ReadingUnit, (station.foreUpWire + station.foreDownWire) / 2.0 - station.foreSight1);
                if (Math.Abs(dr2) <= deltar)
                {
                    str1 += "Δr前=" + MathTools.SimplifyRoundStr(dr2, 1) + "mm;";
					alert_new = "上下丝读数平均值与中丝读数的差Δr(前视)=" + LevelStationInDegree.LineBreak + (MathTools.SimplifyRoundStr(dr2, 1) + "mm≤" + MathTools.RoundStr(deltar, 1, false) + "mm;");
					str2.Add(alert_new);
                }
                else
                {
                    b = false;
                    str1 += OtherTools.AlertStr("Δr前=" + MathTools.SimplifyRoundStr(dr2, 1) + "mm;");
                    alert = "上下丝读数平均值与中丝读数的差Δr(前视)=" + LevelStationInDegree.LineBreak + (MathTools.SimplifyRoundStr(dr2, 1) + "mm＞" + MathTools.RoundStr(deltar, 1, false) + "mm;");
                    str2.Add(OtherTools.AlertStr(alert));
                }
            }

            // The base/auxiliary reading difference is tested only when IsDoubleSetLevel is false.
            if (!IsDoubleSetLevel)
            {
                if (IsDigitalLevel)
                {
                    // Digital: the two repeated middle readings of the back rule must agree within
                    // deltaR. The value is kept on the station.
                    double dR1 = MathTools.ConvertReading(FirstLevelCalculation.ReadingUnit, station.backSight1 - station.backSight2);
                    station.backKplusSight = dR1;
                    if (Math.Abs(dR1) <= deltaR)
                    {
                        str1 += "ΔR后=" + MathTools.SimplifyRoundStr(dR1, 1) + "mm;";
						alert_new = "基辅分划读数差ΔR(后视)=" + LevelStationInDegree.LineBreak + (MathTools.SimplifyRoundStr(dR1, 1) + "mm≤" + MathTools.RoundStr(deltaR, 1, false) + "mm;");
						str2.Add(alert_new);
                    }
                    else
                    {
                        b = false;
                        str1 += OtherTools.AlertStr("ΔR后=" + MathTools.SimplifyRoundStr(dR1, 1) + "mm;");
                        alert = "基辅分划读数差ΔR(后视)=" + LevelStationInDegree.LineBreak + (MathTools.SimplifyRoundStr(dR1, 1) + "mm＞" + MathTools.RoundStr(deltaR, 1, false) + "mm;");
                        str2.Add(OtherTools.AlertStr(alert));
                    }

                    // Same test for the fore rule.
                    double dR2 = MathTools.ConvertReading(FirstLevelCalculation.ReadingUnit, station.foreSight1 - station.foreSight2);
                    station.foreKplusSight = dR2;
                    if (Math.Abs(dR2) <= deltaR)
                    {
                        str1 += "ΔR前=" + MathTools.SimplifyRoundStr(dR2, 1) + "mm;";
						alert_new = "基辅分划读数差ΔR(前视)=" + LevelStationInDegree.LineBreak + (MathTools.SimplifyRoundStr(dR2, 1) + "mm≤" + MathTools.RoundStr(deltaR, 1, false) + "mm;");
						str2.Add(alert_new);
                    }
                    else
                    {
                        b = false;
                        str1 += OtherTools.AlertStr("ΔR前 = " + MathTools.SimplifyRoundStr(dR2, 1) + "mm;");
                        alert = "基辅分划读数差ΔR(前视)=" + LevelStationInDegree.LineBreak + (MathTools.SimplifyRoundStr(dR2, 1) + "mm＞" + MathTools.RoundStr(deltaR, 1, false) + "mm;");
                        str2.Add(OtherTools.AlertStr(alert));
                    }
                }
                else // 双面尺法 - 红黑面
                {
                    // Optical: black minus red plus a rule constant. Odd stations use BackRuleK on
                    // the back rule and even stations use ForeRuleK. For example, a converted
                    // difference of −4687.1 plus 4687 gives −0.1 mm, which passes the 0.3 mm
                    // limit.
                    double dR1 = MathTools.ConvertReading(FirstLevelCalculation.ReadingUnit, station.backSight1 - station.backSight2);
                    if (MathTools.IsNumberEven(station.id))
                        dR1 += FirstLevelCalculation.ForeRuleK;
                    else
                        dR1 += FirstLevelCalculation.BackRuleK;
                    station.backKplusSight = dR1;
                    if (Math.Abs(dR1) <= deltaR)
                    {
                        str1 += "ΔR后=" + MathTools.SimplifyRoundStr(dR1, 1) + "mm;";
						alert_new = "黑红面读数差ΔR(后视)=" + LevelStationInDegree.LineBreak + ("K + 黑-红=" + MathTools.SimplifyRoundStr(dR1, 1) + "mm≤" + MathTools.RoundStr(deltaR, 1, false) + "mm;");
						str2.Add(alert_new);
                    }
                    else
                    {
                        b = false;
                        str1 += OtherTools.AlertStr("ΔR后=" + MathTools.SimplifyRoundStr(dR1, 1) + "mm;");
                        alert = "黑红面读数差ΔR(后视)=" + LevelStationInDegree.LineBreak + ("K + 黑-红=" + MathTools.SimplifyRoundStr(dR1, 1) + "mm＞" + MathTools.RoundStr(deltaR, 1, false) + "mm;");
                        str2.Add(OtherTools.AlertStr(alert));
                    }

                    double dR2 = MathTools.ConvertReading(FirstLevelCalculation.ReadingUnit, station.foreSight1 - station.foreSight2);
                    // The fore rule uses the opposite constant to the back rule at the same
                    // station.
                    if (MathTools.IsNumberEven(station.id))
                        dR2 += FirstLevelCalculation.BackRuleK;
                    else
                        dR2 += FirstLevelCalculation.ForeRuleK;
                    station.foreKplusSight = dR2;
                    if (Math.Abs(dR2) <= deltaR)
                    {
                        str1 += "ΔR前=" + MathTools.SimplifyRoundStr(dR2, 1) + "mm;";
						alert_new = "黑红面读数差ΔR(前视)=" + LevelStationInDegree.LineBreak + ("K+黑-红=" + MathTools.SimplifyRoundStr(dR2, 1) + "mm≤" + MathTools.RoundStr(deltaR, 1, false)+ "mm;");
						str2.Add(alert_new);
                    }
                    else
                    {
                        b = false;
                        str1 += OtherTools.AlertStr("ΔR前=" + MathTools.SimplifyRoundStr(dR2, 1) + "mm;");
                        alert = "黑红面读数差ΔR(前视)=" + LevelStationInDegree.LineBreak + ("K+黑-红=" + MathTools.SimplifyRoundStr(dR2, 1) + "mm＞" + MathTools.RoundStr(deltaR, 1, false) + "mm;");
                        str2.Add(OtherTools.AlertStr(alert));
                    }
                }
            }

            // delta-h = backSight1 - foreSight1
            station.deltah1 = station.backSight1 - station.foreSight1;
            // The raw-unit difference stays on the station, and the converted copy is what gets
            // compared.
            deltah1 = MathTools.ConvertReading(FirstLevelCalculation.ReadingUnit, station.deltah1);
           
            // delta-h = backSight2 - foreSight2
            deltah1_2_name = "基、辅分划所测高差的差";
            // Same for the second reading set. station.deltah2 keeps the raw value, and only the
            // local copy gets the rule offset below.
            station.deltah2 = station.backSight2 - station.foreSight2;
            deltah2 = MathTools.ConvertReading(FirstLevelCalculation.ReadingUnit, station.deltah2);
            if (!IsDigitalLevel)
            {
                // (−1)^id alternates the sign. With the default constants, odd stations add 100
                // and even stations subtract 100, which cancels the constant offset between the
                // two faces.
                deltah2 += Math.Pow(-1, station.id) * (BackRuleK - ForeRuleK);
                deltah1_2_name = "黑红面所测高差的差";
            }
            // Stored on the station for the observation record, then tested against deltah.
            deltah1minush2 = deltah1 - deltah2;
            station.deltah1minush2 = deltah1minush2;
            if (Math.Abs(deltah1minush2) <= deltah)
            {
                str1 += "Δh=" + MathTools.SimplifyRoundStr(deltah1minush2, 1) + "mm;";
				alert_new = deltah1_2_name + "Δh=" + LevelStationInDegree.LineBreak + (MathTools.SimplifyRoundStr(deltah1minush2, 1) + "mm≤" + MathTools.RoundStr(deltah, 1, false) + "mm;");
				str2.Add(alert_new);
            }
            else
            {
                b = false;
                str1 += OtherTools.AlertStr("Δh=" + MathTools.SimplifyRoundStr(deltah1minush2, 1) + "mm;");
                alert = deltah1_2_name + "Δh=" + LevelStationInDegree.LineBreak + (MathTools.SimplifyRoundStr(deltah1minush2, 1) + "mm＞" + MathTools.RoundStr(deltah, 1, false) + "mm;");
                str2.Add(OtherTools.AlertStr(alert));
            }

            // The mean height difference is kept in raw reading units. For optical levels it is
            // recomputed below with the same alternating offset, converted into reading units by
            // ConvertToReadingUnit.
            station.averageH = (station.deltah1 + station.deltah2) / 2.0;
            if (!IsDigitalLevel)
            {
                station.averageH = (station.deltah1 + station.deltah2 + Math.Pow(-1, station.id) * MathTools.ConvertToReadingUnit(ReadingUnit, (BackRuleK - ForeRuleK))) / 2.0;
            }

            // The backsight point is startPt for station 1 and otherwise the previous station's
            // number.
            if (station.id == 1)
            {
                station.lastNumber = startPt.number;
            }
            else
            {
                station.lastNumber = stations[station.id - 2].number;
            }
            // levelPoints is non-null during calculate, where each station adds its converted mean
            // difference, a station count of one and its distance in km to the current segment. A
            // MiddlePoint or EndPoint station closes the segment: a new LevelPointInDegree is
            // added with those totals and the accumulators restart. For example, three stations
            // ending at a MiddlePoint make one segment of three stations.
            if (levelPoints != null)
            {
                measuredDiff += MathTools.ConvertReading(ReadingUnit, station.averageH);
                numberOfStations++;
                distanceOfLevelPt += station.distance / 1000;
                if (station.pointType == (int)LevelStationPtTypeInDegree.MiddlePoint || station.pointType == (int)LevelStationPtTypeInDegree.EndPoint)
                {
                    //一个分段就是单节水准线路
                    LevelPointInDegree tmp = new LevelPointInDegree(station.number, numberOfStations, distanceOfLevelPt, measuredDiff);
                    levelPoints.Add(tmp);
                    measuredDiff = 0;
                    numberOfStations = 0;
                    distanceOfLevelPt = 0;
                }
            }
            // This result is discarded by calculate.
            return b;
        }

        /// <summary>
        /// 一等水准路线计算
        /// </summary>
        public override void calculate(ref List<string> strs, bool isNeedToCreateRecord = false)
        {
            // The limits must be set and the totals cleared before any station is checked.
            setInitialParas();
            clearCalculateData();
            string limit;

			#region 检查
            // If no station is marked MiddlePoint, every station is marked one, so each station
            // becomes its own segment.
            if (isAllPointsMiddlePt())
            {
                for (int i = 0; i < stationCount; i++)
                {
                    stations[i].pointType = (int)LevelStationPtTypeInDegree.MiddlePoint;
                }
            }
            // The last station is forced to be the EndPoint and takes endPt's number, so the final
            // segment always closes at the end point. This needs at least one station.
            stations[stationCount - 1].pointType = (int)LevelStationPtTypeInDegree.EndPoint;
            stations[stationCount - 1].number = endPt.number;
            // levelPoints is rebuilt on every run with startPt first, so index 0 is always the
            // known start point.
            levelPoints = new List<LevelPointInDegree>();
            levelPoints.Add(startPt);
            for (int i = 0; i < stationCount; i++)
            {

				string alert = "";
				// When a record is wanted, the detailed lines are kept on the station; otherwise
				// they go to a throwaway list.
				if (isNeedToCreateRecord)
        {
					stations[i].checkStr = new List<string>();
					checkStation(stations[i], ref alert, ref stations[i].checkStr);
				}
				else
				{
					List<string> checkStr = new List<string>();
					checkStation(stations[i], ref alert, ref checkStr);
				}
				// The route sum of height differences is kept in metres and the length in km.
				sumDeltah += MathTools.ConvertHeight(ReadingUnit, stations[i].averageH);
                sumOfL += stations[i].distance / 1000;
            }
            #endregion 检查
            // calculateLimitf overwrites f, so it must run before the misclosure is compared with
            // f below.
            limit = calculateLimitf(sumOfL);
            // Misclosure in mm: (measured sum − (end height − start height)) × 1000 +
            // preCorrection. For example, a sum of 1.2034 m from 100.000 m to 101.2030 m gives 0.4
            // mm plus preCorrection.
            calculatedf = (sumDeltah - endPt.height + startPt.height) * 1000 + preCorrection;
            // Type 1 is labelled as the out-and-back discrepancy; any other Type is reported as a
            // misclosure.
            if (Type == 1)
            {
                //往返高不符
                strs.Add("路线名：一等往返水准路线");
                if (IsStationNumsAdjust)
                    strs.Add("平差方式：根据测站数进行平差");
                else
                    strs.Add("平差方式：根据距离进行平差");
                string d1 ="往返高差不符值f=" + MathTools.RoundStr(calculatedf, 1, true)+"mm";
                if (Math.Abs(calculatedf) <= f)
                {
                    d1 = d1 + "≤[f]"+LevelStationInDegree.LineBreak+"=" + limit + "=±" + MathTools.RoundStr(f, 1, false) + "mm" ;
                }
                else
                {
					d1 = d1 + "＞[f]"+LevelStationInDegree.LineBreak+"=" + limit + "=±" + MathTools.RoundStr(f, 1, false) + "mm";
					d1 = OtherTools.AlertStr(d1);
                }
                strs.Add(d1);
            }
            else
            {
                //附合水准成果，闭合差
                strs.Add("路线名：一等附合水准路线");
                if (IsStationNumsAdjust)
                    strs.Add("平差方式：根据测站数进行平差");
                else
                    strs.Add("平差方式：根据距离进行平差");
                string d1 ="闭合差f=" + MathTools.RoundStr(calculatedf, 1, true) + "mm";
                if (Math.Abs(calculatedf) <= f)
                {
                    d1 = d1 + "≤[f]" + LevelStationInDegree.LineBreak + "=" + limit + "=±" + MathTools.RoundStr(f, 1, false) + "mm";
                }
                else
                {
                    d1 = d1 + "＞[f]" + LevelStationInDegree.LineBreak + "=" + limit + "=±" + MathTools.RoundStr(f, 1, false) + "mm";
					d1 = OtherTools.AlertStr(d1);
                }
                strs.Add(d1);
            }
            //路线长度
            string d2 = "路线总长L=" + MathTools.RoundStr(sumOfL, 2, false) + "km";
			// The route length is compared with L, which setInitialParas has already widened.
			if (sumOfL <= L)
            {
                d2 = d2 + "≤[L]=" + MathTools.RoundStr(L, 1, true) + "km";
            }
            else
            {
                d2 = d2 + "＞[L]=" + MathTools.RoundStr(L, 1, true) + "km";

			
                d2 = OtherTools.AlertStr(d2);
            }
            strs.Add(d2);

            // The negative misclosure is shared out by station count or by distance. Each height
            // is chained from the previous point, with corrections in mm and heights in metres.
            // For example, f = 2.0 mm over 10 stations gives a 4-station segment −0.8 mm. Every
            // station falls in exactly one segment, so the corrections add up to −f.
            for (int i = 1; i < levelPoints.Count; i++)
            {
                if (IsStationNumsAdjust)
                {
                    levelPoints[i].correction = -calculatedf * (levelPoints[i].numberOfLevelStations * 1.0 / stationCount);
                }
                else
                {
                    levelPoints[i].correction = -calculatedf * (levelPoints[i].distance / sumOfL);
                }
                levelPoints[i].correctedDifference = levelPoints[i].measuredDifference + levelPoints[i].correction;
                levelPoints[i].height = levelPoints[i - 1].height + levelPoints[i].correctedDifference / 1000;
            }
        }
        /// <summary>
        /// Returns true when no station is marked MiddlePoint, and also for an empty list.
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
        /// <param name="length">路线长</param>
        public override string calculateLimitf(double length)
        {
            // Type 1: the length is floored at 0.1 km and f = 1.8√L, so 4 km gives 3.6 mm. Type 2:
            // f = 4√L. Any other Type leaves f as it was and returns an empty label.
            string limit = "";
            if (Type == 1)
            {
                if (length < 0.1)
                    length = 0.1;
                limit = "±1.8√L";
                f = 1.8 * Math.Sqrt(length);
            }
            else if (Type == 2)
            {
                limit = "±4√L";
                f = 4 * Math.Sqrt(length);
            }
            // The same outward widening as in setInitialParas, applied after f is recomputed.
            f += MathTools.Infinitesimal;
            return limit;
        }
        /// <summary>
        /// Writes the header fields in the order the string constructor reads them, ending with
        /// '/', then appends each station's own output.
        /// </summary>
        public override string outputStrs()
        {
            StringBuilder res = new StringBuilder();
            if (IsDigitalLevel)
                res.Append("SVM_F：");
            else
                res.Append("SVM_f：");
            res.Append(preCorrection.ToString() + "|");
            // End points are written as number;height, which is the form the constructor passes to
            // LevelPointInDegree.
            res.Append(startPt.number + ";" + startPt.height.ToString() + "|" + endPt.number + ";" + endPt.height.ToString() + "|");
            res.Append(IsDoubleSetLevel.ToString() + "|");
            res.Append(IsCheckAndAlert.ToString() + "|");
            res.Append(Type.ToString() + "|");
            res.Append(IsStationNumsAdjust.ToString() + "|");
            res.Append(LevelType.ToString() + "|");
            res.Append(BackRuleK.ToString() + "|");
            res.Append(ForeRuleK.ToString() + "|");
            res.Append(Is1CmRule.ToString() + "|");
            res.Append(Landforms.ToString() + "|");
            res.Append(ReadingUnit.ToString() + "|");
            res.Append(DigitalRepeatTimes.ToString() + "|");
            res.Append(isCaluclateMode.ToString() + "|");
			res.Append(MathTools.RoundingType.ToString() + "/");
			foreach (LevelStationInDegree aStation in stations) { res.Append(aStation.output()); }
            return res.ToString();
        }
        public override string[] ConsoleObservationRecord()
        {
            // Row 0 holds the column labels and each later row holds one station's record.
            string[] observationStrs = new string[stations.Count + 1];
			if (IsDigitalLevel)
			{
				// For digital levels the first two labels repeat once per measurement. For 3
				// repeats they read (1-1)|(1-2)|(1-3)|(2-1)|(2-2)|(2-3)|, and for 1 repeat they
				// read (1)|(1)|.
				if (FirstLevelCalculation.DigitalRepeatTimes> 1)
					observationStrs[0] = "(1-1)|";
				else
					observationStrs[0] = "(1)|";
				for (int i=1; i< FirstLevelCalculation.DigitalRepeatTimes; i++) { observationStrs[0] += "(1-" + (i+1).ToString()+ ")|"; }
				if (FirstLevelCalculation.DigitalRepeatTimes > 1) observationStrs[0] += "(2-1)|";
				else observationStrs[0] += "(1)|";
				for (int i = 1; i< FirstLevelCalculation.DigitalRepeatTimes; i++) { observationStrs[0] += "(2-" + (i + 1).ToString() + ")|"; }
				observationStrs[0] += "(12)|(13)|(3)|(4)|(8)|(7)|(14)|(15)|||(10)|(9)|(11)||后视点\n→\n前视点";
			}
			else
			{
				observationStrs[0] = "(1)|(2)|(5)|(6)|(12)|(13)|(3)|(4)|(8)|(7)|(14)|(15)|||(10)|(9)|(11)||后视点\n→\n前视点";
			}

            for (int i = 0; i < stationCount; i++)
            {
                observationStrs[i + 1] = stations[i].outputForObservationRecord();
            }
            return observationStrs;
        }
        public override string[] ConsoleHeightTable()
        {
            // One row per level point. The first row shows the start height. The last row shows
            // endPt's known height instead of the chained one, and the rows between show computed
            // heights to 3 decimals.
            string[] outputStrs = new string[levelPtsCount];
            outputStrs[0] = levelPoints[0].number + ";;" + startPt.height.ToString();
            for (int i = 1; i < levelPtsCount; i++)
            {
                outputStrs[i] = levelPoints[i].number + ";";
                outputStrs[i] += MathTools.RoundStr(levelPoints[i].correctedDifference, 1, false) + ";";
                if (i == levelPtsCount - 1)
                    outputStrs[i] += endPt.height.ToString();
                else
                    outputStrs[i] += MathTools.RoundStr(levelPoints[i].height, 3, false);
            }

            return outputStrs;
        }
        /// <summary>
        /// Like the height table, with extra columns for segment station count, distance, measured
        /// difference and correction, plus a final sum row.
        /// </summary>
        public override string[] ConsoleDetailedAdjustmentTable()
        {
            double sumcorrection = 0;
            string[] outputStrs = new string[levelPtsCount + 1];
            outputStrs[0] = levelPoints[0].number + ";;;;;;" + startPt.height.ToString();
            for (int i = 1; i < levelPtsCount; i++)
            {
                outputStrs[i] = levelPoints[i].number + ";";
                outputStrs[i] += (levelPoints[i].numberOfLevelStations).ToString() + ";";
                outputStrs[i] += MathTools.RoundStr(levelPoints[i].distance, 3, false) + ";";
                outputStrs[i] += MathTools.RoundStr(levelPoints[i].measuredDifference, 1, false) + ";";
                outputStrs[i] += MathTools.RoundStr(levelPoints[i].correction, 2, false) + ";";
                outputStrs[i] += MathTools.RoundStr(levelPoints[i].correctedDifference, 1, false) + ";";
                if (i == levelPtsCount - 1)
                    outputStrs[i] += endPt.height.ToString();
                else
                    outputStrs[i] += MathTools.RoundStr(levelPoints[i].height, 3, false);
                // Adds up corrected differences, not corrections; the sum row shows this total,
                // and the total correction is shown as −calculatedf.
                sumcorrection += levelPoints[i].correctedDifference;
            }

            //(mm)
            double sumDeltaH = sumDeltah * 1000;
            // Sum row: station count, length in km, measured sum in mm, total correction
            // (−calculatedf) and the sum of corrected differences.
            outputStrs[levelPtsCount] = "∑;" + (stationCount).ToString() + ";" + MathTools.RoundStr(sumOfL, 2, false) + ";" + MathTools.RoundStr(sumDeltaH, 2, false) + ";"
                + MathTools.RoundStr(-calculatedf, 1, false) + ";" + MathTools.RoundStr(sumcorrection, 1, true) + ";";

            return outputStrs;
        }

        public override double getPreCorrection()
        {
            return preCorrection;
        }
        /// <summary>
        /// stationNo is 1-based. The from-point is startPt or the previous station's number, and
        /// the to-point is the station's number or endPt for the last station. Layout depends on
        /// the combined name length: up to 6 characters fit on one line with spacing 1.5, up to 10
        /// break after the arrow, and longer names put the arrow on its own line.
        /// </summary>
        public override string getStationStr(int stationNo, out float spacing)
        {
            string res1 = "<size=15>" + stations[stationNo - 1].ToString() + "</size>\n";
            string res2 = "";
            string res3 = "";
            if (stationNo == 1)
            {
                res2 = startPt.number;
                res3 = stations[stationNo - 1].number;
            }
            else if (stationNo == stationCount)
            {
                res2 = stations[stationNo - 2].number;
                res3 = endPt.number;
            }
            else
            {
                res2 = stations[stationNo - 2].number;
                res3 = stations[stationNo - 1].number;
            }
            if (res2.Length + res3.Length <= 6)
            {
                res1 += res2.ToString() + "→" + res3.ToString();
                spacing = 1.5f;
            }
            else if (res2.Length + res3.Length <= 10)
            {
                res1 += res2.ToString() + "→" + "\n" + res3.ToString();
                spacing = 1.0f;
            }
            else
            {
                res1 += res2.ToString() + "\n→\n" + res3.ToString();
                spacing = 1.0f;
            }
            return res1;
        }
        public override void addNewStation(LevelStationInDegree station, LevelStationInDegree station2 = null)
        {
            // Inserts before the last station so the end station stays last. After the insert the
            // count has grown by one, so with 5 stations the new one gets id 5 and the old last
            // gets id 6.
            stations.Insert(stationCount - 1, station);
            station.id = stationCount - 1;
            stations[stationCount - 1].id = stationCount;
        }
        public override void removeStation(int id)
        {
            // id is 1-based, and every later station's id drops by one to close the gap; removing
            // id 2 of 4 turns ids 3 and 4 into 2 and 3.
            stations.RemoveAt(id - 1);
            for (int i = id - 1; i < stationCount; i++)
            {
                stations[i].id--;
            }
        }
        public override void modifyEndPtNumber(string number)
        {
            // An out-and-back route starts and ends at the same point, so both names change;
            // otherwise only the end point is renamed.
            if (Type == 1)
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
