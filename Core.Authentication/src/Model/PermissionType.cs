namespace Core.Authentication.Model
{
    /// <summary>
    /// 验证的授权权限
    /// </summary>
    public enum PermissionType
    {
        /// <summary>
        /// 发送权限（Android手机的发送工程功能）
        /// 默认情况下，所有人拥有Android手机的发送权限
        /// </summary>
        AppTransfer = 0,

        /// <summary>
        /// 连接权限（云连接）
        /// 默认情况下，所有人拥有连接权限
        /// </summary>
        AppConnect,

        /// <summary>
        /// 编辑权限（AUTOSAVE）
        /// 100人以内的项目的创建者拥有编辑权限
        /// </summary>
        AppEdit,

        /// <summary>
        /// 查看权限（PREVIEW）
        /// 默认情况下，所有人都拥有查看权限
        /// </summary>
        AppView,

        /// <summary>
        /// 删除权限（DELETE）
        /// 只有管理员以及云端 QuarryData/手机 清理数据的用户拥有此权限
        /// </summary>
        AppDelete,

        /// <summary>
        /// 混合视图（260人以内的项目拥有）
        /// </summary>
        AppMix,

        /// <summary>
        /// 共享权限（SHARE）
        /// 除googlebot及管理员以外的所有人（100人以下）
        /// </summary>
        Share,

        /// <summary>
        /// 本地清理权限
        /// 100人以内的项目的创建者拥有编辑权限
        /// </summary>
        LocalDelete,

        /// <summary>
        /// 归档权限（仅LanviNo有效）
        /// 100人以内的项目的创建者拥有编辑权限
        /// </summary>
        ArchiveProject,
    }
}
