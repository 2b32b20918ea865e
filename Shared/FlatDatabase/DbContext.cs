using System.Collections;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Shared.DbModels;
using Shared.FlatDatabase.Interfaces;
using Shared.Services;

namespace Shared.FlatDatabase;

public enum DbContextMode
{
    /// <summary>Reads the database and never writes it (the client).</summary>
    LoadOnly,
    /// <summary>Reads and writes the database (the server that builds the world).</summary>
    LoadSave,
}

/// <summary>
/// The game database: one table of rows per DbObject type, read from the encrypted
/// SystemData.bin in the settings' DatabasePath. The file, once decrypted, is a UTF-8 JSON object
/// with one array per type name; each row is an object of its properties, where a linked row is
/// written as its Index and a list of linked rows as an array of Indexes.
/// </summary>
public class DbContext
{
    public const string SystemDataFileName = "SystemData.bin";

    private static readonly Type[] TableTypes = typeof(DbObject).Assembly.GetTypes()
        .Where(x => x.IsSubclassOf(typeof(DbObject)) && !x.IsAbstract)
        .OrderBy(x => x.Name, StringComparer.Ordinal).ToArray();

    private static readonly JsonSerializer Serializer = JsonSerializer.CreateDefault();

    private readonly Dictionary<Type, SortedDictionary<int, DbObject>> Tables = TableTypes.ToDictionary(x => x, x => new SortedDictionary<int, DbObject>());

    public DbContextMode Mode { get; }
    public IDbContextSettings Settings { get; }

    public string SystemDataPath => Path.Combine(Settings.DatabasePath, SystemDataFileName);

    /// <summary>
    /// The players' own data (userDataFileName) stays with the server, which keeps it in memory,
    /// so neither it nor the clock is read here.
    /// </summary>
    public DbContext(TimeService timeService, DbContextMode mode, IDbContextSettings settings, string userDataFileName)
    {
        Mode = mode;
        Settings = settings;
    }

    public IEnumerable<T> GetItems<T>() where T : DbObject => Tables[typeof(T)].Values.Cast<T>();

    /// <summary>The row of this type with this index, or null.</summary>
    public T FindObject<T>(long index) where T : DbObject => (T)FindObject(typeof(T), index);

    public DbObject FindObject(Type type, long index)
    {
        return Tables.TryGetValue(type, out SortedDictionary<int, DbObject> table) && index is > 0 and <= int.MaxValue && table.TryGetValue((int)index, out DbObject row) ? row : null;
    }

    /// <summary>Adds a new row with the next free index of its type.</summary>
    public T CreateObject<T>() where T : DbObject, new()
    {
        SortedDictionary<int, DbObject> table = Tables[typeof(T)];
        T row = new() { Index = table.Count == 0 ? 1 : table.Keys.Last() + 1 };
        table[row.Index] = row;

        return row;
    }

    public void Load()
    {
        byte[] data = SystemDataEncryption.Decrypt(File.ReadAllBytes(SystemDataPath));
        JObject document = JObject.Parse(Encoding.UTF8.GetString(data));

        foreach (SortedDictionary<int, DbObject> table in Tables.Values)
            table.Clear();

        // Every row exists before any is filled, so links can point forwards.
        foreach (Type type in TableTypes)
        {
            if (document[type.Name] is not JArray rows) continue;

            foreach (JObject row in rows.Cast<JObject>())
            {
                DbObject item = (DbObject)Activator.CreateInstance(type);
                item.Index = (int)row[nameof(DbObject.Index)];
                Tables[type][item.Index] = item;
            }
        }

        foreach (Type type in TableTypes)
        {
            if (document[type.Name] is not JArray rows) continue;

            foreach (JObject row in rows.Cast<JObject>())
            {
                DbObject item = Tables[type][(int)row[nameof(DbObject.Index)]];

                foreach (PropertyInfo property in GetColumns(type))
                    if (row.TryGetValue(property.Name, out JToken value))
                        property.SetValue(item, ReadValue(property.PropertyType, value));
            }
        }
    }

    /// <summary>Writes every table to SystemData.bin, encrypted with the configured key.</summary>
    public void Save()
    {
        if (Mode == DbContextMode.LoadOnly)
            throw new InvalidOperationException("This database is open for loading only.");

        JObject document = new();

        foreach (Type type in TableTypes)
        {
            JArray rows = new();

            foreach (DbObject item in Tables[type].Values)
            {
                JObject row = new() { [nameof(DbObject.Index)] = item.Index };

                foreach (PropertyInfo property in GetColumns(type))
                    row[property.Name] = WriteValue(property.GetValue(item));

                rows.Add(row);
            }

            document[type.Name] = rows;
        }

        Directory.CreateDirectory(Settings.DatabasePath);
        File.WriteAllBytes(SystemDataPath, SystemDataEncryption.Encrypt(Encoding.UTF8.GetBytes(document.ToString(Formatting.None))));
    }

    /// <summary>The saved properties: public, writable and not marked JsonIgnore (client-side links).</summary>
    private static IEnumerable<PropertyInfo> GetColumns(Type type)
    {
        return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(x => x.CanRead && x.CanWrite && x.Name != nameof(DbObject.Index) && x.GetIndexParameters().Length == 0 && !x.IsDefined(typeof(JsonIgnoreAttribute)));
    }

    private static JToken WriteValue(object value)
    {
        switch (value)
        {
            case null:
                return JValue.CreateNull();
            case DbObject row:
                return row.Index;
            case IList list when IsRowList(value.GetType()):
                return new JArray(list.Cast<DbObject>().Select(x => x.Index));
            default:
                return JToken.FromObject(value, Serializer);
        }
    }

    private object ReadValue(Type type, JToken value)
    {
        if (value.Type == JTokenType.Null) return null;

        if (typeof(DbObject).IsAssignableFrom(type))
            return FindObject(type, (int)value);

        if (IsRowList(type))
        {
            IList list = (IList)Activator.CreateInstance(type);
            Type rowType = type.GetGenericArguments()[0];

            foreach (JToken index in value)
                list.Add(FindObject(rowType, (int)index));

            return list;
        }

        return value.ToObject(type, Serializer);
    }

    private static bool IsRowList(Type type)
    {
        return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) && typeof(DbObject).IsAssignableFrom(type.GetGenericArguments()[0]);
    }
}
