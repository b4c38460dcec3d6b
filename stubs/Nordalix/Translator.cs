// Stand-in for the maker's translation library (Nordalix.Translation). Reads an application's
// translation file "<application>.<language>.xml" from BaseDirectory:
//   <translation><text key="Some.Key">Text with %1</text></translation>
namespace Nordalix.Translation
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml.Linq;

    public class Translator
    {
        private const string FallbackLanguage = "en-us";

        private Dictionary<string, string> _texts = new Dictionary<string, string>(StringComparer.Ordinal);

        public string BaseDirectory { get; set; }

        /// <summary>
        /// Loads the language's file, or the en-us file when the language has none.
        /// </summary>
        public void Load(string application, string language)
        {
            string path = GetPath(application, language);
            if (!File.Exists(path))
            {
                path = GetPath(application, FallbackLanguage);
            }

            _texts = new Dictionary<string, string>(StringComparer.Ordinal);
            if (File.Exists(path))
            {
                foreach (XElement text in XDocument.Load(path).Root.Elements("text"))
                {
                    _texts[(string)text.Attribute("key")] = text.Value;
                }
            }
        }

        /// <summary>
        /// The text for the key, or the key itself when the file lacks it.
        /// </summary>
        public string GetString(string key)
        {
            string text;
            if (key != null && _texts.TryGetValue(key, out text))
            {
                return text;
            }
            return key;
        }

        private string GetPath(string application, string language)
        {
            return Path.Combine(BaseDirectory ?? string.Empty, application + "." + (language ?? FallbackLanguage).ToLowerInvariant() + ".xml");
        }
    }
}
