// 替代品：外部库 Com.FirstSolver.Security 的小型替代实现（只含 DBUtility 调用的成员），密码运算交给 BouncyCastle.Cryptography。
using System;
using Org.BouncyCastle.Crypto.Digests;

namespace Com.FirstSolver.Security
{
    /// <summary>
    /// SM3杂凑
    /// </summary>
    public class SM3 : IDisposable
    {
        private readonly SM3Digest digest = new SM3Digest();

        /// <summary>
        /// 加入数据，null不加入任何数据
        /// </summary>
        public void BlockUpdate(byte[] data)
        {
            if (data != null)
            {
                digest.BlockUpdate(data, 0, data.Length);
            }
        }

        /// <summary>
        /// 加入一个字节
        /// </summary>
        public void Update(byte input)
        {
            digest.Update(input);
        }

        /// <summary>
        /// 返回32字节杂凑值
        /// </summary>
        public byte[] DoFinal()
        {
            byte[] output = new byte[digest.GetDigestSize()];
            digest.DoFinal(output, 0);
            return output;
        }

        /// <summary>
        /// 无非托管资源需要释放
        /// </summary>
        public void Dispose()
        {
        }
    }
}
