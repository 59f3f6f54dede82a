namespace Algorithm
{
    /// <summary>
    /// 其他
    /// </summary>
    public static class OtherTools
    {
        /// <summary>
        /// 警告时输出方法
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string AlertStr(string value)
        {
            // value is inserted as-is between the color tags; any tags inside it are kept and take
            // effect.
            return "<color=#ff0000ff>" + value + "</color>";
        }

        /// <summary>
        /// 变换单位,根据后视计算视线高 视线按米 读数按固定单位
        /// </summary>
        /// <param name="backH"></param>
        /// <param name="foreH"></param>
        /// <param name="backReading"></param>
        /// <returns></returns>
        public static double ForReadingReverseCalculate(double backH,double foreH,double backReading)
        {
            // The factor 1000 means backReading must be in thousandths of the height unit.
            // Example: backH 10.0, foreH 9.5, backReading 1200 gives 500 + 1200 = 1700.
            return (backH - foreH) * 1000 + backReading;
        }
    }
}
