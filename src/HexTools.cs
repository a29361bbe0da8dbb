using System;

namespace DBUtility
{
    /// <summary>
    /// 十六进制字符串工具
    /// </summary>
    public static class HexTools
    {
        /// <summary>
        /// 去掉十六进制字符串中字节之间的空格和'-'分隔符，返回十六进制数字
        /// </summary>
        /// <param name="hexString">十六进制字符串</param>
        /// <returns></returns>
        public static string HexStringSToByteArray1(string hexString)
        {
            return hexString.Replace(" ", "").Replace("-", "");
        }

        /// <summary>
        /// 十六进制字符串转字节数组，每两位一个字节，非十六进制文本抛出异常
        /// </summary>
        /// <param name="hexString">十六进制字符串</param>
        /// <returns></returns>
        public static byte[] strToToHexByte(string hexString)
        {
            return Convert.FromHexString(hexString);
        }
    }
}
