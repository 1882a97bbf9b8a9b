/*
 * Holds the licence state of the add-in. The machine code is a hash of the machine and user
 * names; a licence key names that code and carries an RSA signature over it. Only the public half
 * of the signing key is held here, so a key can be checked but never made. A key that passes is
 * stored per user, and IsLicensed checks the stored key again on every call.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Interop;
using App.Sorting;

namespace CYSAREX
{
    public static class LicenseManager
    {
        private const string MachinePrefix = "HWE241-";
        private const string KeyPrefix = "MITAVAN-PRO-";
        private const string PublicModulus = "pHaPExjGXKBPQJhABgufYjChJpQj9nDkqp8CRClHZsXi/7pGkOvsQIFat1Tz5Q3Rn3LOgyQpn5My9Ua8b+lTLUT36L9lbA+xprk6Cq3afJLGNz8nXQrMyNwmfaYBy81DvIcF+XG7M23L5SQrlUhdtgCtp3yjDLSEyBzCPtDkcfD8aYGrMz/gBiBrqn1p/GiosdzCQLsYBtsxBaoG8+x7gkslIuGX1y5t43MxFKAsfSfZhEklhHDoNdK0MTJUwUrDdld8lFwCmYZ5SHa4bbcd53IRYYPLk+JdxhmPYHJ3yzbOFSQ+twPOH4sVQybMjgzsSN4pqTk2PHKzGTSsMtXFCQ==";
        private static readonly Regex KeyPattern = new Regex("^" + KeyPrefix + "([0-9A-F]{4}-[0-9A-F]{4}-[0-9A-F]{4})-([A-Za-z0-9+/=]+)$");

        private static string LicensePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Resources.UiStrings.aX(), "license.key");

        public static string GetMachineCode()
        {
            using (var sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "|" + Environment.UserName));
                string hex = BitConverter.ToString(hash, 0, 6).Replace("-", "");
                return MachinePrefix + hex.Substring(0, 4) + "-" + hex.Substring(4, 4) + "-" + hex.Substring(8, 4);
            }
        }

        public static KeyValidationResult ValidateKey(string key)
        {
            if (string.IsNullOrWhiteSpace(key)) return KeyValidationResult.EmptyKey;
            Match match = KeyPattern.Match(key.Trim());
            if (!match.Success) return KeyValidationResult.InvalidFormat;
            if (MachinePrefix + match.Groups[1].Value != GetMachineCode()) return KeyValidationResult.HardwareMismatch;
            try
            {
                using (var rsa = new RSACryptoServiceProvider())
                {
                    rsa.ImportParameters(new RSAParameters { Modulus = Convert.FromBase64String(PublicModulus), Exponent = new byte[] { 1, 0, 1 } });
                    byte[] data = Encoding.UTF8.GetBytes(KeyPrefix + match.Groups[1].Value);
                    byte[] signature = Convert.FromBase64String(match.Groups[2].Value);
                    return rsa.VerifyData(data, CryptoConfig.MapNameToOID("SHA256"), signature) ? KeyValidationResult.Success : KeyValidationResult.InvalidSignature;
                }
            }
            catch (FormatException)
            {
                return KeyValidationResult.InvalidSignature;
            }
        }

        public static bool IsLicensed()
        {
            try
            {
                return File.Exists(LicensePath) && ValidateKey(File.ReadAllText(LicensePath)) == KeyValidationResult.Success;
            }
            catch (IOException)
            {
                return false;
            }
        }

        public static bool TryActivate(string key, out string message)
        {
            KeyValidationResult result = ValidateKey(key);
            switch (result)
            {
                case KeyValidationResult.EmptyKey:
                    message = "‼️ Vui lòng nhập mã kích hoạt!";
                    return false;
                case KeyValidationResult.InvalidFormat:
                    message = "❌ Mã kích hoạt không đúng định dạng (" + KeyPrefix + "...).";
                    return false;
                case KeyValidationResult.HardwareMismatch:
                    message = "❌ Mã kích hoạt này được cấp cho một máy khác.";
                    return false;
                case KeyValidationResult.InvalidSignature:
                    message = "❌ Chữ ký của mã kích hoạt không hợp lệ.";
                    return false;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(LicensePath));
            File.WriteAllText(LicensePath, key.Trim());
            message = "✅ Kích hoạt thành công! Cảm ơn bạn đã sử dụng CYSAREX.";
            return true;
        }

        /// <summary>
        /// True when licensed; otherwise shows the activation window over the given Revit window
        /// and returns whether it closed after a successful activation.
        /// </summary>
        public static bool EnsureLicensed(IntPtr owner)
        {
            if (IsLicensed()) return true;
            var window = new ActivationWindow();
            new WindowInteropHelper(window).Owner = owner;
            return window.ShowDialog() == true;
        }
    }
}
