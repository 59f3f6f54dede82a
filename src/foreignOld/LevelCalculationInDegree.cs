/*
 * Internal abstract base for levelling calculations in which every member is virtual with a
 * neutral default: false flags, null lists, strings and arrays, and zero pre-correction. A
 * subclass overrides only what its mode needs, and callers receive these defaults for the rest.
 */
namespace Algorithm
{
    using System.Collections.Generic;

    abstract class LevelCalculationInDegree
    {
        public virtual bool getIsDigitalLevel()
        {
            return false;
        }

        public virtual bool getIsCaluclateMode()
        {
            return false;
        }

        public virtual bool getIsCheckAndAlert()
        {
            return false;
        }

        public virtual List<LevelStationInDegree> getStations()
        {
            return null;
        }

        public virtual double getPreCorrection()
        {
            return 0.0;
        }

        /// <summary>
        /// By default this returns an empty string, not null, for any length.
        /// </summary>
        public virtual string calculateLimitf(double length)
        {
            return "";
        }

        public virtual bool checkStation(LevelStationInDegree station, ref string str1, ref List<string> str2)
        {
            return false;
        }

        public virtual void setInitialParas()
        {
        }

        public virtual void calculate(ref List<string> str, bool isNeedToCreateRecord = false)
        {
        }

        public virtual string outputStrs()
        {
            return null;
        }

        public virtual string[] ConsoleObservationRecord()
        {
            return null;
        }

        public virtual string[] ConsoleHeightTable()
        {
            return null;
        }

        public virtual string[] ConsoleDetailedAdjustmentTable()
        {
            return null;
        }

        /// <summary>
        /// By default this returns true, so data passes the standard check unless a subclass adds
        /// rules, and strs is left untouched.
        /// </summary>
        public virtual bool checkDataStandard(ref List<string> strs)
        {
            return true;
        }

        /// <summary>
        /// The out parameter must be assigned on every path, so the default reports a spacing of
        /// 1.5 together with a null station string.
        /// </summary>
        public virtual string getStationStr(int stationNo, out float spacing)
        {
            spacing = 1.5f;
            return null;
        }

        public virtual void addNewStation(LevelStationInDegree station, LevelStationInDegree station2 = null)
        {
        }

        public virtual void removeStation(int id)
        {
        }

        public virtual void modifyEndPtNumber(string number)
        {
        }
    }
}
