/*
 * Checks CultureManager's language packs against the texts the program asks for. The first tests
 * pin selection by code with its fallback, the bracketed marker for a missing text, and the five
 * button labels. The largest test scans the sources for GetString calls with literal codes, sorts
 * them into main and wizard codes, fails listing every pack and code without a text, then runs
 * each text through string.Format.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Culture;
using Xunit;

namespace Tests
{
    public class CultureManagerTests
    {
        /// <summary>
        /// Kept in the same order as the main packs: the first test compares their codes as ordered
        /// sequences.
        /// </summary>
        private static readonly ILanguagePack[] WizardPacks =
        {
            new CompleteSetup_ChineseLanguage(), new CompleteSetup_GermanLanguage(), new CompleteSetup_EnglishLanguage(),
            new CompleteSetup_ItalianLanguage(), new CompleteSetup_SpanishLanguage(),
        };

        [Fact]
        public void LanguageCodeSelectsThePackAndAnUnknownCodeFallsBackToTheFirst()
        {
            CultureManager cultureManager = new CultureManager();

            cultureManager.LanguageCode = "ita";
            Assert.IsType<ItalianLanguage>(cultureManager.LanguagePack);
            Assert.Equal("Sì", CultureManager.GetString(cultureManager.LanguagePack, "91.0"));

            // Like the wizard's LoadLanguagePack: an unknown code takes entry 0, and the manager
            // then reports that pack's code, which the wizard is opened with.
            cultureManager.LanguageCode = "fra";
            Assert.Same(cultureManager.LanguagesPacks[0], cultureManager.LanguagePack);
            Assert.Equal(cultureManager.LanguagesPacks[0].LanguageCode, cultureManager.LanguageCode);

            // Every language offered in the settings has its wizard pack under the same code.
            Assert.Equal(cultureManager.LanguagesPacks.Select(p => p.LanguageCode), WizardPacks.Select(p => p.LanguageCode));
        }

        [Fact]
        public void GetStringGivesTheTextOrAVisibleMarker()
        {
            ILanguagePack english = new EnglishLanguage();
            Assert.Equal("Triggers", CultureManager.GetString(english, "trg.1.0.0"));
            Assert.Equal("Back", CultureManager.GetString(new CompleteSetup_EnglishLanguage(), "BTN_back"));
            // A missing code, or a null pack, gives the code in square brackets, so an absent text
            // shows on screen.
            Assert.Equal("[no.such.code]", CultureManager.GetString(english, "no.such.code"));
            Assert.Equal("[6.2.2]", CultureManager.GetString(null, "6.2.2"));
        }

        [Fact]
        public void GetButtonsStringGivesOkYesNoCancelClose()
        {
            Assert.Equal(new[] { "OK", "Yes", "No", "Cancel", "Close" }, CultureManager.GetButtonsString(new EnglishLanguage()));
            Assert.Equal(new[] { "OK", "Ja", "Nein", "Abbrechen", "Schließen" }, CultureManager.GetButtonsString(new CompleteSetup_GermanLanguage()));
            // Even with no pack there are five labels.
            Assert.Equal(5, CultureManager.GetButtonsString(null).Length);
        }

        /// <summary>
        /// Reads every CultureManager.GetString call with a literal code from the program's source.
        /// The wizard pages use the wizard packs and hand them on to CopyPanel and
        /// FeatureVolatileDefaultPanel; everything else (WizardWindow too) uses the main packs.
        /// </summary>
        [Fact]
        public void EveryCodeTheProgramAsksForHasATextInEveryPack()
        {
            string src = FindSourceFolder();
            // Seeded with codes that the main packs must hold besides those the scan finds.
            HashSet<string> mainCodes = new HashSet<string> { "1.1.0", "1.1.1", "wiz.2.1.0", "wiz.2.1.1", "1.3.4.1", "1.3.4.2", "1.3.4.3", "1.3.4.4" };
            HashSet<string> wizardCodes = new HashSet<string>();
            // Matches a call whose first argument has no comma or quote and whose second is a lone
            // string literal: GetString(pack, "6.2.2") yields 6.2.2, while a code held in a
            // variable or built by concatenation is not seen.
            Regex call = new Regex(@"CultureManager\.GetString\(\s*[^,""]*,\s*""([^""]+)""\s*\)");
            foreach (string file in Directory.GetFiles(src, "*.cs", SearchOption.AllDirectories))
            {
                // The path relative to the source folder, with forward slashes so the checks below
                // match on every platform.
                string path = file.Substring(src.Length + 1).Replace('\\', '/');
                bool wizard = path.StartsWith("Controls/Wizard/") && !path.EndsWith("WizardWindow.xaml.cs");
                bool both = path == "Controls/CopyPanel.cs" || path == "Controls/Feature/FeatureVolatileDefaultPanel.cs";
                foreach (Match m in call.Matches(File.ReadAllText(file)))
                {
                    (wizard ? wizardCodes : mainCodes).Add(m.Groups[1].Value);
                    if (both) { wizardCodes.Add(m.Groups[1].Value); }
                }
            }
            // A broken pattern or an emptied source folder would leave the sets nearly empty and
            // let the missing-text check pass, so too few codes fails here.
            Assert.True(mainCodes.Count > 300 && wizardCodes.Count > 150);

            List<string> missing = new List<string>();
            foreach (ILanguagePack pack in new CultureManager().LanguagesPacks)
            {
                // Each gap is named by pack type and code, so one failure lists them all.
                missing.AddRange(mainCodes.Where(c => !pack.Strings.ContainsKey(c)).Select(c => pack.GetType().Name + " " + c));
            }
            foreach (ILanguagePack pack in WizardPacks)
            {
                missing.AddRange(wizardCodes.Where(c => !pack.Strings.ContainsKey(c)).Select(c => pack.GetType().Name + " " + c));
            }
            Assert.Empty(missing);

            // Some texts are string.Format templates: none may hold a brace that breaks the format.
            foreach (ILanguagePack pack in new CultureManager().LanguagesPacks.Concat(WizardPacks))
            {
                foreach (string text in pack.Strings.Values)
                {
                    // With three arguments, a lone brace or an index above {2} throws
                    // FormatException and fails the test; a text like "{0} of {1}" passes.
                    string.Format(text, "a", "b", "c");
                }
            }
        }

        private static string FindSourceFolder()
        {
            DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Climbs from the test's output folder until one holding bitDrive/src is found;
            // reaching the root leaves dir null and fails the test.
            while (dir != null && !Directory.Exists(Path.Combine(dir.FullName, "bitDrive", "src")))
            {
                dir = dir.Parent;
            }
            Assert.NotNull(dir);
            return Path.Combine(dir.FullName, "bitDrive", "src");
        }
    }
}
