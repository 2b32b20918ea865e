/*
 * Checks LanguageFile: loading key=value lines over built-in English, fallback for keys a file
 * lacks, lookups of item names and enum values, and GameLanguage's parsing of typed class names.
 */
using System.IO;
using Shared;
using Shared.Enums;
using Xunit;

namespace Game.Tests.Game;

public class LanguageFileTests
{
    private static LanguageFile Load(string text)
    {
        LanguageFile file = new LanguageFile("Test");
        file.Load(new StringReader(text));
        return file;
    }

    [Fact]
    public void TranslationOverridesTheBuiltInTextAndMissingKeysStayEnglish()
    {
        // The comment line and the line with no '=' are skipped, and the escaped \n in a value
        // becomes a real newline.
        LanguageFile file = Load("# comment\nSell=Verkaufen\nGroupJoin={0} ist beigetreten.\\nWillkommen\nnot a line\n");

        Assert.Equal("Verkaufen", file[LanguageKey.Sell]);
        Assert.Equal("{0} ist beigetreten.\nWillkommen", file[LanguageKey.GroupJoin]);
        // Store is not in the file, so it gives the same text as a fresh English file.
        Assert.Equal(new LanguageFile("English")[LanguageKey.Store], file[LanguageKey.Store]);
    }

    [Fact]
    public void EnglishTextsKeepTheirParametersAndOtherKeysAreSplitIntoWords()
    {
        LanguageFile english = new LanguageFile("English");

        Assert.Equal("Ann has joined the group.", Functions.TryFormat(english[LanguageKey.GroupJoin], "Ann"));
        // The text uses only arguments 1 and 2, and 1500 comes out with a thousands separator.
        Assert.Equal("You gained 1,500 Gold.", Functions.TryFormat(english[LanguageKey.GetExperience], 1, 1500, "Gold"));
        // Keys with no English text become their name split at capitals, AutoSort to "Auto Sort".
        Assert.Equal("Auto Sort", english[LanguageKey.AutoSort]);
        Assert.Equal("Guild Storage Items", english[LanguageKey.GuildStorageItems]);
    }

    [Fact]
    public void NamesAndEnumValuesUseTheFileElseTheirOwnText()
    {
        // Names are looked up by their exact text and enum values by "Type.Value"; anything
        // missing gives its own text, and a null name gives an empty string.
        LanguageFile file = Load("Wooden Sword=Holzschwert\nMirClass.Warrior=Krieger\n");

        Assert.Equal("Holzschwert", file.GetName("Wooden Sword"));
        Assert.Equal("Iron Sword", file.GetName("Iron Sword"));
        Assert.Equal(string.Empty, file.GetName(null));
        Assert.Equal("Krieger", file.GetEnumDescription(MirClass.Warrior));
        Assert.Equal("Wizard", file.GetEnumDescription(MirClass.Wizard));
    }

    [Fact]
    public void TypedClassNamesIgnoreCaseAndAnythingElseIsNone()
    {
        // Input is trimmed and matched ignoring case; unknown names, numeric text and null all
        // give None.
        Assert.Equal(MirClass.Taoist, GameLanguage.ConvertClassFromText("  taoist "));
        Assert.Equal(MirClass.None, GameLanguage.ConvertClassFromText("Archer"));
        Assert.Equal(MirClass.None, GameLanguage.ConvertClassFromText("2"));
        Assert.Equal(MirClass.None, GameLanguage.ConvertClassFromText(null));
    }
}
