namespace Core.Authentication.Model
{
    /// <summary>
    /// 设备类型
    /// </summary>
    public enum OSType
    {
        /// <summary>
        /// 未知
        /// </summary>
        Unknown,

        /// <summary>
        /// 安卓
        /// </summary>
        Android,

        /// <summary>
        /// IOS
        /// </summary>
        IOS
    }
}
