/*
 * Encrypts and decrypts strings and byte arrays with Rijndael in CBC mode. Every method derives
 * the same 32-byte key from the PasswordHash and SaltKey constants through Rfc2898DeriveBytes and
 * uses the ASCII bytes of VIKey as the IV. Output of Encrypt or EncryptText is therefore read back
 * with Decrypt or DecryptText. Encryption pads with zero bytes to a 16-byte boundary, and
 * decryption removes no padding; only DecryptText trims it.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace DeviceData
{
    public class SecurityManager
    {
        private const String PasswordHash = "PASSWORD";
        private const String SaltKey = "SALT_KEY";
        /// <summary>
        /// Its ASCII bytes form the IV, which must be exactly 16 bytes to match Rijndael's default
        /// 128-bit block size, or CreateEncryptor and CreateDecryptor throw.
        /// </summary>
        private const String VIKey = "IV_PLACEHOLDER16";

        /// <summary>
        /// Encodes the text as UTF-8, encrypts it and returns Base64; a 5-byte string becomes one
        /// 16-byte block, which is 24 Base64 characters.
        /// </summary>
        public static String EncryptText( String plainText )
        {
            // Convert to byte array.
            byte[] plainData = Encoding.UTF8.GetBytes(plainText);

            // Derivate password
            Rfc2898DeriveBytes derivePassword = new Rfc2898DeriveBytes(PasswordHash, Encoding.ASCII.GetBytes(SaltKey));
            // Get Key
            byte[] keyBytes = derivePassword.GetBytes(256 / 8);

            RijndaelManaged symmetricKey = new RijndaelManaged();
            symmetricKey.Mode = CipherMode.CBC;
            // Zeros padding fills the last block with zero bytes and adds none when the length is
            // already a multiple of 16: 20 bytes encrypt to 32, and 32 stay 32.
            symmetricKey.Padding = PaddingMode.Zeros;           

            ICryptoTransform encryptor = symmetricKey.CreateEncryptor( keyBytes, Encoding.ASCII.GetBytes( VIKey ) );
            byte[] encryptedData = null;

            using ( MemoryStream ms = new MemoryStream() )
            {
                using ( CryptoStream cs = new CryptoStream( ms, encryptor, CryptoStreamMode.Write ) )
                {
                    cs.Write( plainData, 0, plainData.Length );
                    cs.FlushFinalBlock();
                    // Read after FlushFinalBlock, so the final padded block is already in the
                    // memory stream when the bytes are copied out.
                    encryptedData = ms.ToArray();
                    cs.Close();
                }
                ms.Close();
            }

            return Convert.ToBase64String( encryptedData );
        }

        /// <summary>
        /// Expects EncryptText's Base64 output; text that is not valid Base64 makes
        /// Convert.FromBase64String throw a FormatException.
        /// </summary>
        public static String DecryptText( String encryptedText )
        {
            // Convert from base64text to array
            byte[] encryptedData = Convert.FromBase64String(encryptedText);            

            // Derivate password
            Rfc2898DeriveBytes derivePassword = new Rfc2898DeriveBytes(PasswordHash, Encoding.ASCII.GetBytes(SaltKey));
            // Get key
            byte[] keyBytes = derivePassword.GetBytes(256 / 8);

            // Decrypt data with Rijndael
            RijndaelManaged symmetricKey = new RijndaelManaged();
            symmetricKey.Mode = CipherMode.CBC;
            // With no padding removed, the plaintext comes back at full block length, still ending
            // in the zeros that EncryptText added.
            symmetricKey.Padding = PaddingMode.None;     

           ICryptoTransform decryptor = symmetricKey.CreateDecryptor( keyBytes, Encoding.ASCII.GetBytes( VIKey ) );

            MemoryStream memoryStream = new MemoryStream(encryptedData);
            CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);

            // Without padding, the output cannot be longer than the input, so a buffer the size of
            // the ciphertext can hold it.
            byte[] plainData = new byte[ encryptedData.Length ];            
            int decryptedCount = cryptoStream.Read( plainData, 0, plainData.Length );

            memoryStream.Close();
            cryptoStream.Close();

            // Decodes only the bytes read, then trims trailing NUL characters, which strips the
            // zero padding; NUL characters at the end of the original text are trimmed with it.
            return Encoding.UTF8.GetString( plainData, 0, decryptedCount ).TrimEnd("\0".ToCharArray());
        }

        /// <summary>
        /// Same steps as EncryptText without the text and Base64 conversions; the result length is
        /// the input length rounded up to a multiple of 16.
        /// </summary>
        public static byte[] Encrypt(byte[] plainData)
        {
            // Derivate password
            Rfc2898DeriveBytes derivePassword = new Rfc2898DeriveBytes(PasswordHash, Encoding.ASCII.GetBytes(SaltKey));
            // Get Key
            byte[] keyBytes = derivePassword.GetBytes(256 / 8);

            RijndaelManaged symmetricKey = new RijndaelManaged();
            symmetricKey.Mode = CipherMode.CBC;
            symmetricKey.Padding = PaddingMode.Zeros;           

            ICryptoTransform encryptor = symmetricKey.CreateEncryptor( keyBytes, Encoding.ASCII.GetBytes( VIKey ) );
            byte[] encryptedData = null;

            using ( MemoryStream ms = new MemoryStream() )
            {
                using ( CryptoStream cs = new CryptoStream( ms, encryptor, CryptoStreamMode.Write ) )
                {
                    cs.Write( plainData, 0, plainData.Length );
                    cs.FlushFinalBlock();
                    encryptedData = ms.ToArray();
                    cs.Close();
                }
                ms.Close();
            }

            return encryptedData;
        }

        public static byte[] Decrypt(byte[] encryptedData)
        {          
            // Derivate password
            Rfc2898DeriveBytes derivePassword = new Rfc2898DeriveBytes(PasswordHash, Encoding.ASCII.GetBytes(SaltKey));
            // Get key
            byte[] keyBytes = derivePassword.GetBytes(256 / 8);

            // Decrypt data with Rijndael
            RijndaelManaged symmetricKey = new RijndaelManaged();
            symmetricKey.Mode = CipherMode.CBC;
            symmetricKey.Padding = PaddingMode.None;     

           ICryptoTransform decryptor = symmetricKey.CreateDecryptor( keyBytes, Encoding.ASCII.GetBytes( VIKey ) );

            MemoryStream memoryStream = new MemoryStream(encryptedData);
            CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);

            // The returned buffer is as long as the ciphertext, padding included: 5 encrypted
            // bytes come back as 16 bytes whose last 11 are zero, so the caller must know the real
            // length.
            byte[] plainData = new byte[ encryptedData.Length ];
            cryptoStream.Read( plainData, 0, plainData.Length );

            memoryStream.Close();
            cryptoStream.Close();

            return plainData;
        }
    }
}
