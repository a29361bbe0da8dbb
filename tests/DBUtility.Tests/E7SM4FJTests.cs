/*
 * xUnit tests check E7SM4FJ encryption, decryption and GetVector against fixed expected strings,
 * and check the error strings on bad input. Every test builds its own instance, mostly through
 * Initialized, which also asserts that IniSM4Key succeeded. Only the key and IV constants are
 * shared.
 */
using Com.FirstSolver.Security;
using Xunit;

namespace DBUtility.Tests
{
    /// <summary>
    /// E7SM4FJ的测试；期望值来自本机openssl（enc -sm4-cbc、-sm4-ecb、-aes-128-cbc，dgst -sm3）
    /// </summary>
    public class E7SM4FJTests
    {
        /// <summary>
        /// 32 hex digits give 16 bytes, the key size of both SM4 and AES-128. The IV is also 16
        /// bytes, one block.
        /// </summary>
        private const string KeyHex = "0123456789abcdeffedcba9876543210";
        private const string IVHex = "fedcba98765432100123456789abcdef";

        private static E7SM4FJ Initialized(JKMSource source, E7SM4JMEnum jmType, CipherMode mode, PaddingMode padding, string key, string iv)
        {
            E7SM4FJ e7SM4FJ = new E7SM4FJ();
            bool success = false;
            // Starting error at null makes the Assert.Equal("") below prove that IniSM4Key sets
            // error to an empty string on success.
            string error = null;
            e7SM4FJ.IniSM4Key(source, jmType, mode, padding, key, iv, ref success, ref error);
            Assert.Equal("", error);
            Assert.True(success);
            return e7SM4FJ;
        }

        [Fact]
        public void SM4ExecuteWithHexKeyMatchesOpensslCbc()
        {
            // These are the bytes of KeyHex and IVHex written with '-' and space separators and in
            // mixed case. Success shows that the JDD source accepts both forms. "hello world" is
            // 11 bytes, and PKCS7 pads it to one 16-byte block: 24 Base64 characters ending in
            // "==" and 32 hex digits.
            E7SM4FJ e7SM4FJ = Initialized(JKMSource.JDD, E7SM4JMEnum.SM4加密, CipherMode.CBC, PaddingMode.PKCS7, "01-23-45-67-89-AB-CD-EF-FE-DC-BA-98-76-54-32-10", "fe dc ba 98 76 54 32 10 01 23 45 67 89 ab cd ef");
            bool success = false;
            string error = null, base64Str = null, hex16Str = null;
            e7SM4FJ.SM4Execute("hello world", ref success, ref error, ref base64Str, ref hex16Str);
            Assert.True(success, error);
            Assert.Equal("RnTGacdbmiJWcdPjZZPV7w==", base64Str);
            Assert.Equal("4674C669C75B9A225671D3E36593D5EF", hex16Str);
        }

        [Fact]
        public void SM4ExecuteWithBase64KeyMatchesOpensslEcb()
        {
            // The FJM source takes the key and IV as Base64 text. In ECB mode only the hex output
            // is checked.
            E7SM4FJ e7SM4FJ = Initialized(JKMSource.FJM, E7SM4JMEnum.SM4加密, CipherMode.ECB, PaddingMode.PKCS7, "ASNFZ4mrze/+3LqYdlQyEA==", "/ty6mHZUMhABI0VniavN7w==");
            bool success = false;
            string error = null, base64Str = null, hex16Str = null;
            e7SM4FJ.SM4Execute("hello world", ref success, ref error, ref base64Str, ref hex16Str);
            Assert.True(success, error);
            Assert.Equal("A9C658B48C1D5DA78DD55693E8810F34", hex16Str);
        }

        [Fact]
        public void DesSM4ExecuteDecryptsOpensslCiphertext()
        {
            E7SM4FJ e7SM4FJ = Initialized(JKMSource.JDD, E7SM4JMEnum.SM4加密, CipherMode.CBC, PaddingMode.PKCS7, KeyHex, IVHex);
            bool success = false;
            string error = null, msg = null;
            // 24 Base64 characters decode to 16 bytes, exactly one block, which decrypts to the
            // expected text after padding is removed.
            e7SM4FJ.DesSM4Execute("83VK34mLTzpJ6FytbHs6wQ==", ref success, ref error, ref msg);
            Assert.True(success, error);
            Assert.Equal("中文测试", msg);
        }

        [Fact]
        public void AESExecuteMatchesOpensslCbcAfterAesSelfTest()
        {
            E7SM4FJ e7SM4FJ = Initialized(JKMSource.JDD, E7SM4JMEnum.AES加密, CipherMode.CBC, PaddingMode.PKCS7, KeyHex, IVHex);
            bool success = false;
            string error = null, base64Str = null, hex16Str = null;
            e7SM4FJ.AESExecute("hello world", ref success, ref error, ref base64Str, ref hex16Str);
            Assert.True(success, error);
            // The plaintext, key and IV match the SM4 CBC test, yet the ciphertext differs, so a
            // wrong cipher choice would fail here.
            Assert.Equal("5O8Hu8922sKQGWVL+RmksQ==", base64Str);
            Assert.Equal("E4EF07BBCF76DAC29019654BF919A4B1", hex16Str);
        }

        [Fact]
        public void GetVectorIsSM3OfKeyAndOrdinal()
        {
            E7SM4FJ e7SM4FJ = Initialized(JKMSource.JDD, E7SM4JMEnum.SM4加密, CipherMode.CBC, PaddingMode.PKCS7, KeyHex, IVHex);
            byte[] output = new byte[16];
            e7SM4FJ.GetVector(1, output);
            Assert.Equal("D2B76DFE52CF70F6E2D21BDA1896A4D1", System.Convert.ToHexString(output));
        }

        [Fact]
        public void IniSM4KeyReportsKeyThatIsNotHex()
        {
            // Starting success at true makes Assert.False prove that the failing call clears it
            // rather than leaving it unchanged.
            bool success = true;
            string error = null;
            new E7SM4FJ().IniSM4Key(JKMSource.JDD, E7SM4JMEnum.SM4加密, CipherMode.CBC, PaddingMode.PKCS7, "not a hex key", IVHex, ref success, ref error);
            Assert.False(success);
            Assert.NotEmpty(error);
        }

        [Fact]
        public void SM4ExecuteWithoutPaddingFailsOnPartialBlock()
        {
            // With PaddingMode.None, 11 bytes of "hello world" leave a partial 16-byte block, so
            // the final transform fails. The test expects the fixed error "加密失败" and base64Str
            // reset to an empty string.
            E7SM4FJ e7SM4FJ = Initialized(JKMSource.JDD, E7SM4JMEnum.SM4加密, CipherMode.CBC, PaddingMode.None, KeyHex, IVHex);
            bool success = true;
            string error = null, base64Str = null, hex16Str = null;
            e7SM4FJ.SM4Execute("hello world", ref success, ref error, ref base64Str, ref hex16Str);
            Assert.False(success);
            Assert.Equal("加密失败", error);
            Assert.Equal("", base64Str);
        }

        [Fact]
        public void DesSM4ExecuteReportsTextItCannotDecrypt()
        {
            E7SM4FJ e7SM4FJ = Initialized(JKMSource.JDD, E7SM4JMEnum.SM4加密, CipherMode.CBC, PaddingMode.PKCS7, KeyHex, IVHex);
            bool success = true;
            string error = null, msg = null;
            // Text that is not valid Base64 fails before decryption with a message the test does
            // not fix. It only requires that the message is not empty.
            e7SM4FJ.DesSM4Execute("not base64!", ref success, ref error, ref msg);
            Assert.False(success);
            Assert.NotEmpty(error);
            // "AAAA" is valid Base64 but decodes to 3 bytes, less than a block, so decryption
            // fails with the fixed "解密失败". Reusing success and error from the first call also
            // checks that each call rewrites them.
            e7SM4FJ.DesSM4Execute("AAAA", ref success, ref error, ref msg);
            Assert.False(success);
            Assert.Equal("解密失败", error);
        }
    }
}
