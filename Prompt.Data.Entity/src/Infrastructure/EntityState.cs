namespace Prompt.Data.Entity.Infrastructure
{
    /// <summary>
    /// 实体状态。
    /// </summary>
    public enum EntityState
    {
        /// <summary>
        /// 已分离。
        /// </summary>
        Detached = 1,
        /// <summary>
        /// 未改变。
        /// </summary>
        Unchanged = 2,
        /// <summary>
        /// 已添加。
        /// </summary>
        Added = 4,
        /// <summary>
        /// 已删除。
        /// </summary>
        Deleted = 8,
        /// <summary>
        /// 已修改。
        /// </summary>
        Modified = 16,
    }
}
