/*
 * Loads translated strings for an application and language through a Translator that reads from a
 * "translation" folder beside the assembly. The one-argument constructor uses "en-us". GetString
 * with values replaces the numbered placeholders %1, %2 and so on.
 */
using System;
using System.Reflection;
using Nordalix.Translation;

namespace Nordalix.TemplateManager.Addin {
    public class ResourceBundle {
        
        /// <summary>
        /// Load resourceBundle with english language
        /// </summary>
        /// <param name="application">The application name</param>
        public ResourceBundle(string application) : this(application, "en-us") { }

        readonly Translator _translator = new Translator();

        /// <summary>
        /// Creates an instance of resrourceBundle with language
        /// </summary>
        /// <param name="language">Language to translate to</param>
        /// <param name="application">Application: "TemplateManager"....</param>
        public ResourceBundle(string application, String language) {
            // GetDirectoryName can return null, and the empty-string fallback then makes the path
            // just "translation", relative to the current directory.
            var translationDir = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty;
            translationDir = System.IO.Path.Combine(translationDir, "translation");
            _translator.BaseDirectory = translationDir;            
            _translator.Load(application, language);
        }
        
        public string GetString(String key) {            
            return _translator.GetString(key);
        }

        public string GetString(String key, params String[] values) {
            
            String stringWithPercentages = GetString(key);

            // A null array leaves the text unchanged.
            if (values != null) {
                for (var i = 0; i < values.Length; i++) {
                    // Placeholder %n takes values[n-1], so "Open %1 in %2" with "a" and "b" gives
                    // "Open a in b".
                    stringWithPercentages = stringWithPercentages.Replace(String.Format("%{0}", i + 1), values[i]);
                }
            }
            return stringWithPercentages;
        }
    }
}
