/*
 * Keeps one MenuLanguage per link id for a single culture, creating entries on demand, and can
 * write them all out as an XML language pack. Lookup and Add share the dictionary under a lock.
 * The culture must be chosen before the first entry exists. A command-line export first seeds
 * every invariant string through Lookup and Translate, then BuildLanguagePack walks the
 * dictionary.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using System.Xml;
using System.IO;

namespace Weltezo.Menus.Language
{
    public class LanguageLibrary
    {
        /// <summary>
        /// Keyed by link id; Add overwrites an existing key while Lookup inserts on a miss.
        /// </summary>
        Dictionary<string, MenuLanguage> translations = new Dictionary<string, MenuLanguage>();
        CultureInfo language = CultureInfo.CurrentCulture;

        public CultureInfo Language
        {
            get { return language; }
            set
            {
                // Entries already created carry the culture they were made with, so changing it
                // afterwards would mix cultures in one library.
                if (translations.Count > 0)
                {
                    throw new InvalidOperationException("The language must be set before any menus are loaded.");
                }
                language = value;
            }
        }

        public void Add(MenuLanguage language)
        {
            lock (translations)
            {
                translations[language.Link] = language;
            }
        }

        public MenuLanguage Lookup(string itemId)
        {
            lock (translations)
            {
                MenuLanguage language;
                if (!translations.TryGetValue(itemId, out language))
                {
                    // A miss creates an empty translation for the current culture and stores it,
                    // so later calls with the same id share the same object.
                    language = new MenuLanguage(itemId, this.Language);
                    translations.Add(itemId, language);
                }
                return language;
            }
        }

        public void ProcessCommandLineExport()
        {
            foreach (String arg in Environment.GetCommandLineArgs())
            {
                if (arg.Contains("/exportLanguage:"))
                {
                    String language = arg.Replace("/exportLanguage:", "");
                    language.Replace("\"", "");
                    // Seeding runs before writing so the pack lists every registered invariant,
                    // because Translate adds an untranslated string to its table as itself.
                    RegisterTranslations();
                    BuildLanguagePack(language);
                }
            }
        }

        protected void RegisterTranslations()
        {
            foreach (UseTranslatableString str in UseTranslatableString.GetInvariants())
            {
                Lookup(str.Context).Translate(str.Invariant);
            }
        }

        public void BuildLanguagePack(string filename)
        {
            // The culture name is appended to the given name, e.g. "menus" with en-US gives
            // menus.en-US.xml; the file is written as UTF-16.
            XmlTextWriter writer = new XmlTextWriter(new FileInfo(filename + string.Format(".{0}.xml", this.Language.ToString())).FullName, Encoding.Unicode);
            writer.Formatting = Formatting.Indented;
            writer.WriteStartDocument();
            writer.WriteStartElement("weltezo.menus");
            writer.WriteStartElement("language");

            lock (translations)
            {
                foreach (MenuLanguage language in translations.Values)
                {
                    language.SaveXml(writer);
                }
            }

            writer.WriteEndElement(); // language
            writer.WriteEndElement(); // weltezo.menus
            writer.Close();
        }
    }
}
