/*
 * Runs a fourth-order levelling route from start to end and reports on it. It checks each station
 * against sight-length and reading tolerances, then groups the stations' averaged height
 * differences into segments that end at level points. It compares the observed total with the
 * known start and end heights, then spreads the misclosure over the segments by station count or
 * by distance. The static settings are shared by every instance, and the constructor copies some
 * of them into LevelStationInDegree statics. calculate must run before the height tables, because
 * it builds levelPoints and the sums they print. The string constructor reads the same layout that
 * outputStrs writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Algorithm
{
    /// <summary>
    /// 四等水准计算类
    /// </summary>
    class ForthLevelCalculation : LevelCalculationInDegree
    {
        /// <summary>
        /// 是否记录模式
        /// 记录模式：保存点击“开始测量”键后的过程数据，便于查看及打印； 
        /// 计算模式：直接通过输入测站数据，输出计算结果，便于快速计算； 
        /// </summary>
        public static bool IsRecordMode = true;

        /// <summary>
        /// 是否遇到限差警告
        /// true：遇到限差警告提前提醒； 
        /// false: 不遇到限差警告提前提醒；
        /// </summary>
        public static bool IsCheckAndAlert = true;

        /// <summary>
        /// 线路情况类型：
        /// 1.往返水准
        /// 2.附合水准
        /// </summary>
        public static int Type = 1 ;

        /// <summary>
        /// 限差计算中距离的平差数据方式：
        /// true-按测站数进行平差计算；
        /// false-按各高差段的水准路线长度进行平差计算
        /// </summary>
        public static bool IsStationNumsAdjust = true;

        /// <summary>
        /// 仪器类别类型：
        /// 1.光学
        /// 2.数字
        /// 3.双标尺黑红面
        /// 4.双标尺数字型
        /// </summary>
        public static int LevelType = 1;

        /// <summary>
        /// 四等水准黑、红面尺常数差K
        /// </summary>
        public static double BackRuleK = 4687;

        /// <summary>
        /// 四等水准黑、红面尺常数差K
        /// </summary>
        public static double ForeRuleK = 4787;

        /// <summary>
        /// 是否为光学测微器类型
        /// </summary>
        public static bool IsOpticalMicrometer = false;

        /// <summary>
        /// 地形条件：
        /// 1.平坦水准测量
        /// 2.一般水准测量
        /// </summary>
        public static int Landforms = 1;

        /// <summary>
        /// 读数单位
        /// 1：米
        /// 2：厘米
        /// 3：毫米
        /// </summary>
        public static int ReadingUnit = 1;

        /// <summary>
        /// 数字型仪器重复测量次数
        /// </summary>
        public static int DigitalRepeatTimes = 1;

        #region 属性方法
        /// <summary>
        /// 是否为数字型仪器:根据仪器类型判断
        /// </summary>
        /// <returns></returns>
        public static bool IsDigitalLevel
        {
            // Only the two digital enum members count as digital. Every other LevelType value,
            // including the double-staff kinds, takes the black/red branches in checkStation.
            get { if (LevelType == (int)LevelTypeInDegree.DigitalElectronic || LevelType == (int)LevelTypeInDegree.DigitalOpticalMechanical) return true; else return false; }
        }

        /// <summary>
        /// 测站数
        /// </summary>
        public int stationCount
        {
            // Many members index stations[stationCount - 1] or stations[id - 2], so they need a
            // non-empty list whose order matches the station ids.
            get { return stations.Count; }
        }

        /// <summary>
        /// 水准点数
        /// </summary>
        public int levelPtsCount
        {
            // levelPoints stays null until calculate creates it, so reading this earlier throws.
            get { return levelPoints.Count; }
        }
        #endregion

        #region 计算参数
        /// <summary>
        /// 是否为计算模式
        /// </summary>
        public static bool isCaluclateMode = false;
        /// <summary>
        /// 路线长度最大值
        /// </summary>
        public double L = 80.0;
        /// <summary>
        /// 视线长度最大值
        /// </summary>
        public double maxl = 100.0;
        /// <summary>
        /// 前后视距差最大值
        /// </summary>
        public double vr = 3.0;
        /// <summary>
        /// 前后视距累计差最大值
        /// </summary>
        public double svr = 10.0;
        /// <summary>
        /// 基辅分划、黑红面读数差最大值
        /// </summary>
        public double deltaR = 3.0;
        /// <summary>
        /// 基辅分划、黑红面所测高差之差最大值
        /// </summary>
        public double deltah = 5.0;
        /// <summary>
        /// 往返闭合差最大值
        /// </summary>
        public double f = 3.0;
        /// <summary>
        /// 水准路线起点到终点高差的高差改正数
        /// </summary>
        public double preCorrection = 0;

        #endregion

        #region 计算变量
        /// <summary>
        /// 实际测段路线高差和
        /// </summary>
        private double measuredDiff = 0;

        /// <summary>
        /// 测站数
        /// </summary>
        private int numberOfStations = 0;

        /// <summary>
        /// 实际路线距离
        /// </summary>
        private double distanceOfLevelPt = 0;

        /// <summary>
        /// 路线高差与终点已知高程与起点已知高程之差（高差闭合差）
        /// </summary>
        public double calculatedf = 0;

        /// <summary>
        /// Sum of every station's averageH converted with ConvertHeight. calculate combines it with
        /// the start and end heights and then multiplies by 1000 to get calculatedf, so it is in
        /// the same unit as those heights.
        /// </summary>
        private double sumDeltah = 0;

        /// <summary>
        /// Total route length in km, built from each station's back-plus-fore sight distance
        /// divided by 1000.
        /// </summary>
        private double sumOfL = 0;
        #endregion

        #region 计算数据
        /// <summary>
        /// 起点
        /// </summary>
        public LevelPointInDegree startPt;
        /// <summary>
        /// 终点
        /// </summary>
        public LevelPointInDegree endPt;
        /// <summary>
        /// 测站数据集合
        /// </summary>
        public List<LevelStationInDegree> stations;
        /// <summary>
        /// 水准点数据集合
        /// </summary>
        public List<LevelPointInDegree> levelPoints;
        #endregion

        #region 构造函数
        /// <summary>
        /// 新建一个四等水准路线计算数据
        /// </summary>
        public ForthLevelCalculation()
            : base()
        {
            // Degree is static, so this setting applies to every LevelStationInDegree, not only to
            // this route's stations.
            stations = new List<LevelStationInDegree>();
            LevelStationInDegree.Degree = 4;
        }

        /// <summary>
        /// 从输出字符串中获取几等水准数据
        /// </summary>
        /// <param name="str"></param>
        public ForthLevelCalculation(string str)
            : base()
        {
            stations = new List<LevelStationInDegree>();
            LevelStationInDegree.Degree = 4;

            // The first '/' segment is a '|'-separated header and each later segment is one
            // station. The header fields follow the same order that outputStrs writes them.
            string[] ss = str.Split('/');

            var ss1 = ss[0].Split('|');
            // Only the text after the full-width colon is parsed, so the SVM_b/SVM_B prefix plays
            // no part here. A failed TryParse sets the out target to 0, so a bad field resets the
            // shared setting instead of keeping its old value.
            double.TryParse(ss1[0].Split('：')[1], out preCorrection);
            startPt = new LevelPointInDegree(ss1[1]);
            endPt = new LevelPointInDegree(ss1[2]);

            // Flags are true only for the exact text "True", which is what bool.ToString writes in
            // outputStrs. Any other text gives false.
            IsRecordMode = ss1[3] == "True";
            IsCheckAndAlert = ss1[4] == "True";
            int.TryParse(ss1[5], out Type);
            IsStationNumsAdjust = ss1[6] == "True";
            int.TryParse(ss1[7], out LevelType);
            double.TryParse(ss1[8], out BackRuleK);
            double.TryParse(ss1[9], out ForeRuleK);
            IsOpticalMicrometer = ss1[10] == "True";
            int.TryParse(ss1[11], out Landforms);
            int.TryParse(ss1[12], out ReadingUnit);
            int.TryParse(ss1[13], out DigitalRepeatTimes);
            isCaluclateMode = ss1[14] == "True";
            // This writes MathTools' shared rounding setting, so loading one route changes the
            // rounding used everywhere afterwards.
            int.TryParse(ss1[15], out MathTools.RoundingType);

            // This must come after LevelType is parsed, because IsDigitalLevel is computed from
            // it.
            LevelStationInDegree.IsDigital = IsDigitalLevel;

            LevelStationInDegree.DigitalRepeatTimes = DigitalRepeatTimes;

            // Each station's id is its segment position, starting at 1. checkStation relies on
            // this through stations[id - 2]. Segments of one character or fewer are not turned
            // into stations.
            for (int i = 1; i < ss.Length; i++)
            {
                if (ss[i].Length>1) stations.Add(new LevelStationInDegree(i, ss[i]));
            }


        }

       
        #endregion

        #region 几等水准重写方法
        /// <summary>
        /// Sets the tolerances before each calculation. The route limit L is 100 km for Type 1 and
        /// 80 km otherwise, times 1.5 for general terrain: Type 2 in general terrain gives 80 × 1.5
        /// = 120. maxl is 100 m for LevelType 1–2 and 150 m for 3–4. Any other LevelType keeps its
        /// previous maxl.
        /// </summary>
        public override void setInitialParas()
        {
            //往返
            if (Type == 1) L = 100;
            //附合
            else L = 80;
            //一般
            if (Landforms == 2) L = L * 1.5;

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
            //前后视距差最大值
            vr = 3.0;
            //前后视距累计差最大值
            svr = 10.0;
            //基辅分划、黑红面读数差最大值
            deltaR = 3.0;
            //基辅分划、黑红面所测高差之差最大值
            deltah = 5.0;

            // Every limit is increased by MathTools.Infinitesimal, so the <= tests in checkStation
            // and calculate accept values up to the limit plus that amount.
            L += MathTools.Infinitesimal;
            maxl += MathTools.Infinitesimal;
            vr += MathTools.Infinitesimal;
            svr += MathTools.Infinitesimal;
            deltaR += MathTools.Infinitesimal;
            deltah += MathTools.Infinitesimal;
        }

        /// <summary>
        /// 计算前清空计算数据
        /// </summary>
        private void clearCalculateData()
        {
            // These sums and segment accumulators carry over between checkStation calls. Without
            // this reset, a second calculate would add onto the first run's totals.
            calculatedf = 0;
            sumDeltah = 0;
            sumOfL = 0;
            measuredDiff = 0;
            numberOfStations = 0;
            distanceOfLevelPt = 0;

        }

        /// <summary>
        /// These overrides expose the static settings and the station list through the base class,
        /// so code holding a LevelCalculationInDegree reads this class's values.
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
        /// Checks one station and writes its derived values back onto the station. It adds a short
        /// summary to str1 and one detailed line per check to str2, wrapping any breach with
        /// OtherTools.AlertStr, and returns false if any check fails. It reads the previous
        /// station's sumOfVr and number, so stations must be checked in id order within a run.
        /// </summary>
        public override bool checkStation(LevelStationInDegree station, ref string str1, ref List<string> str2)
        {
            bool b1 = true;
            string tempstr;
            //视距
            double dist_h1;
            double dist_h2;
            double dist = 0;
            double dist_h1_plus_h2 = 0;

            //当不是计算模式时
            if (!isCaluclateMode)
            {
                //单位为米
                //测站点到后尺点、前尺点的距离
                if (IsDigitalLevel)
                {
                    // Digital instruments record sight lengths directly, so the distance is the
                    // average of the repeated readings.
                    station.backDist = MathTools.GetAverageValue(station.backVLs);
                    station.foreDist = MathTools.GetAverageValue(station.foreVLs);

                }
                else
                {
                    // Optical instruments measure the stadia interval between the upper and lower
                    // wires instead.
                    station.backDist = Math.Abs(station.backDownWire - station.backUpWire);
                    station.foreDist = Math.Abs(station.foreDownWire - station.foreUpWire);
                }

                // ConvertReading yields millimetres, as the ΔR lines label them. Dividing the
                // interval by 10 applies a stadia factor of 100 and converts mm to m: an interval
                // of 350 mm gives 35 m.
                dist_h1 = MathTools.ConvertReading(ReadingUnit, station.backDist) / 10;
                dist_h2 = MathTools.ConvertReading(ReadingUnit, station.foreDist) / 10;
                //数字型为
                if (IsDigitalLevel)
                {
                    // Digital distances are already lengths, so they are only unit-converted with
                    // ConvertHeight, with no stadia factor.
                    dist_h1 = MathTools.ConvertHeight(ReadingUnit, station.backDist);
                    dist_h2 = MathTools.ConvertHeight(ReadingUnit, station.foreDist);
                }
                //最大视线长度
                dist = Math.Max(dist_h1, dist_h2);
                //前后视线长度之和
                dist_h1_plus_h2 = dist_h1 + dist_h2;
                string alertStr = "";
                // The longer of the two sights is the one tested against maxl.
                if (dist <= maxl)
                {
                    str1 += "l=" + MathTools.SimplifyRoundStr(dist, 1) + "m;";
                    str2.Add("视线长度l=" + MathTools.SimplifyRoundStr(dist, 1) + "m≤" + MathTools.RoundStr(maxl, 1, true) + "m;");
                }
                else
                {
                    b1 = false;
                    str1 += OtherTools.AlertStr("l=" + MathTools.SimplifyRoundStr(dist, 1) + "m;");
                    alertStr = "视线长度l=" + MathTools.SimplifyRoundStr(dist, 1) + "m＞" + MathTools.RoundStr(maxl, 1, true) + "m;";
                    str2.Add(OtherTools.AlertStr(alertStr));
                }
                // This back-plus-fore distance is what calculate and the segment sums later add up
                // as route length.
                station.distance = dist_h1_plus_h2;
                double dist_h1minush2 = dist_h1 - dist_h2;
                station.differenceOfDist = dist_h1minush2;
                //前后视距差d=2.1m≤±3.0m;
                if (Math.Abs(dist_h1minush2) <= vr)
                {
                    str1 += "d=" + MathTools.SimplifyRoundStr(dist_h1minush2, 1) + "m;";
                    str2.Add("前后视距差d=" + MathTools.SimplifyRoundStr(dist_h1minush2, 1) + "m≤" + MathTools.RoundStr(vr, 1, false) + "m;");
                }
                else
                {
                    b1 = false;
                    str1 += OtherTools.AlertStr("d=" + MathTools.SimplifyRoundStr(dist_h1minush2, 1) + "m;");
                    alertStr = "前后视距差d=" + MathTools.SimplifyRoundStr(dist_h1minush2, 1) + "m＞" + MathTools.RoundStr(vr, 1, false) + "m;";
                    str2.Add(OtherTools.AlertStr(alertStr));
                }
                //累计视距差∑d=2.1m≤±3.0m；
                if (station.id == 1) station.sumOfVr = dist_h1minush2;
                else station.sumOfVr = dist_h1minush2 + stations[station.id - 2].sumOfVr;
                double sumOfDist_h1minush2 = station.sumOfVr;

                if (Math.Abs(sumOfDist_h1minush2) <= svr)
                {
                    str1 += "∑d=" + MathTools.SimplifyRoundStr(sumOfDist_h1minush2, 1) + "m;";
                    str2.Add("累计视距差∑d=" + MathTools.SimplifyRoundStr(sumOfDist_h1minush2, 1) + "m≤" + MathTools.RoundStr(svr, 1, false) + "m;");
                }
                else
                {
                    b1 = false;
                    str1 += OtherTools.AlertStr("∑d=" + MathTools.SimplifyRoundStr(sumOfDist_h1minush2, 1) + "m;");
                    alertStr = "累计视距差∑d=" + MathTools.SimplifyRoundStr(sumOfDist_h1minush2, 1) + "m＞" + MathTools.RoundStr(svr, 1, false) + "m;";
                    str2.Add(OtherTools.AlertStr(alertStr));
                }
            }
            //数字型仪器
            //基、辅像，
            if (IsDigitalLevel)
            {
                //后：基（mm）
                double backDeltaR = MathTools.ConvertReading(ReadingUnit, station.backSight1 - station.backSight2);
                station.backKplusSight = backDeltaR;
                if (Math.Abs(backDeltaR) <= deltaR)
                {
                    str1 += "ΔR后=" + MathTools.SimplifyRoundStr(backDeltaR, 1) + "mm;";
                    str2.Add("基辅分划读数差ΔR(后视)=" + LevelStationInDegree.LineBreak + MathTools.SimplifyRoundStr(backDeltaR, 1) + "mm≤" + MathTools.RoundStr(deltaR, 1, false) + "mm;");
                }
                else
                {
                    b1 = false;
                    str1 += OtherTools.AlertStr("ΔR后=" + MathTools.SimplifyRoundStr(backDeltaR, 1) + "mm;");
                    tempstr = "基辅分划读数差ΔR(后视)=" + LevelStationInDegree.LineBreak + MathTools.SimplifyRoundStr(backDeltaR, 1) + "mm＞" + MathTools.RoundStr(deltaR, 1, false) + "mm;";
                    str2.Add(OtherTools.AlertStr(tempstr));
                }

                //前：基（mm）
                double foreDeltaR = MathTools.ConvertReading(ReadingUnit, station.foreSight1 - station.foreSight2);
                station.foreKplusSight = foreDeltaR;
                if (Math.Abs(foreDeltaR) <= deltaR)
                {
                    str1 += "ΔR前=" + MathTools.SimplifyRoundStr(foreDeltaR, 1) + "mm;";
                    str2.Add("基辅分划读数差ΔR(前视)=" + LevelStationInDegree.LineBreak + MathTools.SimplifyRoundStr(foreDeltaR, 1) + "mm≤" + MathTools.RoundStr(deltaR, 1, false) + "mm;");
                }
                else
                {
                    b1 = false;
                    str1 += OtherTools.AlertStr("ΔR前 = " + MathTools.SimplifyRoundStr(foreDeltaR, 1) + "mm;");
                    tempstr = "基辅分划读数差ΔR(前视)=" + LevelStationInDegree.LineBreak + MathTools.SimplifyRoundStr(foreDeltaR, 1) + "mm＞" + MathTools.RoundStr(deltaR, 1, false) + "mm;";
                    str2.Add(OtherTools.AlertStr(tempstr));
                }
            }
            //双标尺黑红面
            else
            {

                //黑红面读数差
                //后：黑-红（mm）
                double backDeltaR = MathTools.ConvertReading(ReadingUnit, station.backSight1 - station.backSight2);
                //前视+或 后视-K
                if (MathTools.IsNumberEven(station.id)) backDeltaR += ForeRuleK;
                else backDeltaR += BackRuleK;
                station.backKplusSight = backDeltaR;
                if (Math.Abs(backDeltaR) <= deltaR)
                {
                    str1 += "ΔR后=" + MathTools.SimplifyRoundStr(backDeltaR, 1) + "mm;";
                    str2.Add("黑红面读数差ΔR(后视)=" + LevelStationInDegree.LineBreak + "K + 黑-红=" + MathTools.SimplifyRoundStr(backDeltaR, 1) + "mm≤" + MathTools.RoundStr(deltaR, 1, false) + "mm;");
                }
                else
                {
                    b1 = false;
                    str1 += OtherTools.AlertStr("ΔR后=" + MathTools.SimplifyRoundStr(backDeltaR, 1) + "mm;");
                    tempstr = "黑红面读数差ΔR(后视)=" + LevelStationInDegree.LineBreak + "K + 黑-红=" + MathTools.SimplifyRoundStr(backDeltaR, 1) + "mm＞" + MathTools.RoundStr(deltaR, 1, false) + "mm;";
                    str2.Add(OtherTools.AlertStr(tempstr));
                }

                //前：黑-红（mm）
                double foreDeltaR = MathTools.ConvertReading(ReadingUnit, station.foreSight1 - station.foreSight2);
                //前视+或 后视-K
                if (MathTools.IsNumberEven(station.id)) foreDeltaR += BackRuleK;
                else foreDeltaR += ForeRuleK;
                station.foreKplusSight = foreDeltaR;
                if (Math.Abs(foreDeltaR) <= deltaR)
                {
                    str1 += "ΔR前=" + MathTools.SimplifyRoundStr(foreDeltaR, 1) + "mm;";
                    str2.Add("黑红面读数差ΔR(前视)=" + LevelStationInDegree.LineBreak + "K+黑-红=" + MathTools.SimplifyRoundStr(foreDeltaR, 1) + "mm≤" + MathTools.RoundStr(deltaR, 1, false) + "mm;");
                }
                else
                {
                    b1 = false;
                    str1 += OtherTools.AlertStr("ΔR前=" + MathTools.SimplifyRoundStr(foreDeltaR, 1) + "mm;");
                    tempstr = "黑红面读数差ΔR(前视)=" + LevelStationInDegree.LineBreak + "K+黑-红=" + MathTools.SimplifyRoundStr(foreDeltaR, 1) + "mm＞" + MathTools.RoundStr(deltaR, 1, false) + "mm;";
                    str2.Add(OtherTools.AlertStr(tempstr));
                }

            }

            //基、辅像，所测高差之差
            station.deltah1 = station.backSight1 - station.foreSight1;
            double diff1 = MathTools.ConvertReading(ReadingUnit, station.deltah1);
            string diffName = "基、辅分划所测高差的差";
            station.deltah2 = station.backSight2 - station.foreSight2;
            double diff2 = MathTools.ConvertReading(ReadingUnit, station.deltah2);
            //双标尺黑红面
            if (!IsDigitalLevel)
            {
                // Red-face height differences are offset by the difference between the two staff
                // constants, with a sign that flips each station. At station 1 with K values 4687
                // and 4787, the red difference reads 100 mm low and Pow(-1, 1) × (−100) adds the
                // 100 back. At even stations the sign reverses.
                diff2 += Math.Pow(-1, station.id) * (BackRuleK - ForeRuleK);
                diffName = "黑红面所测高差的差";
            }
            double diff1minus2 = diff1 - diff2;
            station.deltah1minush2 = diff1minus2;
            if (Math.Abs(diff1minus2) <= deltah)
            {
                str1 += "Δh=" + MathTools.SimplifyRoundStr(diff1minus2, 1) + "mm;";
                str2.Add(diffName + "Δh=" + LevelStationInDegree.LineBreak + MathTools.SimplifyRoundStr(diff1minus2, 1) + "mm≤" + MathTools.RoundStr(deltah, 1, false) + "mm;");
            }
            else
            {
                b1 = false;
                str1 += OtherTools.AlertStr("Δh=" + MathTools.SimplifyRoundStr(diff1minus2, 1) + "mm;");
                tempstr = diffName + "Δh=" + LevelStationInDegree.LineBreak + MathTools.SimplifyRoundStr(diff1minus2, 1) + "mm＞" + MathTools.RoundStr(deltah, 1, false) + "mm;";
                str2.Add(OtherTools.AlertStr(tempstr));
            }

            //平均高差
            station.averageH = (station.deltah1 + station.deltah2) / 2.0;
            //双标尺黑红面
            if (!IsDigitalLevel)
            {
                // For black/red staffs the same parity-signed constant offset is applied to the
                // red difference before averaging, converted into the reading unit.
                station.averageH = (station.deltah1 + station.deltah2 + Math.Pow(-1, station.id) * MathTools.ConvertToReadingUnit(ReadingUnit, BackRuleK - ForeRuleK)) / 2.0;
            }

            // The point this station starts from is the route's start point for the first station,
            // and the previous station's point otherwise.
            if (station.id == 1)
            {
                station.lastNumber = startPt.number;
            }
            else
            {
                station.lastNumber = stations[station.id - 2].number;
            }

            //计算时才调用此过程
            if (levelPoints != null)
            {
                measuredDiff += MathTools.ConvertReading(ReadingUnit, station.averageH);
                numberOfStations++;
                distanceOfLevelPt += station.distance / 1000;
                if (station.pointType == (int)LevelStationPtTypeInDegree.MiddlePoint || station.pointType == (int)LevelStationPtTypeInDegree.EndPoint)
                {
                    LevelPointInDegree p = new LevelPointInDegree(station.number, numberOfStations, distanceOfLevelPt, measuredDiff);
                    levelPoints.Add(p);
                    measuredDiff = 0;
                    numberOfStations = 0;
                    distanceOfLevelPt = 0;
                }
            }

            return b1;
        }

        /// <summary>
        /// Runs the whole route: reset tolerances and sums, mark segment ends, check every station
        /// in order, test the misclosure and total length, then adjust each level point. strs
        /// receives the report lines. isNeedToCreateRecord decides whether each station keeps its
        /// detailed check lines.
        /// </summary>
        public override void calculate(ref List<string> strs, bool isNeedToCreateRecord = false)
        {
            setInitialParas();

            clearCalculateData();

            // When no station is marked as a middle point, every station is made one, so each
            // station becomes its own segment.
            if (isAllPointsMiddlePt())
            {
                for (int i = 0; i < stationCount; i++)
                {
                    stations[i].pointType = (int)LevelStationPtTypeInDegree.MiddlePoint;
                }
            }
            // The last station always closes the route at the known end point. This throws if the
            // station list is empty.
            stations[stationCount - 1].pointType = (int)LevelStationPtTypeInDegree.EndPoint;
            stations[stationCount - 1].number = endPt.number;

            // The start point is index 0, so the adjustment loop can chain each height from the
            // one before it, starting at the known start height.
            levelPoints = new List<LevelPointInDegree>();
            levelPoints.Add(startPt);

            for (int i = 0; i < stationCount; i++)
            {

                string str1 = "";          //存输出段落
                if (isNeedToCreateRecord)
                {
                    stations[i].checkStr = new List<string>();       //存记录
                    checkStation(stations[i], ref str1, ref stations[i].checkStr);
                }
                else
                {
                    List<string> checkStr = new List<string>();      //存记录
                    checkStation(stations[i], ref str1, ref checkStr);
                }

                // The route total uses ConvertHeight, while the segment sums in checkStation use
                // ConvertReading in mm.
                sumDeltah += MathTools.ConvertHeight(ReadingUnit, stations[i].averageH);
                sumOfL += stations[i].distance / 1000;
            }

            // This sets f from the total length, so it must run before the misclosure comparisons
            // below.
            string s = calculateLimitf(sumOfL);

            // The misclosure in mm is observed minus known rise, plus preCorrection. For example,
            // sumDeltah 1.2345 with start height 10.000 and end height 11.232 gives (1.2345 −
            // 1.232) × 1000 = 2.5 mm. Over 0.36 km, f = 20√0.36 = 12 mm, so this passes.
            calculatedf = (sumDeltah - endPt.height + startPt.height) * 1000 + preCorrection;

            if (Type == 1)
            {
                strs.Add("路线名：四等往返水准路线");
                if (IsStationNumsAdjust)
                    strs.Add("平差方式：根据测站数进行平差");
                else
                    strs.Add("平差方式：根据距离进行平差");
                string tempstr = "往返高差不符值f=" + MathTools.RoundStr(calculatedf, 1, true) + "mm";
                if (Math.Abs(calculatedf) <= f)
                {
                    tempstr += "≤[f]" + LevelStationInDegree.LineBreak + "=" + s + "=±" + MathTools.RoundStr(f, 1, false) + "mm";
                }
                else
                {
                    tempstr += "＞[f]" + LevelStationInDegree.LineBreak + "=" + s + "=±" + MathTools.RoundStr(f, 1, false) + "mm";
                    tempstr = OtherTools.AlertStr(tempstr);
                }
                strs.Add(tempstr);
            }
            else
            {
                strs.Add("路线名：四等附合水准路线");

                if (IsStationNumsAdjust)
                    strs.Add("平差方式：根据测站数进行平差");
                else
                    strs.Add("平差方式：根据距离进行平差");

                string tempstr = "闭合差f=" + MathTools.RoundStr(calculatedf, 1, true) + "mm";
                if (Math.Abs(calculatedf) <= f)
                {
                    tempstr += "≤[f]" + LevelStationInDegree.LineBreak + "=" + s + "=±" + MathTools.RoundStr(f, 1, false) + "mm";
                }
                else
                {
                    tempstr += "＞[f]" + LevelStationInDegree.LineBreak + "=" + s + "=±" + MathTools.RoundStr(f, 1, false) + "mm";
                    tempstr = OtherTools.AlertStr(tempstr);
                }
                strs.Add(tempstr);
            }
            //路线总长L=0.36km≤[L]=100km;
            string lengthStr = "路线总长L=" + MathTools.RoundStr(sumOfL, 2, false) + "km";
            // The total route length is checked against the L set in setInitialParas.
            if (sumOfL <= L)
            {
                lengthStr += "≤[L]=" + MathTools.RoundStr(L, 1, true) + "km";
            }
            else
            {
                lengthStr += "＞[L]=" + MathTools.RoundStr(L, 1, true) + "km";
                lengthStr = OtherTools.AlertStr(lengthStr);
            }
            strs.Add(lengthStr);

            // Each segment gets minus the misclosure, in proportion to its stations or its
            // distance. With calculatedf = 6 mm over 12 stations, a 4-station segment gets −2 mm.
            // In distance mode, a 0.1 km segment out of 0.3 km also gets −2 mm. Heights then add
            // the corrected mm difference divided by 1000.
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
                levelPoints[i].height = levelPoints[i - 1].height + levelPoints[i].correctedDifference / 1000.0;

            }




        }

        /// <summary>
        /// 判断所有点是否为中间点
        /// </summary>
        /// <returns></returns>
        public bool isAllPointsMiddlePt()
        {
            // This returns false as soon as any station is a middle point. So true means no
            // station is one, which includes an empty list.
            for (int i = 0; i < stationCount; i++)
            {
                if (stations[i].pointType == (int)LevelStationPtTypeInDegree.MiddlePoint) return false;
            }
            return true;
        }

        /// <summary>
        /// Sets the allowed misclosure f in mm from the length in km and returns the formula text
        /// for the report. Type 1 uses 20√L. Type 2 uses 20√L on flat ground and 25√L otherwise:
        /// 0.36 km gives 12 mm or 15 mm. Any other Type keeps the previous f and returns an empty
        /// string.
        /// </summary>
        public override string calculateLimitf(double length)
        {
            string s = "";
            //往返
            if (Type == 1)
            {
                s = "±20√L";
                f = 20 * Math.Sqrt(length);
            }
            //附合
            else if (Type == 2)
            {
                if (Landforms == 1)
                {
                    s = "±20√L";
                    f = 20 * Math.Sqrt(length);
                }
                else
                {
                    s = "±25√L";
                    f = 25 * Math.Sqrt(length);
                }
            }

            f += MathTools.Infinitesimal;
            return s;
        }

        /// <summary>
        /// Writes the layout the string constructor reads: a prefix with preCorrection, the start
        /// and end points as "number;height", then the settings in the same field order, then '/'
        /// and each station's own output.
        /// </summary>
        public override string outputStrs()
        {
            StringBuilder strs = new StringBuilder();
            if (IsDigitalLevel) strs.Append("SVM_b：");
            else strs.Append("SVM_B：");
            strs.Append(preCorrection.ToString() + "|");
            strs.Append(startPt.number + ";" + startPt.height.ToString() + "|" + endPt.number + ";" + endPt.height.ToString() + "|");
            strs.Append(IsRecordMode.ToString() + "|");
            strs.Append(IsCheckAndAlert.ToString() + "|");
            strs.Append(Type.ToString() + "|");
            strs.Append(IsStationNumsAdjust.ToString() + "|");
            strs.Append(LevelType.ToString() + "|");
            strs.Append(BackRuleK.ToString() + "|");
            strs.Append(ForeRuleK.ToString() + "|");
            strs.Append(IsOpticalMicrometer.ToString() + "|");
            strs.Append(Landforms.ToString() + "|");
            strs.Append(ReadingUnit.ToString() + "|");
            strs.Append(DigitalRepeatTimes.ToString() + "|");
            strs.Append(isCaluclateMode.ToString() + "|");
            strs.Append(MathTools.RoundingType.ToString() + "/");
            foreach (LevelStationInDegree station in stations)
            {
                strs.Append(station.output());
            }
            return strs.ToString();
        }

        /// <summary>
        /// Row 0 holds the column codes and each later row holds one station. For digital levels
        /// the first two columns repeat once per reading: DigitalRepeatTimes = 2 gives
        /// "(1-1)|(1-2)|(2-1)|(2-2)|" before the fixed columns.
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
                for (int i = 1; i < DigitalRepeatTimes; i++)
                {
                    strs[0] += "(1-" + (i + 1).ToString() + ")|";
                }
                if (DigitalRepeatTimes > 1)
                    strs[0] += "(2-1)|";
                else
                    strs[0] += "(1)|";
                for (int i = 1; i < DigitalRepeatTimes; i++)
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
        /// One "number;corrected difference;height" row per level point. The start row has no
        /// difference. The last row prints the known end height rather than the computed one. It
        /// needs levelPoints from calculate.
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
        /// Like the height table, but each row also has the station count, distance, measured
        /// difference and correction. An extra ∑ row totals stations, km, the observed rise in mm,
        /// the total correction (−calculatedf) and the summed corrected differences.
        /// </summary>
        public override string[] ConsoleDetailedAdjustmentTable()
        {
            double sumC = 0;
            string[] strs = new string[levelPtsCount+1];
            strs[0] = levelPoints[0].number + ";;;;;;" + startPt.height.ToString();
            for (int i = 1; i < levelPtsCount; i++)
            {
                strs[i] = levelPoints[i].number + ";";
                strs[i] += levelPoints[i].numberOfLevelStations.ToString() + ";";
                strs[i] += MathTools.RoundStr(levelPoints[i].distance,3, false) + ";";
                strs[i] += MathTools.RoundStr(levelPoints[i].measuredDifference, 1, false) + ";";
                strs[i] += MathTools.RoundStr(levelPoints[i].correction, 2, false) + ";";
                strs[i] += MathTools.RoundStr(levelPoints[i].correctedDifference, 1, false) + ";";
                if (i == levelPtsCount - 1)
                    strs[i] += endPt.height.ToString();
                else
                    strs[i] += MathTools.RoundStr(levelPoints[i].height, 3, false);
                sumC += levelPoints[i].correctedDifference;
            }
            strs[levelPtsCount] = "∑;"+ stationCount.ToString() + ";" + MathTools.RoundStr(sumOfL,2, false) + ";" + MathTools.RoundStr(sumDeltah*1000,1, false) + ";"+ MathTools.RoundStr(-calculatedf, 1, false) + ";" + MathTools.RoundStr(sumC,1,true)+";";
            return strs;
        }
        public override double getPreCorrection()
        {
            return preCorrection;
        }

        /// <summary>
        /// 获取水准路线中某个测站点的字符串，用于矩阵显示
        /// </summary>
        /// <param name="stationNo"></param>
        /// <returns></returns>
        public override string getStationStr(int stationNo,out float spacing)
        {
            // stationNo starts at 1. The label runs from the start point for the first station and
            // to the end point for the last; otherwise it runs from the previous station's point
            // to this one.
            string str = "<size=15>" + stations[stationNo - 1].ToString() + "</size>\n";
            string from = "";
            string to = "";
            if (stationNo == 1)
            {
                from = startPt.number;
                to = stations[stationNo - 1].number;
            }
            else if (stationNo == stationCount)
            {
                from = stations[stationNo - 2].number;
                to = endPt.number;
            }
            else
            {
                from = stations[stationNo - 2].number;
                to = stations[stationNo - 1].number;
            }

            // Longer names wrap. Over 10 characters puts the arrow on its own line, 7–10 breaks
            // after the arrow, and up to 6 stays on one line with wider spacing: "BM1" and "TP2"
            // make 6.
            if (from.Length + to.Length > 6)
            {
                if (from.Length + to.Length > 10)
                {
                    str += from + "\n→\n" + to;
                    spacing = 1.0f;
                }
                else
                {
                    str += from + "→\n" + to;
                    spacing = 1.0f;
                }
            }
            else
            {
                str += from + "→" + to;
                spacing = 1.5f;
            }
            return str;
        }

        /// <summary>
        /// 往返测路线中增加测站(总是在终点测站前面插入)
        /// </summary>
        /// <param name="station"></param>
        /// <param name="station2"></param>
        public override void addNewStation(LevelStationInDegree station, LevelStationInDegree station2 = null)
        {
            // The new station goes before the last one, so the end-point station stays last. Ids
            // are renumbered: with 5 stations, the count becomes 6, the new station takes id 5 and
            // the old last station takes id 6.
            stations.Insert(stationCount-1, station);
            station.id = stationCount - 1;
            stations[stationCount - 1].id = stationCount;
        }

        /// <summary>
        /// 往返测路线中删除测站,测站id从1开始
        /// </summary>
        /// <param name="id"></param>
        public override void removeStation(int id)
        {
            // Every following station's id is decremented, so ids stay equal to position + 1,
            // which checkStation relies on.
            stations.RemoveAt(id - 1);
            for (int i = id - 1; i < stationCount; i++)
            {
                stations[i].id--;
            }
        }

        /// <summary>
        /// In a round-trip route (Type 1) the start and end are the same point, so both names
        /// change together.
        /// </summary>
        public override void modifyEndPtNumber(string number)
        {
            if (Type == 1)
            {
                startPt.number = number;
                endPt.number = number;
            }
            else endPt.number = number;
        }
        #endregion
    }
}
