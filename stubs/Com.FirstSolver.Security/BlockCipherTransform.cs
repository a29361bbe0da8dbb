// 替代品：外部库 Com.FirstSolver.Security 的小型替代实现（只含 DBUtility 调用的成员），密码运算交给 BouncyCastle.Cryptography。
using System;
using System.Collections.Generic;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;

namespace Com.FirstSolver.Security
{
    /// <summary>
    /// 分组密码变换，SM4与AES共用
    /// </summary>
    public abstract class BlockCipherTransform : IDisposable
    {
        private readonly CipherDirection direction;
        private readonly BufferedBlockCipher cipher;

        /// <summary>
        /// 以分组密码引擎、方向、模式和补码模式构造
        /// </summary>
        protected BlockCipherTransform(IBlockCipher engine, CipherDirection direction, CipherMode mode, PaddingMode padding)
        {
            this.direction = direction;
            IBlockCipherMode blockMode = mode == CipherMode.ECB ? new EcbBlockCipher(engine) : new CbcBlockCipher(engine);
            cipher = padding == PaddingMode.PKCS7 ? new PaddedBufferedBlockCipher(blockMode, new Pkcs7Padding()) : new BufferedBlockCipher(blockMode);
        }

        /// <summary>
        /// 设置密钥和向量（ECB模式向量为null）
        /// </summary>
        public void Initialize(byte[] key, byte[] iv)
        {
            ICipherParameters parameters = new KeyParameter(key);
            if (iv != null)
            {
                parameters = new ParametersWithIV(parameters, iv);
            }
            cipher.Init(direction == CipherDirection.Encrypt, parameters);
        }

        /// <summary>
        /// 变换数据，输出已完成的分组，CBC链延续到下一次调用
        /// </summary>
        public void TransformBlock(byte[] input, int offset, int count, List<byte> output)
        {
            output.AddRange(cipher.ProcessBytes(input, offset, count) ?? Array.Empty<byte>());
        }

        /// <summary>
        /// 变换最后的数据并加上或去掉补码，之后可用同一密钥和向量处理下一条消息；数据无法变换时返回false
        /// </summary>
        public bool TransformFinalBlock(byte[] input, int offset, int count, List<byte> output)
        {
            try
            {
                output.AddRange(cipher.DoFinal(input ?? Array.Empty<byte>(), offset, count));
                return true;
            }
            catch (CryptoException)
            {
                return false;
            }
        }

        /// <summary>
        /// 无非托管资源需要释放
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// SM4分组密码
    /// </summary>
    public class SM4 : BlockCipherTransform
    {
        public SM4(CipherDirection direction, CipherMode mode, PaddingMode padding)
            : base(new SM4Engine(), direction, mode, padding)
        {
        }
    }

    /// <summary>
    /// AES分组密码（optflag此替代品不用，调用方传0）
    /// </summary>
    public class AES : BlockCipherTransform
    {
        public AES(CipherDirection direction, CipherMode mode, PaddingMode padding, uint optflag)
            : base(new AesEngine(), direction, mode, padding)
        {
        }
    }
}
