using System.Security.Cryptography;
using System.Text;

namespace Shared.FlatDatabase;

/// <summary>
/// SystemData.bin is kept encrypted with the key in SystemData.key beside it. An encrypted file
/// is the header "SDENC1", a 16-byte IV and the data under AES-256-CBC, whose key is the SHA-256
/// of the key text.
/// </summary>
public static class SystemDataEncryption
{
    public const string KeyFileName = "SystemData.key";

    private static readonly byte[] Header = Encoding.ASCII.GetBytes("SDENC1");

    /// <summary>True once a key has been read or made.</summary>
    public static bool Enabled { get; private set; }

    public static string Key { get; private set; }

    /// <summary>Reads the key from SystemData.key in the folder; without the file, encryption is off.</summary>
    public static void ConfigureFromDatabaseFolder(string folder)
    {
        string path = Path.Combine(folder, KeyFileName);

        Key = File.Exists(path) ? File.ReadAllText(path).Trim() : null;
        Enabled = !string.IsNullOrWhiteSpace(Key);
    }

    /// <summary>Makes a new random key, writes it to SystemData.key in the folder and uses it.</summary>
    public static void CreateKey(string folder)
    {
        byte[] bytes = new byte[32];
        using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            random.GetBytes(bytes);

        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, KeyFileName), Convert.ToBase64String(bytes));

        ConfigureFromDatabaseFolder(folder);
    }

    public static bool IsEncryptedFile(string path)
    {
        byte[] start = new byte[Header.Length];

        using FileStream stream = File.OpenRead(path);

        return stream.Read(start, 0, start.Length) == start.Length && start.SequenceEqual(Header);
    }

    public static byte[] Encrypt(byte[] data)
    {
        using Aes aes = CreateAes();
        aes.GenerateIV();

        using MemoryStream output = new();
        output.Write(Header, 0, Header.Length);
        output.Write(aes.IV, 0, aes.IV.Length);

        using (ICryptoTransform encryptor = aes.CreateEncryptor())
        {
            byte[] cipher = encryptor.TransformFinalBlock(data, 0, data.Length);
            output.Write(cipher, 0, cipher.Length);
        }

        return output.ToArray();
    }

    /// <summary>Throws InvalidDataException for data without the header or under another key.</summary>
    public static byte[] Decrypt(byte[] data)
    {
        if (data.Length < Header.Length + 16 || !data.Take(Header.Length).SequenceEqual(Header))
            throw new InvalidDataException("The data is not encrypted system data.");

        using Aes aes = CreateAes();
        aes.IV = data.Skip(Header.Length).Take(16).ToArray();

        using ICryptoTransform decryptor = aes.CreateDecryptor();

        try
        {
            return decryptor.TransformFinalBlock(data, Header.Length + 16, data.Length - Header.Length - 16);
        }
        catch (CryptographicException ex)
        {
            throw new InvalidDataException("The system data does not open with this key.", ex);
        }
    }

    private static Aes CreateAes()
    {
        if (!Enabled)
            throw new InvalidOperationException("No SystemData.key has been configured.");

        Aes aes = Aes.Create();
        using SHA256 sha = SHA256.Create();
        aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(Key));
        aes.Mode = CipherMode.CBC;
        aes.Padding = PaddingMode.PKCS7;

        return aes;
    }
}
