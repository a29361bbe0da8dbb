using System.Xml.Serialization;
using System.Security.Cryptography;

namespace DBUtility
{
    #region 枚举

    /// <summary>
    /// 执行Next语句传入决定方式
    /// </summary>
    /// 根据枚举决定下一行执行Next
    public enum EffentNextType
    {
        /// <summary>
        /// 无条件
        /// </summary>
        None,
        /// <summary>
        /// SqlDataReader.HasRows,这与循环不同,换言之.哪怕只有第一行数据,也执行循环
        /// </summary>
        WhenHaveContine,
        /// <summary>
        /// !SqlDataReader.HasRows
        /// </summary>
        WhenNoHaveContine,
        /// <summary>
        /// 根据自定义返回方法
        /// </summary>
        ExcuteEffectRows,
        /// <summary>
        /// 与WhenHaveContine 相类似,但是它在第一行使用
        /// </summary>
        SolicitationEvent
    }

    /// <summary>
    ///  通讯格式
    /// </summary>
    public enum PortType
    {
        /// <summary>
        /// 采用传输控制协议
        /// </summary>
        TCP,
        /// <summary>
        /// 采用用户数据报协议
        /// </summary>
        UDP

    }

    /// <summary>
    /// 加,解密方式
    /// </summary>
    public enum JKMSource
    {
        /// <summary>
        /// IniSM4Key decodes the key and IV strings through HexTools for JDD.
        /// </summary>
        JDD = 0,
        /// <summary>
        /// For FJM both strings are decoded as Base64. Sources other than these two leave the key
        /// bytes as they were.
        /// </summary>
        FJM = 1,
    }
    #endregion
}
