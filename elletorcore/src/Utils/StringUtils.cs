using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace elletor.core.Utils
{
    public static class StringUtils
    {
        /// <summary>
        /// Spreadsheet-style names for section ends: 0 is A, 25 is Z, 26 is AA.
        /// </summary>
        public static string IntToName(int number)
        {
            string name = "";
            for (int n = number + 1; n > 0; n = (n - 1) / 26)
                name = (char)('A' + (n - 1) % 26) + name;
            return name;
        }

        public static string MakeValidFileName(string name)
        {
            string invalid = new string(Path.GetInvalidFileNameChars()) + "\\/:*?\"<>|";
            return new string(name.Select(c => invalid.IndexOf(c) >= 0 ? '_' : c).ToArray());
        }

        /// <summary>
        /// A valid file name of at most 100 characters.
        /// </summary>
        public static string MakeValidFileNameLmt(string name)
        {
            string valid = MakeValidFileName(name);
            return valid.Length > 100 ? valid.Substring(0, 100) : valid;
        }

        /// <summary>
        /// Natural order: numbers inside the strings are compared by value ("Folha 2" before "Folha 10").
        /// </summary>
        public static IEnumerable<string> OrderStrings(List<string> strings)
        {
            return strings.OrderBy(x => x.PadNumbers(), System.StringComparer.Ordinal);
        }

        /// <summary>
        /// Puts every word of the text in the plural when the count is not one.
        /// </summary>
        public static string Pluralize(string text, int count)
        {
            if (count == 1)
                return text;
            return string.Join(" ", text.Split(' ').Select(word =>
                word.Length == 0 ? word : char.IsLower(word[word.Length - 1]) ? word + "s" : word + "S"));
        }

        /// <summary>
        /// Replaces, in place, every part equal to oldValue.
        /// </summary>
        public static void ReplaceAll(string[] parts, string oldValue, string newValue)
        {
            for (int i = 0; i < parts.Length; i++)
                if (parts[i] == oldValue)
                    parts[i] = newValue;
        }

        public static string GetNumbersFromString(this string text)
        {
            return new string(text.Where(char.IsDigit).ToArray());
        }

        public static string RemoveDiacritics(this string text)
        {
            string normalized = text.Normalize(NormalizationForm.FormD);
            var builder = new StringBuilder();
            foreach (char c in normalized)
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                    builder.Append(c);
            return builder.ToString().Normalize(NormalizationForm.FormC);
        }

        /// <summary>
        /// Connection descriptions without accents, so that "Tê" and "Te" rank together.
        /// </summary>
        public static string RemoveDiacriticsConn(this string text)
        {
            return text.RemoveDiacritics();
        }

        /// <summary>
        /// Pads every number to ten digits, so that text order is numeric order.
        /// </summary>
        public static string PadNumbers(this string text)
        {
            return Regex.Replace(text, "[0-9]+", m => m.Value.PadLeft(10, '0'));
        }

        public static string RemoveWhitespace(this string text)
        {
            return new string(text.Where(c => !char.IsWhiteSpace(c)).ToArray());
        }
    }
}
