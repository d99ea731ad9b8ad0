using System.Globalization;
using System.Threading;
using Selmetra.Thermography.IRAccess.Language;
using Xunit;

namespace Selmetra.Tests
{
    public class LanguageTests
    {
        [Fact]
        public void UsedPhrasesHaveEnglishTexts()
        {
            Assert.Equal("Cancel", LanguageLookup.GetTranslationStatic("CANCEL", LanguageLookup.EN));
            // Callers fill "%1"/"%2" with Replace, and file filters are used as they come.
            Assert.Equal("Processing image 3 of 7", LanguageLookup.GetTranslationStatic("PROCESSING_IMAGE_PERCENT_1_OF_PERCENT_2", "en").Replace("%1", "3").Replace("%2", "7"));
            Assert.Equal("isw", LanguageLookup.GetTranslationStatic("FILESPEC_FILTERSPEC_ISW", "en").Trim('*', '.'));
        }

        [Fact]
        public void UnsupportedUILanguageFallsBackToEnglish()
        {
            CultureInfo before = Thread.CurrentThread.CurrentUICulture;
            try
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("fr-FR");
                Assert.Equal("en", OSLanguageHandler.GetClosestSupportedLanguage(Thread.CurrentThread).UICultureCode);
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = before;
            }
        }

        [Fact]
        public void MissingPhraseGivesNull()
        {
            Assert.Null(LanguageLookup.GetTranslationStatic("NO_SUCH_PHRASE_ID", "en"));
        }

        [Fact]
        public void LanguageNamesAreRead()
        {
            Assert.Equal("English", LanguageLookup.LanguageNames["en"]);
            Assert.Equal("en", LanguageLookup.GetLanguageFromLanguageName("English"));
            Assert.Equal("English", new OSLanguageHandler("", "en").NativeName);
        }

        [Fact]
        public void PhraseFileWithACommentBetweenRowsIsRead()
        {
            string file = System.IO.Path.GetTempFileName();
            try
            {
                System.IO.File.WriteAllText(file, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<LanguageLookup>\n"
                    + "  <Phrase ID=\"LANGUAGE_NAME_TAG\"><en>English</en></Phrase>\n  <!-- dialogs -->\n"
                    + "  <Phrase ID=\"CANCEL\"><en>Cancel</en></Phrase>\n</LanguageLookup>\n");
                Assert.Equal("Cancel", new LanguageLookupInternal(file).translator["en"]["CANCEL"]);
            }
            finally
            {
                System.IO.File.Delete(file);
            }
        }
    }
}
