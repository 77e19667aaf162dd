/*
 * Loads WPF skins described by an XML manifest and merges each resource dictionary it lists into
 * the running application's resources. The manifest can come from an embedded resource named by
 * the FactorySkin setting, from a file path, or from Factory Skin.xml under the startup folder,
 * and every route ends in the stream overload. The constructor creates a WPF Application only when
 * none exists, so Application.Current is available for merging. Dispose shuts down only that
 * self-created application.
 */
using System;

using System.Xml;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.IO;

using Weltezo.Arena.Properties;

namespace Weltezo.Arena
{
    public class SkinManager : IDisposable
    {
        private Application wpfApplication;

        public SkinManager()
        {
            if (Application.Current == null)
            {
                wpfApplication = new Application();
            }
        }

        public void LoadSkin(Stream resourceStream)
        {
            //www.wpftutorial.net/SkinningAndTemplating.html
            if (Application.Current != null)
            {
                XmlDocument manifest = new XmlDocument();

                try
                {
                    // If the XML cannot be parsed, a warning is logged and nothing is merged.
                    manifest.Load(resourceStream);
                }
                catch (XmlException xe)
                {
                    Weltezo.General.ExceptionHandling.ExceptionManager.LogException(xe, System.Diagnostics.TraceEventType.Warning);
                    return;
                }


                // The manifest is expected as a Skin root holding a SkinFolder text node and a
                // SkinResources element whose children each give one file name.
                XmlNode skinFolderNode = manifest.SelectSingleNode("Skin/SkinFolder");
                XmlNode filesNode = manifest.SelectSingleNode("Skin/SkinResources");

                // The folder is prefixed with no separator added, so "Skins/" plus "MyStyles.xaml"
                // gives "Skins/MyStyles.xaml".
                string skinFolder = "";
                if (skinFolderNode.FirstChild != null)
                {
                    skinFolder = skinFolderNode.FirstChild.Value;
                }

                foreach (XmlNode fileNode in filesNode.ChildNodes)
                {
                    if (fileNode.FirstChild != null)
                    {
                        // MyStyles.xaml
                        ResourceDictionary resourceDictionary = (ResourceDictionary)
                            Application.LoadComponent(new Uri(skinFolder + fileNode.FirstChild.Value, UriKind.Relative));
                        // Each call appends more dictionaries rather than replacing earlier ones,
                        // and for duplicate keys WPF uses the dictionary merged last.
                        Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);
                    }
                }
            }
        }

        public void LoadSkin()
        {
            // For example: "Weltezo.Arena.UserSettings.Skins.Factory Skin.xml".
            Stream resourceStream = Assembly.GetExecutingAssembly()
                .GetManifestResourceStream(Properties.Settings.Default.FactorySkin + ".xml");

            LoadSkin(resourceStream);
        }

        public void LoadSkin(string filename) 
        {
            using (FileStream fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                LoadSkin(fileStream);
            }
        }

        public void LoadDefaultSkinFromFolder()
        {
            string folder = System.Windows.Forms.Application.StartupPath;
            LoadSkin(Path.Combine(Path.Combine(Path.Combine( folder, "UserSettings" ), "Skins"), "Factory Skin.xml"));
        }

        public void Dispose()
        {
            wpfApplication?.Shutdown();
        }
    }
}
