// 替代品：外部库 Com.FirstSolver.Security 的小型替代实现（只含 DBUtility 调用的成员）。
using System;

namespace Com.FirstSolver.Security
{
    /// <summary>
    /// Base64编码
    /// </summary>
    public static class Base64
    {
        /// <summary>
        /// Base64字符串转字节数组
        /// </summary>
        public static byte[] DecodeBase64(string text)
        {
            return Convert.FromBase64String(text);
        }
    }

    /// <summary>
    /// 工具方法
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// 字节数组转十六进制字符串，每字节两位大写，无分隔符
        /// </summary>
        public static string ToString(byte[] data)
        {
            return Convert.ToHexString(data);
        }
    }
}
