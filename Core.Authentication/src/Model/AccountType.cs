namespace Core.Authentication.Model
{
    /// <summary>
    /// 账户类型
    /// </summary>
    public enum AccountType
    {
        /// <summary>
        /// 未知账户
        /// </summary>
        Unknown,

        /// <summary>
        /// 匿名账户
        /// </summary>
        Anonymous,

        /// <summary>
        /// 授权账户
        /// </summary>
        Authed,

        /// <summary>
        /// 当前登录账户
        /// </summary>
        Current,
        Invalid = Unknown,
        Cloudbased = Authed,
        SmartRockCloud = Authed,
        FaceBook = Authed,
        SmartRock = Current,
    }
}
