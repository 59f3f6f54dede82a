/*
 * Adjusts a leveling route. The constructor builds one station per consecutive pair of points and
 * sums their averaged height differences into hsum. calculate then derives the misclosure fh from
 * the route type, spreads the correction evenly or in proportion to station distance, and
 * propagates heights forward from the first point. Totals such as distance_sum accumulate in the
 * instance and are never reset, so calculate should run once per instance.
 */
using System;

namespace Algorithm
{
    /// <summary>
    /// 水准计算
    /// </summary>
    class LevelCalculation
    {
        LevelRouteType type;
        /// <summary>
        /// 水准点数组
        /// </summary>
        LevelPoint[] points;
        /// <summary>
        /// 测站数组
        /// </summary>
        LevelStation[] stations;
        /// <summary>
        /// 高差和 
        /// </summary>
        double hsum;
        /// <summary>
        /// 视距和
        /// </summary>
        double distance_sum;
        /// <summary>
        /// 高差闭合差
        /// </summary>
        double fh;

        /// <summary>
        /// When true, calculate weights each station's correction by its distance instead of
        /// sharing fh equally.
        /// </summary>
        bool isDistance = false;

        /// <summary>
        /// 水准计算
        /// </summary>
        /// <param name="type">路线类型</param>
        /// <param name="points">该路线的所有点(包括已知点)</param>
        public LevelCalculation(LevelRouteType type, LevelPoint[] points,bool isDistance=false)
        {
            this.type = type;
            this.points = points;
            this.isDistance = isDistance;
            int count = points.Length;
            // Each station joins point i to point i+1, so n points give n-1 stations. An empty
            // points array makes the size negative and the allocation throws.
            stations = new LevelStation[count - 1];
            for (int i = 0; i < count - 1; i++)
            {
                // A station pairs the back sights of point i with the fore sights of the next
                // point.
                stations[i] = new LevelStation(points[i].backSights, points[i + 1].foreSights);
                hsum += stations[i].averageDeltaH;
            }
        }

        public void setDistanceSum()
        {
            // Copies each starting point's distance onto its station. distance_sum is added to,
            // not reset, so a second call doubles it.
            int stationsCount = points.Length;
            for (int i = 0; i < stationsCount - 1; i++)
            {
                stations[i].distance = points[i].distance;
                distance_sum += stations[i].distance;
            }
        }

        /// <summary>
        /// 阈值(Allowable)
        /// </summary>
        public static double fh_allow = 50;
        /// <summary>
        /// 视距差阈值
        /// </summary>
        public static double RD_allow = 5;

        public void calculate()
        {
            #region Calculate fh&modifiedHeights
            if (type != LevelRouteType.Start)
            {
                // Resetting fh means any route type the switch does not list is corrected by zero.
                fh = 0;
                switch (type)
                {
                    case LevelRouteType.Close:
                    case LevelRouteType.ReturnBranch:
                        // A closed or return route should sum to zero, so the whole
                        // height-difference sum is the misclosure.
                        fh = hsum;
                        break;
                    case LevelRouteType.Connexio:
                        int count = points.Length;
                        // A connecting route should match the difference between its two end
                        // heights. For example, hsum 1.254 with end heights 10.000 and 11.250
                        // gives fh 0.004.
                        fh = hsum - (points[count - 1].height - points[0].height);
                        break;
                }

                if (isDistance)
                {
                    setDistanceSum();
                    int sc = stations.Length;
                    // Gives the correction per unit distance; subtracting delta times each
                    // station's distance makes the corrections total -fh.
                    double delta = fh / distance_sum;
                    for (int i=0;i<sc;i++)
                    {
                        stations[i].modifiedDeltaH = stations[i].averageDeltaH - delta* stations[i].distance;
                    }
                }
                else
                {
                    int sc = stations.Length;
                    // Shares fh equally: 0.004 over 4 stations subtracts 0.001 from each
                    // averageDeltaH.
                    double delta = fh / sc;
                    for (int i = 0; i < sc; i++)
                    {
                        stations[i].modifiedDeltaH = stations[i].averageDeltaH - delta;
                    }
                }

            }
            else
            {
                // A Start route has no check, so it only totals distances and leaves
                // modifiedDeltaH unset.
                setDistanceSum();
            }
            #endregion

            //高程表
            #region Calculate final height
            int c = points.Length;
            switch (type)
            {
                case LevelRouteType.Start:
                    for (int i = 1; i < c; i++)
                    {
                        // Start routes use the raw, uncorrected differences and fill every point
                        // after the first.
                        points[i].height = points[i - 1].height + stations[i - 1].averageDeltaH;
                    }
                    break;
                case LevelRouteType.Close:
                case LevelRouteType.Connexio:
                case LevelRouteType.ReturnBranch:
                    // Stopping before the last index keeps that point's given height, so only
                    // interior points receive adjusted heights.
                    for (int i = 1; i < c-1; i++)
                    {
                        points[i].height = points[i - 1].height + stations[i - 1].modifiedDeltaH;
                    }
                    break;
                default:
                    break;
            }
            #endregion
        }

        /// <summary>
        /// 检验闭合差是否小于阈值
        /// </summary>
        /// <returns></returns>
        bool isfhInRange()
        {
            // fh_allow is divided by 1000 before comparing, so the default 50 accepts |fh| up to
            // 0.05.
            if (Math.Abs(fh) <= fh_allow / 1000)
                return true;
            else
                return false;
        }



    }
}
