namespace VALRELIO.Portal.StudioAddin
{
    /// <summary>
    /// Page status; the numbers 0 and 1 are the stored values.
    /// </summary>
    public enum EnumPageStatus
    {
        /// <summary>
        /// 停用
        /// </summary>
        Stop = 0,
        /// <summary>
        /// 启用
        /// </summary>
        Used = 1
    }
}
