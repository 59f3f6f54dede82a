using System.Collections.Generic;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Algorithm.Tests
{
    /// <summary>
    /// 各等级水准记录的计算：闭合差、限差、高程表
    /// </summary>
    public class RecordTests
    {
        /// <summary>
        /// Returns the lines calculate appended, so callers can index them as described above.
        /// </summary>
        static List<string> calculate(LevelCalculationInDegree record)
        {
            List<string> strs = new List<string>();
            record.calculate(ref strs, true);
            return strs;
        }

        /// <summary>
        /// Height table rows are point name, height difference in mm and height.
        /// </summary>
        static void assertClosureAndHeights(LevelCalculationInDegree record, string closure, params string[] heights)
        {
            List<string> strs = calculate(record);
            Assert.Equal(closure, strs[2]);
            Assert.Equal(heights, record.ConsoleHeightTable());
        }

        [Fact]
        public void FirstOrder()
        {
            // The limit ±4√L with L = 0.24 km is 4 × 0.49 ≈ 1.96, shown as 2.0 mm.
            assertClosureAndHeights(new FirstLevelCalculation(Records.FirstOptical),
                "闭合差f=0.6mm≤[f]\n=±4√L=±2.0mm",
                "BM1;;50", "P1;595.5;50.595", "BM2;-410.6;50.18484");
        }

        [Fact]
        public void SecondOrder()
        {
            assertClosureAndHeights(new SecondLevelCalculation(Records.SecondOptical),
                "闭合差f=2mm≤[f]\n=±4√L=±2.6mm",
                "BM1;;120.5", "P1;713.5;121.214", "BM2;4.1;121.21755");
        }

        [Fact]
        public void ThirdOrder()
        {
            assertClosureAndHeights(new ThirdLevelCalculation(Records.ThirdOptical),
                "闭合差f=5mm≤[f]\n=±12√L=±8.9mm",
                "BMA;;50", "P1;-224.5;49.776", "BMB;279.5;50.055");
        }

        [Fact]
        public void ThirdOrderDoubleTurningPoint()
        {
            // Double routes report the difference between outbound and return height sums, and the
            // heights come back to the starting benchmark.
            assertClosureAndHeights(new ThirdLevelDoubleCalculation(Records.ThirdDoubleOptical),
                "往返高差不符值f=-1mm≤[f]\n=±8√L=±5.6mm",
                "BM1;;100", "TR1;452.2;100.452", "TR2;-264.8;100.187", "BM2;343.2;100.531",
                "TL2;-289.8;100.241", "TL1;157.7;100.398", "BM1;-398.3;100");
        }

        [Fact]
        public void FourthOrder()
        {
            assertClosureAndHeights(new ForthLevelCalculation(Records.FourthOptical),
                "闭合差f=9mm≤[f]\n=±20√L=±18.4mm",
                "BM7;;120", "P1;-142.0;119.858", "BM8;714.0;120.572");
        }

        [Fact]
        public void FourthOrderDoubleTurningPoint()
        {
            assertClosureAndHeights(new ForthLevelDoubleCalculation(Records.FourthDoubleOptical),
                "往返高差不符值f=-3mm≤[f]\n=±14√L=±10.1mm",
                "BM1;;50", "TR1;1234.3;51.234", "BM2;666.8;51.901", "TL1;-599.8;51.301", "BM1;-1301.3;50");
        }

        /// <summary>
        /// 电子水准仪记录：视距取自重复测量的平均值，读数不加尺常数；平差表含各段距离
        /// </summary>
        [Theory]
        [InlineData(Records.FirstDigital, "闭合差f=0.6mm≤[f]\n=±4√L=±2.0mm",
            "BM1;;;;;;50|P1;3;0.148;595.9;-0.36;595.5;50.595|BM2;2;0.097;-410.4;-0.24;-410.6;50.18484|∑;5;0.24;185.44;-0.6;184.8;")]
        [InlineData(Records.SecondDigital, "闭合差f=2mm≤[f]\n=±4√L=±2.6mm",
            "BM1;;;;;;120.5|P1;3;0.253;714.4;-1.20;713.2;121.213|BM2;2;0.176;4.9;-0.80;4.1;121.21726|∑;5;0.43;719.27;-2.0;717.3;")]
        [InlineData(Records.ThirdDigital, "闭合差f=4mm≤[f]\n=±12√L=±8.9mm",
            "BMA;;;;;;50|P1;3;0.323;-221.5;-2.39;-223.9;49.776|BMB;2;0.230;280.5;-1.59;278.9;50.055|∑;5;0.55;59.0;-4.0;55;")]
        [InlineData(Records.ThirdDoubleDigital, "往返高差不符值f=-0.3mm≤[f]\n=±8√L=±5.0mm",
            "BM1;;;;;;20|TR1;1;0.090;812.3;0.07;812.4;20.812|BM2;1;0.101;520.9;0.07;521.0;21.333|TL1;1;0.102;-573.7;0.07;-573.6;20.760|BM1;1;0.091;-759.8;0.07;-759.7;20|∑;4;0.38;-0.3;0.3;-0;")]
        [InlineData(Records.FourthDigital, "闭合差f=8.6mm≤[f]\n=±20√L=±17.3mm",
            "BM7;;;;;;120|P1;3;0.506;-136.3;-5.14;-141.5;119.859|BM8;2;0.243;564.9;-3.43;561.5;120.42|∑;5;0.75;428.6;-8.6;420;")]
        [InlineData(Records.FourthDoubleDigital, "往返高差不符值f=-1.4mm≤[f]\n=±14√L=±13.1mm",
            "BM1;;;;;;10|TR1;1;0.159;520.5;0.23;520.8;10.521|TR2;1;0.151;583.9;0.23;584.1;11.105|BM2;1;0.129;-224.3;0.23;-224.1;10.881|TL2;1;0.130;140.6;0.23;140.8;11.022|TL1;1;0.150;-421.7;0.23;-421.4;10.600|BM1;1;0.162;-600.5;0.23;-600.3;10|∑;6;0.88;-1.4;1.4;-0;")]
        public void DigitalLevelRecords(string str, string closure, string adjustment)
        {
            // createRecord picks the calculation class from the text. Each '|' piece of adjustment
            // is one expected row: name; stations; distance km; raw difference; correction;
            // adjusted difference; height. In FirstDigital the −0.6 mm closure is split by station
            // count, −0.12 per station, so the 3-station and 2-station rows get −0.36 and −0.24.
            LevelCalculationInDegree record = Program.createRecord(str);
            Assert.True(record.getIsDigitalLevel());
            Assert.Equal(closure, calculate(record)[2]);
            Assert.Equal(adjustment.Split('|'), record.ConsoleDetailedAdjustmentTable());
        }

        [Fact]
        public void OnlyTheCheckPastItsLimitIsAlerted()
        {
            //第1站后视距 105.2m、前视距 103.0m，视距差仍为 2.2m
            ForthLevelCalculation record = new ForthLevelCalculation(Records.FourthOptical.Replace("2131|1279|1027|197", "2131|1079|1227|197"));
            calculate(record);

            // Only lines wrapped in the red color tag count as alerts.
            List<string> alerted = record.stations.SelectMany(s => s.checkStr).Where(s => s.Contains("<color=#ff0000ff>")).ToList();
            Assert.Equal(new[] { "<color=#ff0000ff>视线长度l=105.2m＞100m;</color>" }, alerted);
            // The distance-difference line is present without the red tag, so only the sight
            // length past 100 m is flagged.
            Assert.Contains("前后视距差d=2.2m≤3.0m;", record.stations[0].checkStr);
        }

        [Fact]
        public void ClosurePastItsLimitIsAlerted()
        {
            //附加改正数 3mm 使闭合差超过 ±4√L
            List<string> strs = calculate(new FirstLevelCalculation(Records.FirstOptical.Replace("SVM_f：0|", "SVM_f：3|")));
            Assert.Equal("<color=#ff0000ff>闭合差f=3.6mm＞[f]\n=±4√L=±2.0mm</color>", strs[2]);
            // The length line still uses ≤, so one failure does not mark the other checks.
            Assert.Equal("路线总长L=0.24km≤[L]=1600km", strs[3]);
        }

        [Fact]
        public void AdjustmentByDistance()
        {
            SecondLevelCalculation record = new SecondLevelCalculation(Records.SecondOptical.Replace("|2|True|1|4687", "|2|False|1|4687"));
            List<string> strs = calculate(record);

            Assert.Equal("平差方式：根据距离进行平差", strs[1]);
            // The −2.0 mm closure is split by segment length: 0.253 and 0.176 km give −1.18 and
            // −0.82.
            Assert.Equal(new[] {
                "BM1;;;;;;120.5",
                "P1;3;0.253;714.7;-1.18;713.5;121.214",
                "BM2;2;0.176;4.9;-0.82;4.0;121.21755",
                "∑;5;0.43;719.55;-2.0;717.6;" }, record.ConsoleDetailedAdjustmentTable());
        }

        /// <summary>
        /// 第1站视距差(或视线高度)超限，其后各项合格：该站仍判为超限
        /// </summary>
        [Theory]
        [InlineData(Records.FirstDigital, "24312;24318", "28312;28318")]
        [InlineData(Records.FirstOptical, "1505.72|1265.72", "1525.72|1245.72")]
        [InlineData(Records.FirstOptical, "1505.72|1265.72|1241.46|998.46|||1385.42|1120.36|4400.97", "480|240|1241.46|998.46|||360|1120.36|3375.55")]
        [InlineData(Records.SecondDigital, "42010;42030", "46010;46030")]
        [InlineData(Records.SecondOptical, "1734.2|1314.2", "1754.2|1294.2")]
        public void AStationPastALimitFailsItsCheck(string str, string readings, string pastTheLimit)
        {
            // setInitialParas loads the limits before checkStation is called on its own.
            LevelCalculationInDegree record = Program.createRecord(str.Replace(readings, pastTheLimit));
            record.setInitialParas();
            string str1 = "";
            List<string> str2 = new List<string>();

            Assert.False(record.checkStation(record.getStations()[0], ref str1, ref str2));
            //只有一项超限(视距差超限时累计视距差亦超限)
            Assert.Single(str2, s => s.Contains("<color=#ff0000ff>") && !s.Contains("∑d"));
        }

        /// <summary>
        /// 推算数据模式下测站距离由宿主程序给出，按距离平差仍按各段距离分配闭合差
        /// </summary>
        [Theory]
        [InlineData(Records.FirstOptical)]
        [InlineData(Records.SecondOptical)]
        [InlineData(Records.ThirdOptical)]
        [InlineData(Records.ThirdDoubleOptical)]
        [InlineData(Records.FourthOptical)]
        [InlineData(Records.FourthDoubleOptical)]
        public void AdjustmentByDistanceInCalculationMode(string str)
        {
            string[] header = str.Split('/')[0].Split('|');
            // Substring keeps the leading '/', so joining header and stations restores the
            // separator.
            string stations = str.Substring(str.IndexOf('/'));
            // Header field 6 set to False selects adjustment by distance in both records.
            header[6] = "False";
            LevelCalculationInDegree measured = Program.createRecord(string.Join("|", header) + stations);
            calculate(measured);
            string[] expected = measured.ConsoleDetailedAdjustmentTable();

            // Field 14 turns on calculation mode, in which station distances are not derived from
            // readings. They are copied by station id from the measured record, so both tables
            // should match.
            header[14] = "True";
            LevelCalculationInDegree calculated = Program.createRecord(string.Join("|", header) + stations);
            foreach (LevelStationInDegree station in calculated.getStations())
            {
                station.distance = measured.getStations().Single(s => s.id == station.id).distance;
            }
            calculate(calculated);
            Assert.Equal(expected, calculated.ConsoleDetailedAdjustmentTable());
        }

        /// <summary>
        /// 再次计算时限差按当时的设置重新取值
        /// </summary>
        [Fact]
        public void LimitsFollowTheSettingsOfEachCalculation()
        {
            // Each setInitialParas call reads the static switches again, so the second call picks
            // up the new rule.
            SecondLevelCalculation second = new SecondLevelCalculation(Records.SecondOptical);
            second.setInitialParas();
            SecondLevelCalculation.Is1CmRule = true;
            second.setInitialParas();
            Assert.Equal(3 + MathTools.Infinitesimal, second.deltar);

            ThirdLevelDoubleCalculation third = new ThirdLevelDoubleCalculation(Records.ThirdDoubleOptical);
            third.setInitialParas();
            // The static switch keeps its new value after this test, which is another reason tests
            // in this assembly run one at a time.
            ThirdLevelDoubleCalculation.IsOpticalMicrometer = false;
            third.setInitialParas();
            Assert.Equal(2 + MathTools.Infinitesimal, third.deltaR);

            FirstLevelCalculation first = new FirstLevelCalculation(Records.FirstOptical);
            first.setInitialParas();
            // Calling twice with unchanged settings leaves maxH the same, so repeated calls do not
            // pile up.
            first.setInitialParas();
            Assert.Equal(2.8 + MathTools.Infinitesimal, first.maxH);
        }

        /// <summary>
        /// 左路线中间的水准点在倒序后仍落在该点上
        /// </summary>
        [Fact]
        public void DoubleTurningPointBenchmarkInTheMiddleOfTheLeftRoute()
        {
            // The left route is listed in reverse, so BM3 in its middle appears on two rows. The
            // closure of 2.0 mm over 6 stations is −0.333 per station, which gives −0.67 for each
            // two-station row.
            string[] expected = {
                "BM1;;;;;;100",
                "BM3;2;0.158;187.0;-0.67;186.3;100.186",
                "BM3;2;0.167;2.0;-0.67;1.3;100.188",
                "BM1;2;0.159;-187.0;-0.67;-187.7;100",
                "∑;6;0.48;2.0;-2.0;0;" };

            LevelCalculationInDegree third = new ThirdLevelDoubleCalculation(Records.ThirdDoubleMiddleBenchmark);
            calculate(third);
            Assert.Equal(expected, third.ConsoleDetailedAdjustmentTable());

            // The fourth-grade double class must give the same table from the same record.
            LevelCalculationInDegree fourth = new ForthLevelDoubleCalculation(Records.ThirdDoubleMiddleBenchmark);
            calculate(fourth);
            Assert.Equal(expected, fourth.ConsoleDetailedAdjustmentTable());
        }

        /// <summary>
        /// outputStrs() 写出的记录按其字母重新读入后不变
        /// </summary>
        [Theory]
        [InlineData(Records.FirstOptical)]
        [InlineData(Records.FirstDigital)]
        [InlineData(Records.SecondOptical)]
        [InlineData(Records.SecondDigital)]
        [InlineData(Records.ThirdOptical)]
        [InlineData(Records.ThirdDigital)]
        [InlineData(Records.ThirdDoubleOptical)]
        [InlineData(Records.ThirdDoubleDigital)]
        [InlineData(Records.FourthOptical)]
        [InlineData(Records.FourthDigital)]
        [InlineData(Records.FourthDoubleOptical)]
        [InlineData(Records.FourthDoubleDigital)]
        public void OutputStrsReloadsToTheSameRecord(string str)
        {
            LevelCalculationInDegree record = Program.createRecord(str);
            // The test compares saved text with re-saved text rather than with the input, so
            // formatting that changes on the first write does not fail it.
            string saved = record.outputStrs();
            LevelCalculationInDegree reloaded = Program.createRecord(saved);

            // The reloaded text must select the same calculation class.
            Assert.IsType(record.GetType(), reloaded);
            Assert.Equal(saved, reloaded.outputStrs());
        }
    }
}
