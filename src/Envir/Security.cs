/*
 * Builds a per-machine secret string from WMI hardware queries plus a random token kept in a file,
 * then uses it as the password for AES encryption and decryption of strings. CreateHardwareID must
 * run before Encrypt or Decrypt, because both derive their key from SecurityCode, which that
 * method sets. Encrypted output is Base64 of a 16-byte salt, a 16-byte IV and the AES-CBC
 * ciphertext, and Decrypt splits it back at the same offsets.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Management;
using System.IO;
using System.Text;
using Shared;

namespace Game.Envir;

public static class Security
{
    /// <summary>
    /// Key length in bytes, giving a 256-bit AES key; half of it, 16, is also the salt and IV
    /// length that Decrypt slices by.
    /// </summary>
    private const int Keysize = 32;
    /// <summary>
    /// PBKDF2 round count; Encrypt and Decrypt must use the same value, or strings encrypted
    /// earlier will no longer decrypt.
    /// </summary>
    private const int DerivationIterations = 2415;

    public static bool Completed { get; set; }
    /// <summary>
    /// Machine-specific password for key derivation; a change in any of its parts makes earlier
    /// ciphertexts undecryptable.
    /// </summary>
    public static string SecurityCode = string.Empty;

    #region Hardware ID
    public static void CreateHardwareID(string securityPath)
    {
        string processorID = string.Empty;
        string volumeSerial = string.Empty;
        string motherboardSerial = string.Empty;
        string mirSecurity = string.Empty;

        if (Completed)
            return;

        // Set before the queries, so any later call returns at once and SecurityCode is built only
        // once.
        Completed = true;

        try
        {
            // Takes only the first processor's ID; any exception here turns the part into the
            // literal "Failed", so the code string can still be built.
            using (var searcher = new ManagementObjectSearcher("Select ProcessorId From Win32_processor"))
            using (var mbs = searcher.Get())
                foreach (ManagementObject mo in mbs.OfType<ManagementObject>())
                {
                    processorID = mo["ProcessorId"].ToString() ?? "Failed";
                    break;
                }
        }
        catch
        {
            processorID = "Failed";
        }

        try
        {
            // Reads the serial number of volume C: only.
            using (var disk = new ManagementObject("win32_logicaldisk.deviceid=\"c:\""))
            {
                disk.Get();
                volumeSerial = disk["VolumeSerialNumber"].ToString() ?? "Failed";
            }
        }
        catch
        {
            volumeSerial = "Failed";
        }

        try
        {
            // Takes the serial number of the first baseboard returned.
            using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_BaseBoard"))
            using (var mbs = searcher.Get())
                foreach (ManagementObject mo in mbs.OfType<ManagementObject>())
                {
                    motherboardSerial = mo["SerialNumber"].ToString() ?? "Failed";
                    break;
                }
        }
        catch
        {
            motherboardSerial = "Failed";
        }

        try
        {
            // A random 10-character token is created on first run and read back on later runs, so
            // the code stays the same across runs on one machine.
            if (!File.Exists(securityPath))
            {
                mirSecurity = Functions.RandomString(10);
                File.WriteAllText(securityPath, mirSecurity);
            }
            else
                mirSecurity = File.ReadAllText(securityPath);
        }
        catch(Exception)
        {
          //ignore
        }

        // Shape is [cpu]-[volume]-[board]-[token]; each part is trimmed so stray whitespace from
        // WMI or the file does not change the code.
        SecurityCode = $"[{processorID.Trim()}]-[{volumeSerial.Trim()}]-[{motherboardSerial.Trim()}]-[{mirSecurity.Trim()}]";

        Completed = true;
    }
    #endregion

    #region Encryption

    #region Encrypt
    public static string Encrypt(string plainText)
    {
        // Null or empty input returns an empty string instead of ciphertext.
        if (string.IsNullOrEmpty(plainText))
            return string.Empty;

        // A fresh random salt and IV on each call, so encrypting the same text twice gives
        // different output.
        var salt = Generate256BitsOfRandomEntropy();
        var iv = Generate256BitsOfRandomEntropy();
        var plainTextBytes = Encoding.UTF8.GetBytes(plainText);

        // PBKDF2 with SHA-256 stretches SecurityCode and the salt into the 32-byte key.
        using (var password = new Rfc2898DeriveBytes(SecurityCode, salt, DerivationIterations,
                   HashAlgorithmName.SHA256))
        {
            var keyBytes = password.GetBytes(Keysize);

            using (var symmetricKey = Aes.Create())
            {
                symmetricKey.Mode = CipherMode.CBC;
                symmetricKey.Padding = PaddingMode.PKCS7;

                using (var encryptor = symmetricKey.CreateEncryptor(keyBytes, iv))
                using (var memoryStream = new MemoryStream())
                using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                {
                    cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
                    // Writes the final PKCS7-padded block; without it the last block would be
                    // missing from memoryStream.
                    cryptoStream.FlushFinalBlock();

                    // Layout is salt, IV, then ciphertext; for example, 5 bytes of text pad to one
                    // 16-byte block, giving 48 bytes before Base64.
                    var cipherTextBytes = salt.Concat(iv).ToArray().Concat(memoryStream.ToArray())
                        .ToArray();

                    memoryStream.Close();
                    cryptoStream.Close();

                    return Convert.ToBase64String(cipherTextBytes);
                }
            }
        }
    }
    #endregion

    #region Decrypt
    public static string Decrypt(string cipherText)
    {
        // Expects Encrypt's output; invalid Base64 throws FormatException, and a different
        // SecurityCode or altered data usually fails the padding check and throws.
        var cipherTextBytesWithSaltAndIv = Convert.FromBase64String(cipherText);

        // Salt is bytes 0-15, IV bytes 16-31, and the ciphertext everything from byte 32,
        // mirroring Encrypt's layout.
        var saltStringBytes = cipherTextBytesWithSaltAndIv.Take(Keysize / 2).ToArray();
        var ivStringBytes = cipherTextBytesWithSaltAndIv.Skip(Keysize / 2).Take(Keysize / 2).ToArray();
        var cipherTextBytes = cipherTextBytesWithSaltAndIv.Skip((Keysize / 2) * 2)
            .Take(cipherTextBytesWithSaltAndIv.Length - ((Keysize / 2) * 2)).ToArray();

        using (var password = new Rfc2898DeriveBytes(SecurityCode, saltStringBytes, DerivationIterations,
                   HashAlgorithmName.SHA256))
        {
            var keyBytes = password.GetBytes(Keysize);

            using (var symmetricKey = Aes.Create())
            {
                symmetricKey.Mode = CipherMode.CBC;
                symmetricKey.Padding = PaddingMode.PKCS7;

                using (var decryptor = symmetricKey.CreateDecryptor(keyBytes, ivStringBytes))
                using (var memoryStream = new MemoryStream(cipherTextBytes))
                using (var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                {
                    byte[] plainTextBytes;

                    using (var ms = new MemoryStream())
                    {
                        // Reading through cryptoStream decrypts the data and strips the padding.
                        cryptoStream.CopyTo(ms);
                        plainTextBytes = ms.ToArray();
                    }

                    memoryStream.Close();
                    cryptoStream.Close();

                    return Encoding.UTF8.GetString(plainTextBytes, 0, plainTextBytes.Length);
                }
            }
        }
    }
    #endregion

    static byte[] Generate256BitsOfRandomEntropy()
    {
        // Returns 16 random bytes, the length Decrypt expects for both salt and IV and the AES
        // block size the IV needs.
        return RandomNumberGenerator.GetBytes(16);
    }
    #endregion
}
