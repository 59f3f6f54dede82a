namespace Algorithm
{
    /// <summary>
    /// 水准路线类型
    /// </summary>
    enum LevelRouteType
    {
        /// <summary>
        /// 支水准路线(无闭合差，逐点推算高程)
        /// </summary>
        Start,
        /// <summary>
        /// 闭合水准路线
        /// </summary>
        Close,
        /// <summary>
        /// 附合水准路线(两已知点之间)
        /// </summary>
        Connexio,
        /// <summary>
        /// 往返支线
        /// </summary>
        ReturnBranch
    }
}
