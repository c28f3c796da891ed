/*
 * Text tagged with a language code, and a list type that picks the text for a language with
 * fallbacks.
 */
using System.Collections.Generic;
using System.Linq;

namespace LanraVel.Common.Model.Common
{
    public class LocalizedItem
    {
        public string LanguageCode { get; set; }
        public string Text { get; set; }

        public LocalizedItem()
        {
        }

        public LocalizedItem(string languageCode, string text)
        {
            LanguageCode = languageCode;
            Text = text;
        }

        public override string ToString()
        {
            return $"Text: {Text} - LanguageCode: {LanguageCode}";
        }
    }

    public class LocalizedItems : List<LocalizedItem>
    {
        public string GetText(string languageCode)
        {
            return GetText(this, languageCode);
        }

        public static string GetText(List<LocalizedItem> items, string languageCode)
        {
          // Falls back from the exact code to "en", then to the first item. Matching is exact and
          // case-sensitive, so "de-CH" does not match "de". A matched item with null Text also
          // falls through to the next fallback, and an empty list gives null.
          return items.FirstOrDefault(i => i.LanguageCode == languageCode)?.Text ?? items.FirstOrDefault(i => i.LanguageCode == "en")?.Text ?? items.FirstOrDefault()?.Text;
        }
    }
}
