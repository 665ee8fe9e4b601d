namespace HttpHelpers
{
    /// <summary>
    /// 返回类型
    /// </summary>
    public enum ResultType
    {
        /// <summary>
        /// 表示只返回字符串 只有Html有效
        /// </summary>
        String,

        /// <summary>
        /// 表示返回字符串和字节流 ResultByte有效
        /// </summary>
        Byte
    }
}
