using System;
using System.IO;
using Culture;
using Help;
using Xunit;

namespace Tests
{
    public class HelpManagerTests
    {
        // The shipped help, as the build copies data/ next to the program.
        private static readonly string HelpFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", HelpManager.HELP_FOLDER);

        [Fact]
        public void EveryTopicOpensItsOwnPageInEveryLanguageOffered()
        {
            foreach (ILanguagePack languagePack in new CultureManager().LanguagesPacks)
            {
                foreach (HelpId helpId in Enum.GetValues(typeof(HelpId)))
                {
                    string page = HelpManager.GetHelpPage(HelpFolder, helpId, languagePack.LanguageCode);

                    Assert.True(page != null, helpId + " has no page in " + languagePack.LanguageCode);
                    Assert.Equal(Path.Combine(HelpFolder, languagePack.LanguageCode, helpId + ".html"), page);
                }
            }
        }

        [Fact]
        public void ALanguageWithoutHelpGivesNoPage()
        {
            // ShowHelp then returns false, and the main window says help is not available.
            Assert.Null(HelpManager.GetHelpPage(HelpFolder, HelpId.MIXER, "fra"));
            Assert.Null(HelpManager.GetHelpPage(HelpFolder, HelpId.MIXER, null));
        }
    }
}
