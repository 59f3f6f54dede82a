/*
 * Runs the console program end to end: each test writes record or route text to a temporary
 * input.txt, calls Program.Main with that path followed by command words, and checks sections of
 * the captured console output. Each output section starts with a "== heading ==" line, and block
 * uses that line to cut out one section.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Algorithm.Tests
{
    /// <summary>
    /// 控制台程序：读取文件、编辑命令、保存与输出
    /// </summary>
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own folder.
        /// </summary>
        readonly string folder = Directory.CreateTempSubdirectory("lmconsole").FullName;

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Asserts that Main returns 0, then returns the output with CRLF turned into LF so
        /// expected strings can use \n on any platform.
        /// </summary>
        string run(string fileText, params string[] commands)
        {
            string file = Path.Combine(folder, "input.txt");
            File.WriteAllText(file, fileText);
            // Console.Out is process-wide, so the old writer is restored in finally even when Main
            // or the assertion throws.
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                Assert.Equal(0, Program.Main(new[] { file }.Concat(commands).ToArray()));
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString().Replace("\r\n", "\n");
        }

        /// <summary>
        /// For "== A ==\nx\n== B ==\ny\n", block(output, "A") gives "x\n"; the last section runs to
        /// the end of the output.
        /// </summary>
        static string block(string output, string heading)
        {
            string start = "== " + heading + " ==\n";
            string rest = output.Substring(output.IndexOf(start) + start.Length);
            int end = rest.IndexOf("== ");
            return end < 0 ? rest : rest.Substring(0, end);
        }

        [Fact]
        public void EndAndSave()
        {
            string saved = Path.Combine(folder, "saved.txt");
            // Rebuilding a record from the saved file shows the renamed end point and all five
            // stations were written.
            string output = run(Records.SecondOptical, "end", "BM9", "save", saved);

            Assert.Equal("BM1;;120.5\nP1;713.5;121.214\nBM9;4.1;121.21755\n", block(output, "高程表"));
            SecondLevelCalculation reloaded = new SecondLevelCalculation(File.ReadAllText(saved));
            Assert.Equal("BM9", reloaded.endPt.number);
            Assert.Equal(5, reloaded.stationCount);
        }

        [Fact]
        public void AddAndRemoveStations()
        {
            // After both adds and remove 2, stations are numbered 1 to 7 with no gap, and the
            // added TP5 and TP6 sit just ahead of the station closing on BM8.
            string output = run(Records.FourthOptical,
                "add", "1845|1372|1697|1217|||1609|1457|6396|6145|1|TP5",
                "add", "1845|1372|1697|1217|||1609|1457|6396|6145|1|TP6",
                "remove", "2");

            Assert.Equal("<size=15>1</size>\nBM7→TP1\n<size=15>2</size>\nTP1→P1\n<size=15>3</size>\nP1→TP3\n" +
                "<size=15>4</size>\nTP3→TP4\n<size=15>5</size>\nTP4→TP5\n<size=15>6</size>\nTP5→TP6\n" +
                "<size=15>7</size>\nTP6→BM8\n", block(output, "测站"));
            // Row 3 of the adjustment table is the ∑ row, whose second field is the station count.
            Assert.StartsWith("∑;7;", block(output, "平差表").Split('\n')[3]);
        }

        [Fact]
        public void AddAndRemoveStationPairsOnADoubleRoute()
        {
            // On a double route, add takes a right and a left station joined by '/', and remove 3
            // drops the third pair; the adjustment table runs the right route forward and then the
            // left route back to BM1.
            string output = run(Records.ThirdDoubleOptical,
                "add", "1700|1300|1253|843|||1500|1048|6187|5835|1|TR9/1703|1299|1302|902|||1501|1102|6187|5889|1|TL9",
                "remove", "3");

            Assert.Equal("<size=15>1右</size>\nBM1→TR1\n<size=15>1左</size>\nBM1→TL1\n" +
                "<size=15>2右</size>\nTR1→TR9\n<size=15>2左</size>\nTL1→TL9\n" +
                "<size=15>3右</size>\nTR9→BM2\n<size=15>3左</size>\nTL9→BM2\n", block(output, "测站"));
            string[] rows = block(output, "平差表").TrimEnd('\n').Split('\n');
            Assert.Equal(new[] { "BM1", "TR1", "TR9", "BM2", "TL9", "TL1", "BM1", "∑" }, rows.Select(r => r.Split(';')[0]));
            Assert.StartsWith("∑;6;", rows[7]);
        }

        /// <summary>
        /// 路线文件：附合(按测站数、按距离)、支线、闭合路线
        /// </summary>
        [Theory]
        [InlineData("Connexio|False", "100.31", "A;100.000\n1;100.302\n2;100.106\nB;100.310\n")]
        [InlineData("Connexio|True", "100.31", "A;100.000\n1;100.301\n2;100.105\nB;100.310\n")]
        [InlineData("Start|False", "", "A;100.000\n1;100.299\n2;100.100\nB;100.301\n")]
        [InlineData("Close|False", "100", "A;100.000\n1;100.199\n2;99.899\nB;100.000\n")]
        public void RouteFiles(string head, string lastHeight, string expected)
        {
            // The header gives the route type and an adjustment switch, and each point line holds
            // name, backsight pair, foresight pair, known height and distance. In the Start row,
            // A→1 is the mean of 1500−1200 and 1600−1302, which is 299 mm, giving 100.299. For
            // Connexio|False the end misses 100.310 by −9 mm, so each of the three stations gets
            // +3 mm.
            string route = head + "\n" +
                "A|1500;1600||100|80\n" +
                "1|1400;1501|1200;1302||100\n" +
                "2|1300;1402|1600;1699||120\n" +
                "B||1100;1200|" + lastHeight + "|\n";

            Assert.Equal(expected, run(route));
        }

        [Fact]
        public void RouteStationReadingDifferenceChecksBothSights()
        {
            // Both back readings differ by 2; the check passes at a foresight difference of 4 and
            // fails at 6.
            Assert.True(new LevelStation(new[] { 1400.0, 1402 }, new[] { 1200.0, 1204 }).isReadingDifferenceInRange());
            Assert.False(new LevelStation(new[] { 1400.0, 1402 }, new[] { 1200.0, 1206 }).isReadingDifferenceInRange());
        }
    }
}
