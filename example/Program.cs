/*
 * Runs one command-line round trip through E7SM4FJ. It encrypts the message with SM4 and decrypts
 * the Base64 result, then encrypts the same message with AES, and prints a vector from
 * GetVector(1). IniSM4Key is called first for SM4 and again to switch to AES, each time before its
 * execute calls. The same ref variables carry success, error and outputs through every call, and
 * each call overwrites them.
 */
using Com.FirstSolver.Security;
using System;

namespace DBUtility.Example
{
    /// <summary>
    /// 示例：dotnet run --project example -- &lt;JDD|FJM&gt; &lt;ECB|CBC&gt; &lt;密钥&gt; &lt;向量&gt; &lt;明文&gt;
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // Exactly five arguments are required; any other count prints the usage line and exits
            // with code 1.
            if (args.Length != 5)
            {
                Console.WriteLine("用法: dotnet run --project example -- <JDD|FJM> <ECB|CBC> <key> <iv> <message>");
                return 1;
            }
            // Enum.Parse throws on a name outside the enum, so a bad source or mode argument ends
            // the run with an exception, not a usage message.
            JKMSource source = Enum.Parse<JKMSource>(args[0]);
            CipherMode mode = Enum.Parse<CipherMode>(args[1]);
            E7SM4FJ e7SM4FJ = new E7SM4FJ();
            bool success = false;
            string error = "";
            string base64Str = "";
            string hex16Str = "";
            string msg = "";

            e7SM4FJ.IniSM4Key(source, E7SM4JMEnum.SM4加密, mode, PaddingMode.PKCS7, args[2], args[3], ref success, ref error);
            Print("IniSM4Key(SM4加密)", success, error, "");
            e7SM4FJ.SM4Execute(args[4], ref success, ref error, ref base64Str, ref hex16Str);
            Print("SM4Execute", success, error, base64Str + " " + hex16Str);
            // Decrypts the Base64 text just produced by SM4Execute, using the key state set by the
            // SM4 IniSM4Key call, so the output should equal the original message.
            e7SM4FJ.DesSM4Execute(base64Str, ref success, ref error, ref msg);
            Print("DesSM4Execute", success, error, msg);

            // Re-initializes with the same key and IV strings for AES. Calling AESExecute without
            // this switch would run with the SM4 setup.
            e7SM4FJ.IniSM4Key(source, E7SM4JMEnum.AES加密, mode, PaddingMode.PKCS7, args[2], args[3], ref success, ref error);
            Print("IniSM4Key(AES加密)", success, error, "");
            e7SM4FJ.AESExecute(args[4], ref success, ref error, ref base64Str, ref hex16Str);
            Print("AESExecute", success, error, base64Str + " " + hex16Str);

            // GetVector fills a buffer the caller supplies, here 16 bytes, which
            // Convert.ToHexString prints as 32 uppercase hex digits.
            byte[] vector = new byte[16];
            e7SM4FJ.GetVector(1, vector);
            Console.WriteLine("GetVector(1): " + Convert.ToHexString(vector));
            return 0;
        }

        /// <summary>
        /// 输出一次调用的结果：成功时输出结果，失败时输出错误
        /// </summary>
        private static void Print(string call, bool success, string error, string result)
        {
            // A bool concatenates as "True" or "False", and only one of result or error is shown.
            Console.WriteLine(call + ": " + success + " " + (success ? result : error));
        }
    }
}
