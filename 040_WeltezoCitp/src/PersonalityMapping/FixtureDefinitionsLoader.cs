/*
 * Loads an XML file of fixture definitions and looks up entries in it by regular expression. The
 * default constructor builds the file path from the FixtureDefinitionsFile setting. It substitutes
 * the install path, the personality-library path and the application's startup path, the first two
 * taken from the registry. NameSearch matches a name against each Fixture's nameSearch pattern,
 * and GetDefaultMode picks that fixture's default Patch element. If loading fails with an
 * IOException the document is null and both lookups return null.
 */
using System;
using Weltezo.General.ExceptionHandling;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using System.IO;
using System.Text.RegularExpressions;

namespace Weltezo.Citp.PersonalityMapping
{
    /// <summary>
    /// Provides methods for mapping names and modes from Titan keys to Personality names, filenames and channel counts.
    /// </summary>
    public class FixtureDefinitionsLoader
    {
        #region private fields

        private string personalityDirectory;
        #endregion

        #region properties

        protected string PersonalityDirectory
        {
            get
            {
                // Prefers the FixtureLibraryPath registry value, else BaseDir joined with
                // FixtureLibrary; a null result, with neither value present, is looked up again on
                // the next read.
                if (personalityDirectory == null)
                {
                    personalityDirectory = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Weltezo\Titan\Libraries", "FixtureLibraryPath", null) as string;
                    if (String.IsNullOrEmpty(personalityDirectory))
                    {
                        personalityDirectory = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Weltezo\Desk\FactorySettings", "BaseDir", null) as string;
                        if (! String.IsNullOrEmpty(personalityDirectory))
                        {
                            personalityDirectory = Path.Combine(personalityDirectory, "FixtureLibrary");
                        }
                    }
                }
                return personalityDirectory;
            }
        }
                
        /// <summary>
        /// Field initializers run before the constructor body, so this path is ready when the
        /// default constructor substitutes it.
        /// </summary>
        private string titanInstallPath = (string)Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Weltezo\Desk\FactorySettings", "BaseDir", @"C:\Program Files\Weltezo\Diamond4\");
        #endregion

        #region constructors
        public FixtureDefinitionsLoader()
        {
            string definitionsPath = Weltezo.Citp.Properties.Settings.Default.FixtureDefinitionsFile;
            definitionsPath = definitionsPath.Replace("{titanInstallPath}", titanInstallPath);
            // With the setting's default value only this placeholder occurs, giving
            // PersonalityDirectory followed by \CitpFixtureMapping.xml.
            definitionsPath = definitionsPath.Replace("{personalitiesPath}", PersonalityDirectory);
            definitionsPath = definitionsPath.Replace("{startupPath}", Application.StartupPath);
            LoadFixtureDefinitions(definitionsPath);
        }

        public FixtureDefinitionsLoader(string mappingFilePath)
        {
            LoadFixtureDefinitions(mappingFilePath);
        }

        private void LoadFixtureDefinitions(string mappingFilePath)
        {
            try
            {
                fixtureDefinitionsXml = new XmlDocument();
                // With no resolver, external DTDs or entities referenced by the file are not
                // fetched.
                fixtureDefinitionsXml.XmlResolver = null;
                fixtureDefinitionsXml.Load(mappingFilePath);
            }
            catch (IOException ex)
            {
                // Only IOException is caught; other load errors such as malformed XML propagate
                // out of the constructor.
                fixtureDefinitionsXml = null;
                ExceptionManager.LogException(new ApplicationException("An error ocurred while trying to load the fixture definitions xml.", ex), System.Diagnostics.TraceEventType.Error);
            }

        }
        #endregion
        private XmlDocument fixtureDefinitionsXml;

        public XmlDocument FixtureDefinitionsXml
        {
            get { return fixtureDefinitionsXml; }
        }

        public XmlNode NameSearch(string name)
        {
            if (fixtureDefinitionsXml == null)
                return null;

            // Patterns are tried in document order and are unanchored, so the first Fixture whose
            // pattern matches any part of the name wins.
            foreach (XmlAttribute r in fixtureDefinitionsXml.SelectNodes("/FixtureDefinitions/Fixture/@nameSearch"))
            {
                if (Regex.IsMatch(name, r.Value))
                {                    
                    return r.OwnerElement;
                }
            }
            return null;
        }

        public XmlNode GetDefaultMode(string defaultMode)
        {
            XmlNode fixtureNode = NameSearch(defaultMode);

            //search for the default mode

            if (fixtureDefinitionsXml != null && fixtureNode != null)
            {
                // A Patch with default='true' is preferred; failing that, the first Patch carrying
                // any default attribute, whatever its value, is returned.
                var node = fixtureNode.SelectSingleNode("Patch[@default='true']");
                if (node != null)
                    return node;
                return fixtureNode.SelectSingleNode("Patch[@default]");
            }
            return null;
        }
    }
}
