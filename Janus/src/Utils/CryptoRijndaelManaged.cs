/*
 * Encrypts a string with Crestron's RijndaelManaged using a key and IV from the caller, and
 * decrypts it back; both sides must use the same key and IV. Each method rejects null or empty
 * input with ArgumentNullException before it builds the cipher. Plaintext goes through a
 * StreamWriter into a CryptoStream over a MemoryStream, and back through a StreamReader.
 * ConsoleTest makes a fresh key and IV, round-trips a sample string and prints lengths and results
 * to the console. GenerateIV gives a fresh IV that a caller pairs with its own key.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Linq;
using Crestron.SimplSharp.CrestronIO;
using Crestron.SimplSharp;


namespace Janus.Utils
{
    public class CryptoRijndaelManaged
    {
        public static byte[] EncryptStringToBytes(string plainText, byte[] Key, byte[] IV)
        {
            // An empty string is rejected as well, so "" cannot be encrypted, and the exception is
            // ArgumentNullException even for empty input.
            if (plainText == null || plainText.Length <= 0)
            {
                throw new ArgumentNullException("plainText");
            }
            if (Key == null || Key.Length <= 0)
            {
                throw new ArgumentNullException("Key");
            }
            if (IV == null || IV.Length <= 0)
            {
                throw new ArgumentNullException("IV");
            }
            byte[] encrypted;
            using (var rijAlg = new global::Crestron.SimplSharp.Cryptography.RijndaelManaged())
            {
                rijAlg.Key = Key;
                rijAlg.IV = IV;

                // The encryptor is built from the key and IV just assigned, so any length check on
                // them happens here or in the assignments.
                global::Crestron.SimplSharp.Cryptography.ICryptoTransform encryptor = rijAlg.CreateEncryptor(rijAlg.Key, rijAlg.IV);

                using (var msEncrypt = new MemoryStream())
                {
                    using (var csEncrypt = new global::Crestron.SimplSharp.Cryptography.CryptoStream(msEncrypt, encryptor, global::Crestron.SimplSharp.Cryptography.CryptoStreamMode.Write))
                    {
                        // The writer is flushed before FlushFinalBlock so all buffered text
                        // reaches the crypto stream; it is disposed only after, as disposing it
                        // closes the crypto stream.
                        using (var swEncrypt = new StreamWriter(csEncrypt))
                        {
                            swEncrypt.Write(plainText);
                            swEncrypt.Flush();
                            csEncrypt.FlushFinalBlock();
                            // The array is taken after FlushFinalBlock, so it holds the padded
                            // last block as well as every full block.
                            encrypted = msEncrypt.ToArray();
                        }
                    }
                }
            }


            return encrypted;
        }

        public static string DecryptStringFromBytes(byte[] cipherText, byte[] Key, byte[] IV)
        {
            if (cipherText == null || cipherText.Length <= 0)
            {
                throw new ArgumentNullException("cipherText");
            }
            if (Key == null || Key.Length <= 0)
            {
                throw new ArgumentNullException("Key");
            }
            if (IV == null || IV.Length <= 0)
            {
                throw new ArgumentNullException("IV");
            }

            // Stays null only if an exception leaves the using blocks; a normal run replaces it
            // with the text that was read.
            string plaintext = null;
            using (var rijAlg = new global::Crestron.SimplSharp.Cryptography.RijndaelManaged())
            {
                rijAlg.Key = Key;
                rijAlg.IV = IV;

                global::Crestron.SimplSharp.Cryptography.ICryptoTransform decryptor = rijAlg.CreateDecryptor(rijAlg.Key, rijAlg.IV);
                // The ciphertext is wrapped in a MemoryStream that the CryptoStream reads and
                // decrypts as the reader pulls data.
                using (var msDecrypt = new MemoryStream(cipherText))
                {
                    using (var csDecrypt = new global::Crestron.SimplSharp.Cryptography.CryptoStream(msDecrypt, decryptor, global::Crestron.SimplSharp.Cryptography.CryptoStreamMode.Read))
                    {
                        using (var srDecrypt = new StreamReader(csDecrypt))
                        {
                            // ReadToEnd reads until the crypto stream ends, which also removes the
                            // padding added by encryption.
                            plaintext = srDecrypt.ReadToEnd();
                        }
                    }
                }
            }

            return plaintext;
        }

        /// <summary>
        /// Instance entry point that only runs the static console round trip.
        /// </summary>
        public void Test()
        {
            ConsoleTest();
        }

        public static void PrintLog(string msg)
        {
            CrestronConsole.PrintLine(msg);
        }

        /// <summary>
        /// A self-check that encrypts and decrypts with the same freshly generated key and IV;
        /// success shows up as matching Original and Round Trip lines.
        /// </summary>
        public static void ConsoleTest()
        {
            try
            {
                string original = "Here is some data to encrypt!";
                PrintLog("original length " + original.Length);


                // Create a new instance of the RijndaelManaged 
                // class.  This generates a new key and initialization  
                // vector (IV). 
                using (var myRijndael = new global::Crestron.SimplSharp.Cryptography.RijndaelManaged())
                {
                    myRijndael.GenerateKey();
                    // key is a 32 byte byte[]
                    PrintLog("key length " + myRijndael.Key.Length);

                    // base64 encoded - 32d with 0% padding = length 44
                    var key = Convert.ToBase64String(myRijndael.Key);
                    PrintLog("key  " + key);
                    PrintLog("key length  " + key.Length);

                    myRijndael.GenerateIV();
                    // base64 encoded - 16d with 0% padding = length 24
                    var iv = Convert.ToBase64String(myRijndael.IV);
                    PrintLog("IV  " + iv);
                    PrintLog("IV length  " + iv.Length);


                    // Encrypt the string to an array of bytes. 
                    byte[] encrypted = EncryptStringToBytes(original, myRijndael.Key, myRijndael.IV);
                    PrintLog("encrypted...");

                    // Decrypt the bytes to a string. 
                    string roundtrip = DecryptStringFromBytes(encrypted, myRijndael.Key, myRijndael.IV);

                    //Display the original data and the decrypted data.
                    PrintLog("Original:    " + original);
                    // The raw ciphertext bytes are decoded as text here, so this line prints
                    // arbitrary characters rather than a readable value.
                    PrintLog("Encrypted:    " + Encoding.Default.GetString(encrypted, 0, encrypted.Length));
                    PrintLog("Round Trip:  " + roundtrip);
                    PrintLog("Round Trip length:  " + roundtrip.Length);

                }

            }
            catch (Exception e)
            {
                // Failures are only printed to the console and are not rethrown, so callers cannot
                // tell the test failed.
                PrintLog("Error:  " + e.Message);
            }
        }

        /// <summary>
        /// Only the IV is kept from this cipher object; its key is never read, and the object is
        /// disposed after the IV is taken.
        /// </summary>
        public static byte[] GenerateIV()
        {
            byte[] iv;
            using (var rCipher = new global::Crestron.SimplSharp.Cryptography.RijndaelManaged())
            {
                rCipher.GenerateIV();
                iv = rCipher.IV;
            }
            return iv;
        }
    }
}
