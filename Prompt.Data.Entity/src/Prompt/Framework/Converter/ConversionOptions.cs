namespace Prompt.Framework.Converter
{
    /// <summary>
    /// 表示转换器的常用选项。
    /// </summary>
    [System.Flags]
    public enum ConversionOptions
    {
        /// <summary>
        /// 表示无选项。
        /// </summary>
        /// <remarks>要求该标志的时候，<see cref="IConverter"/>和<see cref="ICrossConverter"/>将忽略所有设置项，并仍按照正常设置转换。</remarks>
        None = 0x00000000,

        /// <summary>
        /// 表示典型的数据项。
        /// </summary>
        /// <remarks>典型的数据项是指使用了常用的字符（拼音、中文、公式字符、下划线、连字符、连接符、空格、点号等）或不常用的字符（制表符、回行换行符、不间断空格等）。</remarks>
        EnhancedTypicalValues = 0x00000001,

        /// <summary>
        /// 表示允许使用默认值如果值为null。
        /// </summary>
        AllowDefaultValueIfNull = 0x00000002,

        /// <summary>
        /// 表示允许使用默认值如果值为空字符串（包含所有空白符）。
        /// </summary>
        AllowDefaultValueIfWhitespace = 0x00000004,

        /// <summary>
        /// 表示默认的选项组合。
        /// </summary>
        Default = EnhancedTypicalValues,
    }
}
