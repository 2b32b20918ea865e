using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using Shared.Enums;

namespace Shared;

/// <summary>
/// The texts of one language. English is built in; another language is a text file of
/// "Name=Text" lines read by Load, where Name is a LanguageKey ("Sell=Verkaufen"), an enum value as
/// Type.Value ("StatType.MaxDC=Max. Angriff") or the English name of a game object
/// ("Sword=Schwert"). Lines starting with '#' and lines without '=' are skipped, and "\n" in a
/// text stands for a line break. Anything the file leaves out falls back to English.
/// </summary>
public class LanguageFile
{
    public string Name { get; }

    private readonly Dictionary<LanguageKey, string> Texts = new();
    private readonly Dictionary<string, string> Names = new(StringComparer.OrdinalIgnoreCase);

    public LanguageFile(string name)
    {
        Name = name;
    }

    public string this[LanguageKey key] => Texts.TryGetValue(key, out string text) ? text : GetEnglish(key);

    /// <summary>
    /// The display name of a game object (an item, map, monster, NPC, spell, set ...): the
    /// object's own name, or its translation when the file has one. Null gives an empty string.
    /// </summary>
    public string GetName(object value)
    {
        string name = value?.ToString() ?? string.Empty;

        return Names.TryGetValue(name, out string text) ? text : name;
    }

    /// <summary>
    /// The display text of an enum value: the file's "Type.Value" entry, else its Description
    /// attribute, else the value's name.
    /// </summary>
    public string GetEnumDescription(Enum value)
    {
        if (value == null) return string.Empty;

        if (Names.TryGetValue($"{value.GetType().Name}.{value}", out string text)) return text;

        System.Reflection.FieldInfo field = value.GetType().GetField(value.ToString());
        DescriptionAttribute description = field == null ? null : (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));

        return description?.Description ?? value.ToString();
    }

    public void Load(TextReader reader)
    {
        string line;

        while ((line = reader.ReadLine()) != null)
        {
            if (line.StartsWith("#")) continue;

            int index = line.IndexOf('=');
            if (index <= 0) continue;

            string name = line.Substring(0, index).Trim();
            string text = line.Substring(index + 1).Replace("\\n", "\n");

            if (Enum.TryParse(name, out LanguageKey key) && !int.TryParse(name, out _))
                Texts[key] = text;
            else
                Names[name] = text;
        }
    }

    /// <summary>
    /// The built-in English text: the entry in English when the key has one (texts with format
    /// parameters, questions, sentences), else the key's name split into words
    /// ("AutoSortInventory" gives "Auto Sort Inventory", "Game_Menu_MailButton" gives
    /// "Game Menu Mail Button").
    /// </summary>
    private static string GetEnglish(LanguageKey key)
    {
        if (English.TryGetValue(key, out string text)) return text;

        string name = key.ToString();
        StringBuilder builder = new StringBuilder(name.Length + 8);

        for (int i = 0; i < name.Length; i++)
        {
            char c = name[i];

            if (c == '_')
            {
                if (builder.Length > 0 && builder[builder.Length - 1] != ' ') builder.Append(' ');
                continue;
            }

            // A capital starts a new word after a small letter ("AutoSort"), or ends a run of
            // capitals when a small letter follows it ("NPCSell" gives "NPC Sell").
            if (char.IsUpper(c) && i > 0 && builder.Length > 0 && builder[builder.Length - 1] != ' ' &&
                (char.IsLower(name[i - 1]) || char.IsDigit(name[i - 1]) || (i + 1 < name.Length && char.IsLower(name[i + 1]) && char.IsUpper(name[i - 1]))))
                builder.Append(' ');

            builder.Append(c);
        }

        return builder.ToString();
    }

    private static readonly Dictionary<LanguageKey, string> English = new()
    {
    };
}
