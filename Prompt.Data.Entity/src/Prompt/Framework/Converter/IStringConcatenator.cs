namespace Prompt.Framework.Converter
{
    /// <summary>
    /// 表示一个字符串合并器接口。
    /// </summary>
    public interface IStringConcatenator
    {
        /// <summary>
        /// 最终合并成一个string。
        /// </summary>
        /// <param name="values">数组值。</param>
        /// <returns>返回一个string。</returns>
        string Concatenate(string[] values);
    }
}
