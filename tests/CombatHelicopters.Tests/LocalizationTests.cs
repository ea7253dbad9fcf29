using System;
using System.IO;
using System.Linq;
using CombatHelicopters.HUD;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class LocalizationTests
{
    private static void Write(string folder, string file, string text) => File.WriteAllText(Path.Combine(folder, file), text);

    [Fact]
    public void TextsLoadFromTheBundleAndFallBackToEnglish()
    {
        // A fresh folder per run, deleted again in the finally block.
        var folder = Directory.CreateTempSubdirectory().FullName;
        // The bundle maps each name to its file. "broken" points at truncated XML.
        Write(folder, Localization.BundleName, "LocalizationCollection=collection.json\nenglish=english.xml\npolish=polish.xml\n" +
                                             "broken=broken.xml\nenglish.missions.xml=english.missions.xml");
        Write(folder, "collection.json", "{ \"BaseFiles\": [ \"english\", \"polish\", \"broken\" ], \"MissionFiles\": [ \"english.missions\" ] }");
        Write(folder, "english.xml", "<language><text code=\"Test.Hello\">Hello</text><text code=\"Test.OnlyEnglish\">Only english</text>" +
                                     "<text code=\"Test.Lines\">one\\ntwo</text></language>");
        Write(folder, "polish.xml", "<language><text code=\"Test.Hello\">Cześć, łódka</text></language>");
        Write(folder, "broken.xml", "<language><text code=\"Test.Hello\">");
        Write(folder, "english.missions.xml", "<language><text code=\"Test.Hello\">Mission hello</text>" +
                                              "<text code=\"Test.Mission\">Mission text</text></language>");
        try
        {
            // Loading reads from this folder. It is reset to null afterwards so other tests are
            // unaffected.
            Application.streamingAssetsPath = folder;
            var loading = Localization.LoadAllAsync();
            // The loader is drained synchronously instead of running as a coroutine.
            while (loading.MoveNext()) { }

            Localization.SetLanguage("polish");
            // The expected text has "l" where the file has "ł", so the loaded text is not returned
            // verbatim.
            Assert.Equal("Cześć, lódka", Localization.Get("Test.Hello"));
            Assert.Equal("Only english", Localization.Get("Test.OnlyEnglish"));
            // A key missing from the Polish file falls back to the English file and to the mission
            // file. The Polish Test.Hello still beats the mission one.
            Assert.Equal("Mission text", Localization.Get("Test.Mission"));
            Assert.Equal("given", Localization.Get("Test.Nowhere", "given"));
            // A missing key gives the caller's default when one is passed, and "tr_err" otherwise.
            Assert.Equal("tr_err", Localization.Get("Test.Nowhere"));

            // A language whose file does not parse falls back to English and is never listed.
            Localization.SetLanguage("broken");
            Assert.Equal("english", Localization.CurrentLanguage);
            Assert.Equal("Hello", Localization.Get("Test.Hello"));
            // A literal \n in the XML becomes CRLF.
            Assert.Equal("one\r\ntwo", Localization.Get("Test.Lines"));
            Assert.DoesNotContain("broken", Localization.GetAvailableLanguages());
        }
        finally
        {
            Application.streamingAssetsPath = null;
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void TheEnglishAndRussianFilesHoldTheSameKeys() => BootTests.Isolated(GetType(), nameof(SameKeys));

    public static void SameKeys()
    {
        var root = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(root, "002_CombatHelicopters", "StreamingAssets"))) root = Path.GetDirectoryName(root);
        Application.streamingAssetsPath = Path.Combine(root, "002_CombatHelicopters", "StreamingAssets");
        var loading = Localization.LoadAllAsync();
        while (loading.MoveNext()) { }
        // Sorted so that only the set of keys is compared, not their order.
        Assert.Equal(Localization.GetAvailableCodes("english").Order(), Localization.GetAvailableCodes("russian").Order());
    }
}
