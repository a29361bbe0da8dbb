// 替代品：外部库 Com.FirstSolver.Security 的小型替代实现（只含 DBUtility 调用的成员），密码运算交给 BouncyCastle.Cryptography。
namespace Com.FirstSolver.Security
{
    /// <summary>
    /// 加解密方向
    /// </summary>
    public enum CipherDirection
    {
        Encrypt,
        Decrypt
    }

    /// <summary>
    /// 分组密码模式
    /// </summary>
    public enum CipherMode
    {
        CBC,
        ECB = 5
    }

    /// <summary>
    /// 补码模式
    /// </summary>
    public enum PaddingMode
    {
        None,
        PKCS7
    }
}
