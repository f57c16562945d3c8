namespace Prompt.Framework.Converter
{
    /// <summary>
    /// 表示一个字符串分离器接口。
    /// </summary>
    public interface IStringSplitter
    {
        /// <summary>
        /// 最终分离成一个string数组。
        /// </summary>
        /// <param name="valueList">待分割的字符串。</param>
        /// <returns>返回一个string数组。</returns>
        string[] Split(string valueList);
    }
}
