/*
 * Encrypts and decrypts short strings with RSA, using key parameters parsed from a constant XML
 * document, and carries the ciphertext as uppercase hex. Callers pass useOAEP by reference, and
 * both methods turn it off when the OS check finds OAEP padding unavailable. This tells the caller
 * which padding was actually used, and decryption must use the same setting. Characters map one to
 * one onto bytes, so only characters 0 to 255 round-trip.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace SolraBex.Startup
{
	/// <summary>
	/// Defines a utility class used to encrypt and decrypt strings.
	/// </summary>
	public sealed class Crypto
	{
		#region Constructor
		/// <summary>
		/// The private constructor prevents instances; every member is static.
		/// </summary>
		private Crypto() { }
		#endregion

        #region Constants
        private const string keyXml = "" +
            "<RSAKeyValue>" +
            "<Modulus>x5PCkGyXKkrCEz6cnqoDLeS0d+oI9h3Keza9nE7J9LtReJQH57jFydaiaA/6uUms8D07HqzUO/85gZLQtP3XsoetRZ174vHKK16iKpk/4BsQAkn/4cyRpPFOsdoQwZyBMm8ybac3hJJj2SNkraoEkNm5/9o07h00S2+1ey/DnbM=</Modulus>" +
            "<Exponent>AQAB</Exponent>" +
            "<P>8QCEA2LbDrqwbixVrB7gxeTLpSp2FUCkLGtYq7kUYqp9PgtjHP6OlfyaQPKRKT28bZAQ4YIYGDO+Wsv73D6zLQ==</P>" +
            "<Q>0/9KnTI0KMyzlYFJKYFVhcd+WvWzLSt/77ET/Jvuyd4ZTK4K7GA2oq56b4NEXvlAPpxAH6ATtUjyF2rwZG+gXw==</Q>" +
            "<DP>mRhaxEvoHFM8AMDpK43x+8R8GU//80A9CnqmuW+5I3RqWx+gtqp+qYjt9JQi4q/1IySBlL+vzrAQHF24gRDTgQ==</DP>" +
            "<DQ>M4eoYVFksE4hkMOePwJ7AUuegQmcBey+6kpGq25TuqnLyIG9kftJDH4QsK5dniBD53QfehB0+enDPsH1sNQZTQ==</DQ>" +
            "<InverseQ>BuuMdEXe1FTYQrj1xXVwrW5fpobaDfHIa3LGhqd7RyDV1f25F6dFURHpAVZoO2CPYppjC79L7S9hbFPvWiAoaQ==</InverseQ>" +
            "<D>b7M7iim80WbWCH9amVL+RIlkmFjceyNhWGTi6sEON3M/vgTcB81apgUDEMsgwOODb1JV7G0+u/W08diCB0qrlbrf62DQsF/nUDyP8kmi6x+v6E0wcdCf/ONWJ3QWaBezRU0yi56E2VQWHZ1WIJGKxgxY6CuGXErRsGWAl+8oM0E=</D>" +
            "</RSAKeyValue>";
        private const int keySize = 1024;
        private const int nonOAEPMaxLength = 16;
        /// <summary>
        /// Requires Windows NT with a version of at least 5.1 or a major version of 6 or higher.
        /// For example, 5.1 and 6.0 pass, while 5.0 fails.
        /// </summary>
        private static readonly bool supportsOAEP = (Environment.OSVersion.Platform == PlatformID.Win32NT) &&
            (((Environment.OSVersion.Version.Major >= 5) && (Environment.OSVersion.Version.Minor >= 1)) ||
            (Environment.OSVersion.Version.Major >= 6));
        #endregion

        #region Methods
        public static string EncryptString(string input, ref bool useOAEP) {
            // Without OAEP, inputs longer than 16 characters are refused before any RSA work; a
            // null input throws NullReferenceException here.
            if (!supportsOAEP && (input.Length > nonOAEPMaxLength)) {
                throw new ApplicationException(String.Format(
                    "Your version of Windows cannot encrypt strings of length greater than {0}.", nonOAEPMaxLength));
            }

            if (useOAEP && !supportsOAEP) {
                useOAEP = false;
            }

            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(keySize);
            rsa.FromXmlString(keyXml);
            // Convert.ToByte on a char throws OverflowException for any character above 255.
            char[] inputChars = input.ToCharArray();
            byte[] inputBytes = new byte[inputChars.Length];
            for (int i = 0, n = inputChars.Length; i < n; ++i) {
                inputBytes[i] = System.Convert.ToByte(inputChars[i]);
            }

            // Each ciphertext byte becomes two hex digits, so the returned string is twice as long
            // as the ciphertext.
            return convertByteArrayToHexString(rsa.Encrypt(inputBytes, useOAEP));
        }

        public static string DecryptString(string input, ref bool useOAEP) {
            if (useOAEP && !supportsOAEP) {
                useOAEP = false;
            }

            // Null or empty input returns an empty string without touching RSA.
            if ((input != null) && (input.Length > 0)) {
                RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(keySize);
                rsa.FromXmlString(keyXml);
                byte[] inputBytes = convertHexStringToByteArray(input);
                byte[] outputBytes = null;
                try {
                    outputBytes = rsa.Decrypt(inputBytes, useOAEP);
                }
                catch (CryptographicException) {
                    // A wrong padding mode or corrupted ciphertext yields an empty string rather
                    // than an exception.
                    return String.Empty;
                }

                char[] outputChars = new char[outputBytes.Length];
                for (int i = 0, n = outputBytes.Length; i < n; ++i) {
                    outputChars[i] = System.Convert.ToChar(outputBytes[i]);
                }

                return new string(outputChars);
            }
            return String.Empty;
        }

        private static String convertByteArrayToHexString(byte[] inputArray) {
            StringBuilder builder = new StringBuilder();
            String hexString;
            for (int i = 0; i < inputArray.Length; ++i) {
                // Pads to two digits and uppercases them; for example, byte 10 gives a, then 0a,
                // then 0A.
                hexString = inputArray[i].ToString("x");
                if (hexString.Length < 2) {
                    hexString = "0" + hexString;
                }

                builder.Append(hexString.ToUpper());
            }

            return builder.ToString();
        }

        private static byte[] convertHexStringToByteArray(String input) {
            // Odd-length input returns null.
            if ((input.Length % 2) != 0) {
                return null;
            }

            char[] inputChars = input.ToCharArray();
            byte[] outputArray = new byte[inputChars.Length / 2];
            char[] hexDigits = {'0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C',
                'D', 'E', 'F'};
            for (int i = 0; i < inputChars.Length; i += 2) {
                // Only uppercase digits are recognised, which matches the encoder's output. For
                // example, 3F gives 3 shifted left by 4, which is 48, plus 15, which makes 63.
                outputArray[i / 2] = (byte) ((Array.IndexOf(hexDigits, inputChars[i]) << 4)
                    + Array.IndexOf(hexDigits, inputChars[i + 1]));
            }

            return outputArray;
        }
        #endregion
    }
}
