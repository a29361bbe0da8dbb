/*
 * Wraps the AES and SM4 ciphers from Com.FirstSolver.Security for encrypting strings. IniSM4Key
 * stores the algorithm choice, cipher mode and padding, turns the key and IV strings into bytes (a
 * hex route or a Base64 route, chosen by JKMSource), and then runs a known-answer self-test for
 * the chosen algorithm. AESExecute, SM4Execute and DesSM4Execute read that shared key, IV, mode
 * and padding, so IniSM4Key must be called first. IniSM4Key and the three Execute methods report
 * through ref success and error parameters, turning caught exceptions into error text instead of
 * throwing. GetVector hashes the stored key with SM3 plus a counter to fill a caller's buffer.
 */
using Com.FirstSolver.Security;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DBUtility
{
    /// <summary>
    /// 全量SM4加密解密
    /// </summary>
    public class E7SM4FJ
    {
        /// <summary>
        /// Raw key bytes set by IniSM4Key. All three Execute methods use them directly, and
        /// GetVector uses them through mZ.
        /// </summary>
        private byte[] mSecretKey;
        /// <summary>
        /// Raw IV bytes, passed to the cipher only when mode is not ECB.
        /// </summary>
        private byte[] mIV;
        /// <summary>
        /// Holds the same array reference as mSecretKey after IniSM4Key. GetVector hashes it as the
        /// prefix before the counter bytes.
        /// </summary>
        private byte[] mZ;
        /// <summary>
        /// Mode and padding chosen in IniSM4Key are applied to every Execute call. The self-tests
        /// ignore them and use fixed ECB or CBC with PaddingMode.None.
        /// </summary>
        private Com.FirstSolver.Security.CipherMode mode;
        private Com.FirstSolver.Security.PaddingMode padding;
        /// <summary>
        /// Read only in IniSM4Key to pick AESSelfTest or SM4SelfTest. Which Execute method a caller
        /// uses later is not checked against it.
        /// </summary>
        private E7SM4JMEnum jmType;
        /// <summary>
        /// Keeps the key text as given. It is read back only in the JDD branch of IniSM4Key; the
        /// FJM branch decodes the parameter directly.
        /// </summary>
        private string mSecretKeyStr;
        /// <summary>
        /// string类型秘钥
        /// </summary>
        public string SecretKeyStr { get => mSecretKeyStr; set => mSecretKeyStr = value; }
        /// <summary>
        /// Keeps the IV text as given, read back the same way as SecretKeyStr.
        /// </summary>
        private string mIVStr;
        /// <summary>
        /// string类型向量初始值
        /// </summary>
        public string IVStr { get => mIVStr; set => mIVStr = value; }

        /// <summary>
        /// Expected 16-byte results for the AES ECB decrypt passes. AESSelfTest reads row
        /// i&gt;&gt;1, so row 0 goes with the 16-byte zero key, row 1 with 24 bytes and row 2 with
        /// 32 bytes.
        /// </summary>
        private readonly byte[,] aes_test_ecb_dec = new byte[,]
            {
                {0x44, 0x41, 0x6a, 0xc2, 0xd1, 0xf5, 0x3c, 0x58,0x33,0x03,0x91,0x7e,0x6b,0xe9,0xeb,0xe0},
                {0x48, 0xe3, 0x1e, 0x9e, 0x25, 0x67, 0x18, 0xf2,0x92,0x29,0x31,0x9c,0x19,0xf1,0x5b,0xa4},
                {0x05, 0x8c, 0xcf, 0xfd, 0xbb, 0xcb, 0x38, 0x2d,0x1f,0x6f,0x56,0x58,0x5d,0x8a,0x4a,0xde}
            };
        /// <summary>
        /// Expected results for the ECB encrypt passes (odd i), using the same row-to-key-size
        /// mapping.
        /// </summary>
        private readonly byte[,] aes_test_ecb_enc = new byte[,]
            {
                { 0xc3, 0x4c, 0x05, 0x2c, 0xc0, 0xda, 0x8d, 0x73,0x45,0x1a,0xfe,0x5f,0x03,0xbe,0x29,0x7f},
                { 0xf3, 0xf6, 0x75, 0x2a, 0xe8, 0xd7, 0x83, 0x11,0x38,0xf0,0x41,0x56,0x06,0x31,0xb1,0x14},
                { 0x8b, 0x79, 0xee, 0xcc, 0x93, 0xa0, 0xee, 0x5d,0xff,0x30,0xb4,0xea,0x21,0x63,0x6d,0xa4}
            };

        /// <summary>
        /// Expected final buf after each CBC decrypt pass, one row per key size.
        /// </summary>
        private readonly byte[,] aes_test_cbc_dec = new byte[,]
            {
                { 0xfa, 0xca, 0x37, 0xe0, 0xb0, 0xc8, 0x53, 0x73,0xdf,0x70,0x6e,0x73,0xf7,0xc9,0xaf,0x86},
                { 0x5d, 0xf6, 0x78, 0xdd, 0x17, 0xba, 0x4e, 0x75,0xb6,0x17,0x68,0xc6,0xad,0xef,0x7c,0x7b},
                { 0x48, 0x04, 0xe1, 0x81, 0x8f, 0xe6, 0x29, 0x75,0x19,0xa3,0xe8,0x8c,0x57,0x31,0x04,0x13}
            };
        /// <summary>
        /// Expected last ciphertext for each CBC encrypt pass. It is compared against m_tmp, not
        /// buf.
        /// </summary>
        private readonly byte[,] aes_test_cbc_enc = new byte[,]
            {
                { 0x8a, 0x05, 0xfc, 0x5e, 0x09, 0x5a, 0xf4, 0x84,0x8a,0x08,0xd3,0x28,0xd3,0x68,0x8e,0x3d},
                { 0x7b, 0xd9, 0x66, 0xd5, 0x3a, 0xd8, 0xc1, 0xbb,0x85,0xd2,0xad,0xfa,0xe8,0x7b,0xb1,0x04},
                { 0xfe, 0x3c, 0x53, 0x65, 0x3e, 0x2f, 0x45, 0xb5,0x6f,0xcd,0x88,0xb2,0xcc,0x89,0x8f,0xf0}
            };
        /// <summary>
        /// SM4 known-answer data. SM4SelfTest uses row 0 as both key and plaintext, expects row 2
        /// after one encryption, and expects row 3 after one million chained encryptions.
        /// </summary>
        private readonly byte[][] sm4_test_ecb_enc = new byte[][]
            {
                new byte[] { 0x01, 0x23, 0x45, 0x67, 0x89, 0xab, 0xcd, 0xef,0xfe,0xdc,0xba,0x98,0x76,0x54,0x32,0x10 },
                new byte[] { 0x01, 0x23, 0x45, 0x67, 0x89, 0xab, 0xcd, 0xef,0xfe,0xdc,0xba,0x98,0x76,0x54,0x32,0x10 },
                new byte[] { 0x68, 0x1e, 0xdf, 0x34, 0xd2, 0x06, 0x96, 0x5e,0x86,0xb3,0xe9,0x4f,0x53,0x6e,0x42,0x46},
                new byte[] { 0x59, 0x52, 0x98, 0xc7, 0xc6, 0xfd, 0x27, 0x1f,0x04,0x02,0xf8,0x04,0xc3,0x3d,0x3f,0x66}
            };

        /// <summary>
        /// 初始化全量SM4密钥和向量初始值及其他信息
        /// </summary>
        /// <param name="_JKMSource">密钥来源</param>
        /// <param name="_jmType">加解密方式</param>
        /// <param name="_mode">加密模式</param>
        /// <param name="_padding">补码模式</param>
        /// <param name="_SecretKeyStr">string类型秘钥</param>
        /// <param name="_IVStr">string类型向量初始值</param>
        /// <param name="success"></param>
        /// <param name="error"></param>
        public void IniSM4Key(JKMSource _JKMSource, E7SM4JMEnum _jmType, Com.FirstSolver.Security.CipherMode _mode, Com.FirstSolver.Security.PaddingMode _padding, string _SecretKeyStr, string _IVStr, ref bool success, ref string error)
        {
            // Outputs are reset first, so a caller never sees a stale success or error from an
            // earlier call.
            success = false;
            error = "";
            try
            {
                // Settings are stored before key decoding, so they stay changed even if decoding
                // or the self-test later fails.
                jmType = _jmType;
                mode = _mode;
                padding = _padding;
                SecretKeyStr = _SecretKeyStr;
                IVStr = _IVStr;
                if (_JKMSource == JKMSource.JDD)
                {
                    // HexTools.HexStringSToByteArray1 returns a string, not bytes; strToToHexByte
                    // below produces the byte arrays the ciphers use.
                    string mySecretKey = HexTools.HexStringSToByteArray1(SecretKeyStr);
                    string myIV = HexTools.HexStringSToByteArray1(IVStr);
                    mSecretKey = HexTools.strToToHexByte(mySecretKey);
                    mIV = HexTools.strToToHexByte(myIV);
                }
                else if (_JKMSource == JKMSource.FJM)
                {
                    // The Base64 route puts the decoded bytes straight into the key and IV, with
                    // no length check in this method.
                    mSecretKey = Base64.DecodeBase64(_SecretKeyStr);
                    mIV = Base64.DecodeBase64(_IVStr);
                }
                // This copies a reference, not the array, so GetVector hashes exactly the bytes
                // used as the cipher key.
                mZ = mSecretKey;
                // The self-tests use fixed keys of their own, so they confirm the cipher code
                // works, not that the supplied key or IV is valid. An empty string means pass; any
                // other text becomes error and sets success to false.
                error = jmType == E7SM4JMEnum.AES加密 ? AESSelfTest() : SM4SelfTest();
                if (error != "")
                {
                    success = false;
                }
                else
                {
                    success = true;
                }
            }
            catch (Exception ex)
            {
                success = false;
                error = ex.Message;
            }
        }

        /// <summary>
        /// AES加密
        /// </summary>
        /// <param name="msg">需要加密的字符串</param>
        /// <param name="success"></param>
        /// <param name="error"></param>
        /// <param name="base64Str">加密后的base64字符串</param>
        /// <param name="hex16Str">加密后的16进制字符串</param>
        public void AESExecute(string msg, ref bool success, ref string error, ref string base64Str, ref string hex16Str)
        {
            // Outputs start empty, so a failure never leaves ciphertext from a previous call in
            // the caller's variables.
            base64Str = "";
            hex16Str = "";
            success = false;
            error = "";
            try
            {
                // The text is UTF-8 encoded. A null msg throws here, and the catch returns the
                // exception message as error.
                byte[] inArray = Encoding.UTF8.GetBytes(msg);
                List<byte> list = new List<byte>();
                using (AES aES = new AES(CipherDirection.Encrypt, mode, padding, 0))
                {
                    // ECB takes no IV, so null is passed; every other mode gets mIV from
                    // IniSM4Key.
                    if (mode.Equals(CipherMode.ECB))
                    {
                        aES.Initialize(mSecretKey, null);
                    }
                    else
                    {
                        aES.Initialize(mSecretKey, mIV);
                    }
                    // The whole message goes through one TransformFinalBlock call. A false return
                    // becomes the 加密失败 error rather than an exception.
                    if (aES.TransformFinalBlock(inArray, 0, inArray.Length, list))
                    {
                        // The same ciphertext bytes are returned in two encodings, hex via
                        // Utils.ToString and standard Base64. DesSM4Execute takes the Base64 form.
                        hex16Str = Utils.ToString(list.ToArray());
                        base64Str = Convert.ToBase64String(list.ToArray());
                        success = true;
                    }
                    else
                    {
                        error = "加密失败";
                        success = false;
                    }
                }
            }
            catch (Exception ex)
            {
                success = false;
                error = ex.Message;
            }
            finally
            {
            }
        }
        /// <summary>
        /// SM4加密
        /// </summary>
        /// <param name="msg">需要加密的字符串</param>
        /// <param name="success"></param>
        /// <param name="error"></param>
        /// <param name="base64Str">加密后的base64字符串</param>
        /// <param name="hex16Str">加密后的16进制字符串</param>
        public void SM4Execute(string msg, ref bool success, ref string error, ref string base64Str, ref string hex16Str)
        {
            base64Str = "";
            hex16Str = "";
            success = false;
            error = "";
            try
            {
                byte[] inArray = Encoding.UTF8.GetBytes(msg);
                List<byte> list = new List<byte>();
                // Same flow as AESExecute, but with SM4 and no fourth constructor argument.
                using (SM4 sM = new SM4(CipherDirection.Encrypt, mode, padding))
                {
                    if (mode.Equals(CipherMode.ECB))
                    {
                        sM.Initialize(mSecretKey, null);
                    }
                    else
                    {
                        sM.Initialize(mSecretKey, mIV);
                    }
                    // A false return from the cipher is reported as 加密失败 with empty output
                    // strings.
                    if (sM.TransformFinalBlock(inArray, 0, inArray.Length, list))
                    {
                        hex16Str = Utils.ToString(list.ToArray());
                        base64Str = Convert.ToBase64String(list.ToArray());
                        success = true;
                    }
                    else
                    {
                        error = "加密失败";
                        success = false;
                    }
                }
            }
            catch (Exception ex)
            {
                success = false;
                error = ex.Message;
            }
            finally
            {
            }
        }
        /// <summary>
        /// SM4解密
        /// </summary>
        /// <param name="base64Str">解密的base64字符串</param>
        /// <param name="success"></param>
        /// <param name="error"></param>
        /// <param name="msg">解密后的字符串</param>
        public void DesSM4Execute(string base64Str, ref bool success, ref string error, ref string msg)
        {
            // Reset first so msg stays empty on any failure path.
            msg = "";
            success = false;
            error = "";
            try
            {
                List<byte> myByteList = new List<byte>();
                // The decryptor must use the same mode, padding, key and IV that produced the
                // Base64 text, or the result will not match the original message.
                using (SM4 sM = new SM4(CipherDirection.Decrypt, mode, padding))
                {
                    if (mode.Equals(CipherMode.ECB))
                    {
                        sM.Initialize(mSecretKey, null);
                    }
                    else
                    {
                        sM.Initialize(mSecretKey, mIV);
                    }
                    // Malformed Base64 makes Convert.FromBase64String throw a FormatException,
                    // which the catch turns into error.
                    byte[] inArray = Convert.FromBase64String(base64Str);
                    myByteList.Clear();
                    if (sM.TransformFinalBlock(inArray, 0, inArray.Length, myByteList))
                    {
                        // Plaintext bytes are read back as UTF-8, matching the encoding used by
                        // SM4Execute.
                        msg = Encoding.UTF8.GetString(myByteList.ToArray());
                        success = true;
                    }
                    else
                    {
                        error = "解密失败";
                        success = false;
                    }
                }
            }
            catch (Exception ex)
            {
                success = false;
                error = ex.Message;
            }
            finally
            {
            }
        }

        /// <summary>
        /// AES加密解密自检
        /// </summary>
        /// <returns></returns>
        private string AESSelfTest()
        {
            string result = "";//返回空字符串代表结果正确，返回+'字符'代表错误类型
            try
            {
                // The first loop runs six ECB passes. Even i decrypts and odd i encrypts, while
                // i>>1 selects the key size and expected row: i=0,1 use a 16-byte key, i=2,3 use
                // 24 bytes, and i=4,5 use 32 bytes.
                int i = 0;
                do
                {
                    byte[] buf = new byte[16];
                    Array.Clear(buf, 0, buf.Length);
                    List<byte> output = new List<byte>();

                    CipherDirection direction;
                    byte[,] my;
                    if (i % 2 == 0)
                    {
                        direction = CipherDirection.Decrypt;
                        my = aes_test_ecb_dec;
                    }
                    else
                    {
                        direction = CipherDirection.Encrypt;
                        my = aes_test_ecb_enc;
                    }

                    using (AES aES = new AES(direction, CipherMode.ECB, PaddingMode.None, 0x0))
                    {
                        // Key length in bytes is (128 + (i>>1)*64) >> 3. For example, i=4 gives
                        // (128+128)>>3 = 32, and i=3 gives (128+64)>>3 = 24.
                        byte[] mB = new byte[(128 + ((i >> 1) * 64)) >> 3];
                        Array.Clear(mB, 0, mB.Length);

                        aES.Initialize(mB, null);
                        // The block is fed back into itself 10000 times and only the final block
                        // is compared, so a wrong result at any step changes the outcome.
                        for (int j = 0; j < 10000; j++)
                        {
                            output.Clear();
                            aES.TransformFinalBlock(buf, 0, buf.Length, output);
                            Array.Copy(output.ToArray(), buf, buf.Length);
                        }
                    }
                    for (int j = 0; j < 16; j++)
                    {
                        // The first mismatched byte returns at once with the ECB error text,
                        // skipping the remaining passes.
                        if (!(buf[j] == my[i >> 1, j]))
                        {
                            result = "ECB自检失败！";
                            return result;
                        }
                    }
                    ++i;
                }
                while (i < 3 * 2);
                // The second loop runs the same six passes in CBC mode, starting from a zero block
                // and an all-zero IV.
                i = 0;
                do
                {
                    byte[] buf = new byte[16];
                    Array.Clear(buf, 0, buf.Length);
                    byte[] m_tmp = new byte[16];
                    Array.Clear(m_tmp, 0, m_tmp.Length);
                    byte[] tmp_IVec = new byte[16];
                    Array.Clear(tmp_IVec, 0, tmp_IVec.Length);

                    List<byte> output = new List<byte>();
                    CipherDirection direction;
                    byte[,] my;
                    if (i % 2 == 0)
                    {
                        direction = CipherDirection.Decrypt;
                        my = aes_test_cbc_dec;
                    }
                    else
                    {
                        direction = CipherDirection.Encrypt;
                        my = aes_test_cbc_enc;
                    }
                    using (AES aES = new AES(direction, CipherMode.CBC, PaddingMode.None, 0x0))
                    {
                        // Uses the same key-length formula as the ECB loop: 16, 24 or 32 zero
                        // bytes.
                        byte[] mB = new byte[(128 + ((i >> 1) * 64)) >> 3];
                        Array.Clear(mB, 0, mB.Length);

                        aES.Initialize(mB, tmp_IVec);
                        for (int j = 0; j < 10000; j++)
                        {
                            output.Clear();
                            // TransformBlock lets the single CBC object process all 10000 blocks
                            // as one chained stream.
                            aES.TransformBlock(buf, 0, buf.Length, output);
                            Array.Copy(output.ToArray(), buf, buf.Length);
                            // For encryption, buf and m_tmp swap roles. m_tmp keeps the newest
                            // ciphertext, and buf becomes the previous ciphertext (zero on the
                            // first round), which is the next input.
                            if (direction.Equals(CipherDirection.Encrypt))
                            {
                                byte[] data = new byte[16];
                                m_tmp.CopyTo(data, 0);
                                buf.CopyTo(m_tmp, 0);
                                data.CopyTo(buf, 0);
                            }
                        }
                        // Ends the CBC run with no further input; the checks below read buf or
                        // m_tmp, not this output.
                        aES.TransformFinalBlock(null, 0, 0, output);
                        // The encryption result is the last ciphertext held in m_tmp; the
                        // decryption result is buf.
                        if (direction.Equals(CipherDirection.Encrypt))
                        {
                            for (int j = 0; j < 16; j++)
                            {
                                if (!(m_tmp[j] == my[i >> 1, j]))
                                {
                                    result = "CBC自检失败！";
                                    return result;
                                }
                            }
                        }
                        else
                        {
                            for (int j = 0; j < 16; j++)
                            {
                                if (!(buf[j] == my[i >> 1, j]))
                                {
                                    result = "CBC自检失败！";
                                    return result;
                                }
                            }
                        }
                    }
                    ++i;
                }
                while (i < 3 * 2);

            }
            catch (Exception)
            {
                result = "CBC自检异常！";
            }
            return result;
        }
        /// <summary>
        /// SM4加密解密自检
        /// </summary>
        /// <returns></returns>
        private string SM4SelfTest()
        {
            string result = "";//返回空字符串代表结果正确，返回+'字符'代表错误类型
            try
            {
                byte[] buf1 = new byte[16];
                byte[] buf2 = new byte[16];
                List<byte> output = new List<byte>();

                // Row 0 serves as both the plaintext (buf1) and the key (buf2).
                Array.Copy(this.sm4_test_ecb_enc[0], buf1, 16);
                Array.Copy(this.sm4_test_ecb_enc[0], buf2, 16);
                using (SM4 sM = new SM4(CipherDirection.Encrypt, CipherMode.ECB, PaddingMode.None))
                {
                    sM.Initialize(buf2, null);
                    output.Clear();
                    // A single encryption of row 0 under key row 0 must give row 2 exactly.
                    sM.TransformFinalBlock(buf1, 0, buf1.Length, output);
                    Array.Copy(output.ToArray(), buf1, buf1.Length);
                    for (int i = 0; i < 16; i++)
                    {
                        if (!(buf1[i] == this.sm4_test_ecb_enc[2][i]))
                        {
                            result = "ECB自检失败！";
                            return result;
                        }
                    }

                    // Starting at 1 counts the encryption above, so the block is encrypted
                    // 1,000,000 times in total before it is compared with row 3.
                    for (int i = 1; i < 1000000; ++i)
                    {
                        output.Clear();
                        sM.TransformFinalBlock(buf1, 0, buf1.Length, output);
                        Array.Copy(output.ToArray(), buf1, buf1.Length);
                    }
                    for (int i = 0; i < 16; i++)
                    {
                        if (!(buf1[i] == this.sm4_test_ecb_enc[3][i]))
                        {
                            result = "ECB自检失败！";
                            return result;
                        }
                    }
                }

            }
            catch (Exception)
            {
                // Any exception becomes this fixed text rather than ex.Message, and IniSM4Key
                // reports it as a failed self-test.
                result = "ECB自检异常！";
            }
            return result;
        }

        /// <summary>
        ///获取向量方法-RFC8998-demo
        /// </summary>
        /// <param name="ordinal">序号</param>
        /// <param name="output">输出向量</param>
        public void GetVector(uint ordinal, byte[] output)
        {
            // Fills output with SM3(mZ followed by ordinal as 4 big-endian bytes). For example,
            // ordinal 0x01020304 appends bytes 01 02 03 04 after the key. Only the first
            // output.Length digest bytes are copied, so output must not be longer than the 32-byte
            // SM3 digest. It relies on IniSM4Key having set mZ.
            using (SM3 sM = new SM3())
            {
                sM.BlockUpdate(mZ);
                sM.Update((byte)(ordinal >> 24 & 0xFF));
                sM.Update((byte)(ordinal >> 16 & 0xFF));
                sM.Update((byte)(ordinal >> 8 & 0xFF));
                sM.Update((byte)(ordinal & 0xFF));
                Array.Copy(sM.DoFinal(), 0, output, 0, output.Length);
            }
        }
    }

    /// <summary>
    /// 全量SM4加解密枚举
    /// </summary>
    public enum E7SM4JMEnum
    {
        /// <summary>
        /// In IniSM4Key, AES加密 selects AESSelfTest and any other value selects SM4SelfTest.
        /// </summary>
        AES加密,
        SM4加密
    }
}
