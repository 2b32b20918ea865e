// Stand-in for .NET members that net48 lacks: Random.Shared, Random.NextInt64, Math.Clamp,
// Enum.GetValues<T>(), int.TryParse(string, IFormatProvider, out int), string.Contains(string, StringComparison), string.Split(char, StringSplitOptions)
// and StringSplitOptions.TrimEntries, each doing what the .NET member does.
using System.Security.Cryptography;

namespace System;

public static class SystemExtensions
{
    [ThreadStatic] private static Random _shared;
    private static int _seed = Environment.TickCount;

    extension(Random)
    {
        /// <summary>A Random for the calling thread (the .NET one is thread-safe; one per thread is).</summary>
        public static Random Shared => _shared ??= new Random(Threading.Interlocked.Increment(ref _seed));
    }

    extension(Random random)
    {
        /// <summary>A non-negative long less than maxValue (0 when maxValue is 0).</summary>
        public long NextInt64(long maxValue)
        {
            if (maxValue < 0) throw new ArgumentOutOfRangeException(nameof(maxValue));
            if (maxValue <= 1) return 0;

            byte[] buffer = new byte[8];
            ulong range = (ulong)maxValue, limit = ulong.MaxValue - ulong.MaxValue % range, value;
            do
            {
                random.NextBytes(buffer);
                value = BitConverter.ToUInt64(buffer, 0);
            } while (value >= limit);
            return (long)(value % range);
        }
    }

    extension(Math)
    {
        public static int Clamp(int value, int min, int max)
        {
            if (min > max) throw new ArgumentException($"'{min}' cannot be greater than {max}.");
            return value < min ? min : value > max ? max : value;
        }
    }

    extension(int)
    {
        /// <summary>Parses an integer in the provider's format (NumberStyles.Integer), as .NET 7 does.</summary>
        public static bool TryParse(string s, IFormatProvider provider, out int result)
            => int.TryParse(s, Globalization.NumberStyles.Integer, provider, out result);
    }

    extension(Enum)
    {
        public static TEnum[] GetValues<TEnum>() where TEnum : struct, Enum => (TEnum[])Enum.GetValues(typeof(TEnum));
    }

    extension(RandomNumberGenerator)
    {
        public static byte[] GetBytes(int count)
        {
            byte[] data = new byte[count];
            using RandomNumberGenerator rng = RandomNumberGenerator.Create();
            rng.GetBytes(data);
            return data;
        }
    }

    extension(StringSplitOptions)
    {
        /// <summary>The .NET value (2): trim white space from each substring.</summary>
        public static StringSplitOptions TrimEntries => (StringSplitOptions)2;
    }

    extension(string text)
    {
        public bool Contains(string value, StringComparison comparisonType) => text.IndexOf(value, comparisonType) >= 0;

        public string[] Split(char separator, StringSplitOptions options)
        {
            bool trim = (options & StringSplitOptions.TrimEntries) != 0;
            bool removeEmpty = (options & StringSplitOptions.RemoveEmptyEntries) != 0;

            string[] parts = text.Split(separator);
            List<string> result = new(parts.Length);
            foreach (string part in parts)
            {
                string entry = trim ? part.Trim() : part;
                if (removeEmpty && entry.Length == 0) continue;
                result.Add(entry);
            }
            return result.ToArray();
        }
    }
}
