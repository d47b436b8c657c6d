using System.Globalization;

namespace Culture
{
    /// <summary>
    /// Holds the main program's language packs and the one in use, and looks texts up by code.
    /// </summary>
    public class CultureManager
    {
        /// <summary>
        /// The five dialog button texts, in the order DialogBase applies them: Ok, Yes, No, Cancel, Close.
        /// </summary>
        private static readonly string[] BUTTONS_CODES = { "90.0", "91.0", "92.0", "93.0", "94.0" };

        public ILanguagePack[] LanguagesPacks { get; private set; }

        public ILanguagePack LanguagePack { get; private set; }

        public bool IsUnitOfMeaseureInInch { get; set; }

        /// <summary>
        /// The code of the pack in use. Setting it selects the pack with that code; a null or
        /// unknown code selects entry 0, as the wizard does, so the getter returns that pack's code.
        /// </summary>
        public string LanguageCode
        {
            get { return LanguagePack.LanguageCode; }
            set
            {
                LanguagePack = LanguagesPacks[0];
                foreach (ILanguagePack lp in LanguagesPacks)
                {
                    if (lp.LanguageCode == value)
                    {
                        LanguagePack = lp;
                        break;
                    }
                }
            }
        }

        public CultureManager()
        {
            LanguagesPacks = new ILanguagePack[]
            {
                new ChineseLanguage(),
                new GermanLanguage(),
                new EnglishLanguage(),
                new ItalianLanguage(),
                new SpanishLanguage(),
            };
            LanguageCode = CultureInfo.CurrentUICulture.ThreeLetterISOLanguageName;
        }

        /// <summary>
        /// The text of a code in a pack. A missing pack or code gives the code in brackets, so the
        /// gap shows on screen.
        /// </summary>
        public static string GetString(ILanguagePack languagePack, string code)
        {
            string text;
            if (languagePack != null && code != null && languagePack.Strings.TryGetValue(code, out text))
            {
                return text;
            }
            return "[" + code + "]";
        }

        /// <summary>
        /// Always five entries: Ok, Yes, No, Cancel, Close.
        /// </summary>
        public static string[] GetButtonsString(ILanguagePack languagePack)
        {
            string[] buttons = new string[BUTTONS_CODES.Length];
            for (int i = 0; i < BUTTONS_CODES.Length; i++)
            {
                buttons[i] = GetString(languagePack, BUTTONS_CODES[i]);
            }
            return buttons;
        }
    }
}
