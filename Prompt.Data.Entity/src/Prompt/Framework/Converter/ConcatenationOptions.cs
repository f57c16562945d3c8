namespace Prompt.Framework.Converter
{
    /// <summary>
    /// 表示合并器的常用选项。
    /// </summary>
    [System.Flags]
    public enum ConcatenationOptions
    {
        /// <summary>
        /// 表示无选项。
        /// </summary>
        /// <remarks>总是会将key、value对添加到最终的结果中。</remarks>
        None = 0x00000000,

        /// <summary>
        /// 表示忽略null值项。
        /// </summary>
        IgnoreNull = 0x00000001,

        /// <summary>
        /// 表示忽略空字符串（包含所有空白符）值项。
        /// </summary>
        IgnoreEmpty = 0x00000002,

        /// <summary>
        /// 表示默认的选项组合。
        /// </summary>
        Default = None,
    }
}
