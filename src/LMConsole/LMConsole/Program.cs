/*
 * Runs a levelling job from the file named by the first argument. Text that does not start with
 * "SVM_" is read as a route file, adjusted, and printed as id;height lines. Otherwise a record
 * object is chosen by the letter after the prefix, and the remaining arguments are applied as
 * name/value edit pairs in the order given. The stations, calculation lines, per-station checks
 * and three tables are then printed from that same record.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Algorithm
{
    /// <summary>
    /// 控制台程序：读取水准记录或路线文件，编辑、保存、计算并输出
    /// </summary>
    class Program
    {
        const string Usage = "LMConsole FILE [add STATION] [remove ID] [end NUMBER] [save OUT] ...";

        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine(Usage);
                return 1;
            }
            // Trim lets a file with leading blank space still match the prefix, and drops a
            // trailing newline so the route parser gets no empty last line.
            string str = File.ReadAllText(args[0]).Trim();
            if (!str.StartsWith("SVM_"))
            {
                calculateRoute(str);
                return 0;
            }

            LevelCalculationInDegree record = createRecord(str);
            if (record == null)
            {
                Console.WriteLine("不支持的记录类型：" + str.Substring(0, Math.Min(5, str.Length)));
                return 1;
            }

            //编辑命令，按给出的顺序执行
            for (int i = 1; i < args.Length; i += 2)
            {
                // Commands come in pairs from index 1, so a name with no value stops with exit
                // code 1. Edits and saves already done by earlier pairs are not undone.
                if (i + 1 >= args.Length)
                {
                    Console.WriteLine(Usage);
                    return 1;
                }
                string value = args[i + 1];
                switch (args[i])
                {
                    case "add":
                        // "add A/B" passes two new stations and "add A" passes null as the second.
                        // Empty pieces are dropped, so "A//B" still gives two.
                        string[] parts = value.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                        LevelStationInDegree station2 = parts.Length > 1 ? new LevelStationInDegree(0, parts[1]) : null;
                        record.addNewStation(new LevelStationInDegree(0, parts[0]), station2);
                        break;
                    case "remove":
                        // int.Parse throws on a non-numeric id, which ends the program.
                        record.removeStation(int.Parse(value));
                        break;
                    case "end":
                        record.modifyEndPtNumber(value);
                        break;
                    case "save":
                        // Writes the record as it stands at this point, so "remove 3 save out.txt"
                        // saves the state after the removal.
                        File.WriteAllText(value, record.outputStrs());
                        break;
                    default:
                        Console.WriteLine(Usage);
                        return 1;
                }
            }

            //测站列表须在计算前输出，双转点类的计算会重排测站
            Console.WriteLine("== 测站 ==");
            int stationCount = record.getStations().Count;
            // Station indexes here run from 1 to Count inclusive. The spacing output is not used.
            for (int i = 1; i <= stationCount; i++)
            {
                float spacing;
                Console.WriteLine(record.getStationStr(i, out spacing));
            }

            List<string> strs = new List<string>();
            // The result lines are collected into strs, which is passed by ref.
            record.calculate(ref strs, true);
            Console.WriteLine("== 计算结果 ==");
            printLines(strs);

            Console.WriteLine("== 测站检核 ==");
            foreach (LevelStationInDegree station in record.getStations())
            {
                Console.WriteLine(station.ToString() + ":");
                printLines(station.checkStr);
            }

            Console.WriteLine("== 观测记录 ==");
            printLines(record.ConsoleObservationRecord());
            Console.WriteLine("== 高程表 ==");
            printLines(record.ConsoleHeightTable());
            Console.WriteLine("== 平差表 ==");
            printLines(record.ConsoleDetailedAdjustmentTable());
            return 0;
        }

        /// <summary>
        /// 根据"SVM_"后的字母创建对应等级的计算类
        /// </summary>
        internal static LevelCalculationInDegree createRecord(string str)
        {
            // Text shorter than five characters falls to the default and gives null. 'O' and 'D'
            // match only in upper case, so "SVM_o" is unsupported while "SVM_b" maps like "SVM_B".
            switch (str.Length > 4 ? str[4] : ' ')
            {
                case 'F':
                case 'f':
                    return new FirstLevelCalculation(str);
                case 'S':
                case 's':
                    return new SecondLevelCalculation(str);
                case 'O':
                case 'D':
                    return new ThirdLevelCalculation(str);
                case 'A':
                case 'a':
                    return new ThirdLevelDoubleCalculation(str);
                case 'B':
                case 'b':
                    return new ForthLevelCalculation(str);
                case 'C':
                case 'c':
                    return new ForthLevelDoubleCalculation(str);
                default:
                    return null;
            }
        }

        /// <summary>
        /// 路线文件：首行"类型|是否按距离平差"，其后每行"点号|后视读数|前视读数|高程|距离"
        /// </summary>
        static void calculateRoute(string str)
        {
            // Lines are split on '\n' alone. Any '\r' is removed by the per-line Trim.
            string[] lines = str.Split('\n');
            string[] head = lines[0].Trim().Split('|');
            // Enum.Parse here is case-sensitive, so the type text must match a member name
            // exactly.
            LevelRouteType type = (LevelRouteType)Enum.Parse(typeof(LevelRouteType), head[0]);
            bool isDistance = bool.Parse(head[1]);

            // Has one slot for each line after the header, in file order.
            LevelPoint[] points = new LevelPoint[lines.Length - 1];
            for (int i = 1; i < lines.Length; i++)
            {
                string[] fields = lines[i].Trim().Split('|');
                LevelPoint point = new LevelPoint(readSights(fields[1]), readSights(fields[2]), fields[0]);
                // If height or distance fails to parse, TryParse leaves it at 0.
                double.TryParse(fields[3], out point.height);
                double.TryParse(fields[4], out point.distance);
                points[i - 1] = point;
            }

            new LevelCalculation(type, points, isDistance).calculate();
            foreach (LevelPoint point in points)
            {
                Console.WriteLine(point.id + ";" + MathTools.RoundStr(point.height, 3));
            }
        }

        /// <summary>
        /// 读数(mm)以";"分隔，空则为null
        /// </summary>
        static double[] readSights(string str)
        {
            // An empty field means no readings, for example "" gives null and "1.5;2" gives {1.5,
            // 2}.
            if (str.Length == 0)
                return null;
            return Array.ConvertAll(str.Split(';'), double.Parse);
        }

        static void printLines(IEnumerable<string> lines)
        {
            foreach (string line in lines)
            {
                Console.WriteLine(line);
            }
        }
    }
}
