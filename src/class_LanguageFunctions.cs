/*
 * Returns UI text for a key. While the language setting is "german", the German text given by the
 * caller comes back unchanged. Any other setting returns the key itself when asked to, or else
 * looks the key up in the English resource table and keeps the German text if the key is missing.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Resources;

namespace TelraDor
{
    public class class_LanguageFunctions
    {
        /// <summary>
        /// Static, so a language set through one instance applies to all of them.
        /// </summary>
        private static string sel_language = "german";
        public string Sel_language
        {
            get { return sel_language; }
            set { sel_language = value; }
        }
        public string getLanguageElement(string controlName, string ger_standard_val, bool returnControlName = false)
        {
            string LangText = ger_standard_val; // language text

            if (sel_language == "german")
            {
                return ger_standard_val;

            }
            else
            //else use tooltip language resource
            {
                if (returnControlName)
                {
                    return controlName;
                }
                // The resource table is loaded again on every call that reaches this line.
                Dictionary<string, string> tooltiplanguageTable =
                    new ResourceManager("TelraDor.language_en", GetType().Assembly)
                    .GetResourceSet(CultureInfo.CurrentUICulture, true, true)
                    .Cast<System.Collections.DictionaryEntry>()
                    .ToDictionary(r => r.Key.ToString(), r => r.Value.ToString());

                // check if tablename exists
                if (tooltiplanguageTable.Keys.Contains(controlName))
                {
                    tooltiplanguageTable.TryGetValue(controlName, out LangText);
                }
                return LangText;
            }
        }
    }
}
