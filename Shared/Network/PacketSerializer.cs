/*
 * Turns IPacket objects into length-prefixed binary frames and back, driven entirely by reflection
 * over each packet's properties. The static constructor scans the assembly that declares IPacket
 * and maps every non-abstract packet class to a 32-bit id hashed from its full name. Serialize and
 * Deserialize look types up in those two maps. Writing goes through WriteObject and the recursive
 * Write, and reading through ReadObject and the recursive Read. The two ladders must test types in
 * the same order and use the same byte widths, because nothing in a frame marks where one value
 * ends.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Drawing;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using Shared.DbModels;
using Shared.FlatDatabase;
using Shared.Network.Interfaces;

namespace Shared.Network;

/// <summary>
/// Writes packets as frames and reads them back. A frame is an int length (of what follows it), an
/// int type id and the body. The type id is a hash of the packet's full type name, so it stays the
/// same when packets are added or moved in the file. The body holds the public read/write
/// properties in ordinal name order, each written by its declared type:
/// primitives, enums (as their underlying type), strings, DateTime, TimeSpan, Point, Size, Color,
/// nullables, arrays, lists, dictionaries and nested models (property by property). A reference is
/// preceded by a flag saying whether it is null. A database object (<see cref="DbObject"/>) is
/// written as its Index and read back as the receiver's own object with that index, looked up in
/// the <see cref="DbContext"/> given to the reader.
/// </summary>
public static class PacketSerializer
{
    /// <summary>
    /// Both id maps are written only in the static constructor, so later Serialize and Deserialize
    /// calls just read them.
    /// </summary>
    private static readonly Dictionary<int, Type> TypesById = new();
    private static readonly Dictionary<Type, int> IdsByType = new();
    /// <summary>
    /// Filled lazily by GetProperties. Under contention GetOrAdd may run the factory more than once
    /// for a type, but every run builds the same ordered array.
    /// </summary>
    private static readonly ConcurrentDictionary<Type, PropertyInfo[]> PropertyCache = new();

    /// <summary>
    /// An exception thrown here reaches callers as a TypeInitializationException on the first use
    /// of PacketSerializer, and the class stays unusable after that.
    /// </summary>
    static PacketSerializer()
    {
        // Only types in this one assembly get ids. Nested models that do not implement IPacket get
        // no id and can travel only as properties of a packet.
        foreach (Type type in typeof(IPacket).Assembly.GetTypes())
        {
            if (type.IsAbstract || type.IsInterface || !typeof(IPacket).IsAssignableFrom(type)) continue;

            int id = GetTypeId(type);
            // Two names hashing alike would make frames unreadable; fail at start-up instead.
            if (TypesById.TryGetValue(id, out Type other))
                throw new InvalidOperationException($"Packet type id clash: {type.FullName} and {other.FullName}.");

            TypesById[id] = type;
            IdsByType[type] = id;
        }
    }

    /// <summary>FNV-1a hash of the full type name.</summary>
    public static int GetTypeId(Type type)
    {
        // 2166136261 is 0x811C9DC5. For a name beginning with 'S' (0x53), the first xor gives
        // 0x811C9D96 before the first multiply by 16777619. The product overflows uint and wraps
        // modulo 2^32 in an unchecked context.
        uint hash = 2166136261;
        foreach (byte b in Encoding.UTF8.GetBytes(type.FullName))
        {
            hash ^= b;
            hash *= 16777619;
        }
        // The cast reinterprets the bits, so hashes at or above 2^31 become negative ids. Renaming
        // a packet class or its namespace changes its id, so both ends need the same names.
        return (int)hash;
    }

    /// <summary>The whole frame, length prefix included.</summary>
    public static byte[] Serialize(IPacket packet)
    {
        using MemoryStream stream = new();
        using BinaryWriter writer = new(stream);

        // Reserves four bytes for the length, which is patched in once the body size is known.
        writer.Write(0);
        // Throws KeyNotFoundException for a type the static constructor did not register.
        writer.Write(IdsByType[packet.GetType()]);
        WriteObject(writer, packet.GetType(), packet);
        writer.Flush();

        byte[] data = stream.ToArray();
        // The length excludes its own four bytes. A packet with one int property gives a 12-byte
        // frame whose prefix holds 8 (4 for the id plus 4 for the int).
        BitConverter.GetBytes(data.Length - 4).CopyTo(data, 0);
        return data;
    }

    /// <summary>Reads a frame without its length prefix.</summary>
    public static IPacket Deserialize(byte[] frame, DbContext context)
    {
        using MemoryStream stream = new(frame);
        using BinaryReader reader = new(stream);

        // The caller has already stripped the length prefix, so the frame starts with the type id.
        // Reading stops after the last property of the resolved type.
        int id = reader.ReadInt32();
        if (!TypesById.TryGetValue(id, out Type type))
            throw new InvalidDataException($"Unknown packet type id {id}.");

        // The same context resolves DbObject references anywhere in the tree, including inside
        // lists, dictionaries and nested models.
        return (IPacket)ReadObject(reader, type, context);
    }

    private static PropertyInfo[] GetProperties(Type type)
    {
        // CanWrite is also true for a private setter, so GetSetMethod() is what limits this to
        // public setters. Ordinal order puts uppercase before lowercase, so PKPoints sorts before
        // Poisons. Adding or renaming a property shifts every field after it, so both ends need
        // the same class shape.
        return PropertyCache.GetOrAdd(type, t => t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.CanRead && p.CanWrite && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0)
            .OrderBy(p => p.Name, StringComparer.Ordinal)
            .ToArray());
    }

    private static void WriteObject(BinaryWriter writer, Type type, object value)
    {
        // Values follow one another with no names or tags. The reader relies on the same cached
        // order to know which property each byte run belongs to.
        foreach (PropertyInfo property in GetProperties(type))
            Write(writer, property.PropertyType, property.GetValue(value));
    }

    private static object ReadObject(BinaryReader reader, Type type, DbContext context)
    {
        // Models without a parameterless constructor are made empty; every property is set below.
        object value = type.IsValueType || type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null) != null
            ? Activator.CreateInstance(type, true)
            : FormatterServices.GetUninitializedObject(type);

        // Each read value replaces whatever an initializer such as = new() put there, and is null
        // when the null flag was false. For a value type the setters act on the boxed copy, which
        // is what gets returned.
        foreach (PropertyInfo property in GetProperties(type))
            property.SetValue(value, Read(reader, property.PropertyType, context));

        return value;
    }

    private static void Write(BinaryWriter writer, Type type, object value)
    {
        // Enums are written as their underlying integral type, so an int-based enum takes four
        // bytes and a byte-based one takes one.
        if (type.IsEnum)
        {
            WritePrimitive(writer, Enum.GetUnderlyingType(type), value);
            return;
        }

        if (type.IsPrimitive || type == typeof(decimal))
        {
            WritePrimitive(writer, type, value);
            return;
        }

        if (type == typeof(DateTime))
        {
            // ToBinary packs the ticks and the DateTimeKind into one Int64, so FromBinary restores
            // the Kind. A Local value is re-expressed in the reading machine's time zone.
            writer.Write(((DateTime)value).ToBinary());
            return;
        }

        if (type == typeof(TimeSpan))
        {
            writer.Write(((TimeSpan)value).Ticks);
            return;
        }

        if (type == typeof(Point))
        {
            Point point = (Point)value;
            writer.Write(point.X);
            writer.Write(point.Y);
            return;
        }

        if (type == typeof(Size))
        {
            Size size = (Size)value;
            writer.Write(size.Width);
            writer.Write(size.Height);
            return;
        }

        if (type == typeof(Color))
        {
            // Only the 32-bit ARGB value travels, so a named colour comes back as an unnamed Color
            // with the same components.
            writer.Write(((Color)value).ToArgb());
            return;
        }

        // Any other struct is written property by property with no null flag, since it cannot be
        // null. Nullable<T> is excluded so that it falls through to the flag below.
        if (type.IsValueType && Nullable.GetUnderlyingType(type) == null)
        {
            WriteObject(writer, type, value);
            return;
        }

        // From here on every value is preceded by one bool byte: false ends the value, and true
        // means its content follows. Nullable<T> and every reference type share this flag.
        writer.Write(value != null);
        if (value == null) return;

        // A boxed Nullable<T> holds the underlying value itself, so it uses the underlying type's
        // rule. An int? holding 5 takes 1 + 4 bytes.
        if (Nullable.GetUnderlyingType(type) is Type underlying)
        {
            Write(writer, underlying, value);
            return;
        }

        if (type == typeof(string))
        {
            // BinaryWriter writes a 7-bit-encoded byte length and then the UTF-8 bytes, so "abc"
            // costs 1 flag + 1 length + 3 bytes.
            writer.Write((string)value);
            return;
        }

        if (typeof(DbObject).IsAssignableFrom(type))
        {
            // Only the index travels. The reader reads it back as an Int32 and asks its DbContext
            // for the object of the declared type.
            writer.Write(((DbObject)value).Index);
            return;
        }

        if (type.IsArray)
        {
            Array array = (Array)value;
            Type elementType = type.GetElementType();
            writer.Write(array.Length);
            foreach (object item in array)
                Write(writer, elementType, item);
            return;
        }

        // Dictionaries are tested before lists because an IDictionary<K,V> interface property
        // would otherwise pass GetListType through IEnumerable<KeyValuePair<K,V>>. The value is
        // enumerated as a non-generic IDictionary, and each entry is written as key, then value.
        if (GetDictionaryTypes(type) is Type[] pairTypes)
        {
            IDictionary dictionary = (IDictionary)value;
            writer.Write(dictionary.Count);
            foreach (DictionaryEntry entry in dictionary)
            {
                Write(writer, pairTypes[0], entry.Key);
                Write(writer, pairTypes[1], entry.Value);
            }
            return;
        }

        if (GetListType(type) is Type itemType)
        {
            // A count is followed by each item, written under the element type from GetListType
            // rather than its runtime type. A null item in a reference-type list gets its own
            // false flag.
            IList list = (IList)value;
            writer.Write(list.Count);
            foreach (object item in list)
                Write(writer, itemType, item);
            return;
        }

        WriteObject(writer, type, value);
    }

    private static object Read(BinaryReader reader, Type type, DbContext context)
    {
        if (type.IsEnum)
            return Enum.ToObject(type, ReadPrimitive(reader, Enum.GetUnderlyingType(type)));

        if (type.IsPrimitive || type == typeof(decimal))
            return ReadPrimitive(reader, type);

        if (type == typeof(DateTime))
            return DateTime.FromBinary(reader.ReadInt64());

        if (type == typeof(TimeSpan))
            return TimeSpan.FromTicks(reader.ReadInt64());

        if (type == typeof(Point))
            return new Point(reader.ReadInt32(), reader.ReadInt32());

        if (type == typeof(Size))
            return new Size(reader.ReadInt32(), reader.ReadInt32());

        if (type == typeof(Color))
            return Color.FromArgb(reader.ReadInt32());

        if (type.IsValueType && Nullable.GetUnderlyingType(type) == null)
            return ReadObject(reader, type, context);

        if (!reader.ReadBoolean()) return null;

        if (Nullable.GetUnderlyingType(type) is Type underlying)
            return Read(reader, underlying, context);

        if (type == typeof(string))
            return reader.ReadString();

        // A DbObject can only be rebuilt through context, so Deserialize needs a context whenever
        // the packet tree holds one.
        if (typeof(DbObject).IsAssignableFrom(type))
            return context.FindObject(type, reader.ReadInt32());

        if (type.IsArray)
        {
            Type elementType = type.GetElementType();
            // The count comes first. A zero count gives an empty array, not null; null comes only
            // from a false flag.
            Array array = Array.CreateInstance(elementType, reader.ReadInt32());
            for (int i = 0; i < array.Length; i++)
                array.SetValue(Read(reader, elementType, context), i);
            return array;
        }

        if (GetDictionaryTypes(type) is Type[] pairTypes)
        {
            // An interface-typed property is filled with a new Dictionary<K,V>, and a concrete
            // type is created through its public parameterless constructor. A key repeated in a
            // frame keeps its last value, because the indexer overwrites.
            IDictionary dictionary = (IDictionary)Activator.CreateInstance(type.IsInterface ? typeof(Dictionary<,>).MakeGenericType(pairTypes) : type);
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                object key = Read(reader, pairTypes[0], context);
                dictionary[key] = Read(reader, pairTypes[1], context);
            }
            return dictionary;
        }

        if (GetListType(type) is Type itemType)
        {
            // An interface-typed property such as IReadOnlyList<T> is filled with a List<T>. A
            // concrete list type needs a public parameterless constructor.
            IList list = (IList)Activator.CreateInstance(type.IsInterface ? typeof(List<>).MakeGenericType(itemType) : type);
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
                list.Add(Read(reader, itemType, context));
            return list;
        }

        // Anything not matched above is a nested model, read property by property, which recurses
        // back into Read.
        return ReadObject(reader, type, context);
    }

    private static Type[] GetDictionaryTypes(Type type)
    {
        Type dictionary = FindGeneric(type, typeof(IDictionary<,>));
        // Null means the type neither is nor implements IDictionary<,>, and Read and Write then go
        // on to the list test.
        return dictionary?.GetGenericArguments();
    }

    /// <summary>The item type of List&lt;T&gt; or of a list interface (read back as a List&lt;T&gt;).</summary>
    private static Type GetListType(Type type)
    {
        // A concrete class must implement the non-generic IList to count as a list. Interfaces
        // skip that test and go straight to the generic search.
        if (!type.IsInterface && !typeof(IList).IsAssignableFrom(type)) return null;

        // IList<T> is tried first. An interface that only extends IEnumerable<T>, such as
        // IReadOnlyList<T>, is found by the second search.
        return FindGeneric(type, typeof(IList<>))?.GetGenericArguments()[0]
               ?? FindGeneric(type, typeof(IEnumerable<>))?.GetGenericArguments()[0];
    }

    private static Type FindGeneric(Type type, Type definition)
    {
        if (type.IsGenericType && type.GetGenericTypeDefinition() == definition) return type;

        // For an interface, GetInterfaces lists the interfaces it extends, so this also works for
        // interface-typed properties. The first match is taken.
        return type.GetInterfaces().FirstOrDefault(x => x.IsGenericType && x.GetGenericTypeDefinition() == definition);
    }

    private static void WritePrimitive(BinaryWriter writer, Type type, object value)
    {
        // IntPtr, UIntPtr and any other type whose TypeCode is Object reach the default case and
        // throw.
        switch (Type.GetTypeCode(type))
        {
            case TypeCode.Boolean: writer.Write(Convert.ToBoolean(value)); break;
            case TypeCode.Byte: writer.Write(Convert.ToByte(value)); break;
            case TypeCode.SByte: writer.Write(Convert.ToSByte(value)); break;
            case TypeCode.Int16: writer.Write(Convert.ToInt16(value)); break;
            case TypeCode.UInt16: writer.Write(Convert.ToUInt16(value)); break;
            case TypeCode.Int32: writer.Write(Convert.ToInt32(value)); break;
            case TypeCode.UInt32: writer.Write(Convert.ToUInt32(value)); break;
            case TypeCode.Int64: writer.Write(Convert.ToInt64(value)); break;
            case TypeCode.UInt64: writer.Write(Convert.ToUInt64(value)); break;
            case TypeCode.Single: writer.Write(Convert.ToSingle(value)); break;
            case TypeCode.Double: writer.Write(Convert.ToDouble(value)); break;
            case TypeCode.Decimal: writer.Write(Convert.ToDecimal(value)); break;
            // BinaryWriter writes a char as its UTF-8 bytes (one to three), and ReadChar decodes
            // them the same way.
            case TypeCode.Char: writer.Write(Convert.ToChar(value)); break;
            default: throw new NotSupportedException($"Cannot write {type}.");
        }
    }

    private static object ReadPrimitive(BinaryReader reader, Type type)
    {
        // Each case must consume exactly the width its WritePrimitive case wrote: bool 1, Int16 2,
        // Single 4 and Decimal 16 bytes.
        return Type.GetTypeCode(type) switch
        {
            TypeCode.Boolean => reader.ReadBoolean(),
            TypeCode.Byte => reader.ReadByte(),
            TypeCode.SByte => reader.ReadSByte(),
            TypeCode.Int16 => reader.ReadInt16(),
            TypeCode.UInt16 => reader.ReadUInt16(),
            TypeCode.Int32 => reader.ReadInt32(),
            TypeCode.UInt32 => reader.ReadUInt32(),
            TypeCode.Int64 => reader.ReadInt64(),
            TypeCode.UInt64 => reader.ReadUInt64(),
            TypeCode.Single => reader.ReadSingle(),
            TypeCode.Double => reader.ReadDouble(),
            TypeCode.Decimal => reader.ReadDecimal(),
            TypeCode.Char => reader.ReadChar(),
            _ => throw new NotSupportedException($"Cannot read {type}.")
        };
    }
}
