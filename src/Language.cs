/*
 * Holds the add-in's single translation bundle, created once by Initialize.
 */
using Nordalix.Addin;

namespace Nordalix.TemplateManager.Addin
{
    static class Language
    {
        public static ResourceBundle ResourceBundle;

        public static ResourceBundle Bundle {
            get { return ResourceBundle; }
        }

        public static void Initialize(string language)
        {
            // Later calls keep the first language.
            if (ResourceBundle == null) {
                ResourceBundle = new ResourceBundle("TemplateManager", language);
            }
        }
    }
}
