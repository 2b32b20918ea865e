using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Shared.Services;

/// <summary>
/// Named settings kept in one JSON file per service name ("&lt;name&gt;.json" beside the program).
/// The file is read when the service is made and written by SaveSettings.
/// </summary>
public class SettingsService
{
    /// <summary>
    /// Lists and objects read from the file replace a setting's defaults instead of adding to them.
    /// </summary>
    private static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings
    {
        ObjectCreationHandling = ObjectCreationHandling.Replace,
    });

    private readonly LogService LogService;
    private readonly JObject Settings;

    public string FilePath { get; }

    public SettingsService(LogService logService, string name)
    {
        LogService = logService;
        FilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name + ".json");
        Settings = Load();
    }

    private JObject Load()
    {
        if (!File.Exists(FilePath)) return new JObject();

        // A damaged file is reported and the defaults are used, so the game still starts.
        try
        {
            return JObject.Parse(File.ReadAllText(FilePath));
        }
        catch (JsonException ex)
        {
            LogService.AddException(ex);
            return new JObject();
        }
    }

    /// <summary>
    /// The saved value, or <paramref name="defaultValue"/> when the key is missing or no longer
    /// reads as <typeparamref name="T"/>.
    /// </summary>
    public T GetSetting<T>(string key, T defaultValue)
    {
        if (!Settings.TryGetValue(key, out JToken token)) return defaultValue;

        try
        {
            return token.ToObject<T>(Serializer);
        }
        catch (Exception ex) when (ex is JsonException or ArgumentException or FormatException)
        {
            LogService.AddException(ex);
            return defaultValue;
        }
    }

    public void SetSetting<T>(string key, T value)
    {
        Settings[key] = value == null ? JValue.CreateNull() : JToken.FromObject(value, Serializer);
    }

    public void SaveSettings()
    {
        File.WriteAllText(FilePath, Settings.ToString(Formatting.Indented));
    }
}
