/*
 * Manages a process-wide library of scribble icons, stored as one XML file per id across three
 * directories: a working set, a user library and a factory library. A single static instance
 * creates those directories on first use. It also keeps an id-keyed cache that lookups, creation
 * methods and show-file loading all read and update. Lookups check the cache first, then the
 * working, user and factory directories in that order. Creation methods build an icon in the
 * working directory, save it and cache it. SaveIcon overwrites other existing copies of an id, and
 * DeleteIcon removes the id from all three directories and the cache.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;
using System.Xml.XPath;
using Weltezo.General.ExceptionHandling;
using Microsoft.Win32;
using Color = System.Windows.Media.Color;

namespace Weltezo.General.IconLibrary
{
    /// <summary>
    /// This class provides the main access into the icon library system.  It uses the singleton pattern with the 
    /// Instance static property.  It provides support for partitioning the icon libraries into three distinct parts:
    /// Instance.UserLibraryPath "UserIcons", the default user icon library.
    /// Instance.FactoryLibraryPath "FactoryIcons", the library of icons that ship with Gamut, but can be  over written by the user.
    /// Instance.WorkDirectoryPath "WorkingIconSet", the active (or working) icon library.
    /// 
    /// </summary>
    public class IconLibrary : IconLibraryBase<ScribbleIcon>
    {
        /// <summary>
        /// Static readonly, so the constructor, and with it the directory creation and history
        /// reload, runs once when the type is first used.
        /// </summary>
        private static readonly IconLibrary instance = new IconLibrary();
        /// <summary>
        /// Per-user registry key that holds the transfer icon id shared through TransferIconId.
        /// </summary>
        private const string RegistryKey = @"HKEY_CURRENT_USER\Software\Weltezo\IconLibrary";
        public const string CurrentInkFileRegistryValue = "SelectedIconId";

        /// <summary>
        /// Ignores rootPath and passes the machine-wide registry value to the base instead; when
        /// the value is missing, not a string, or the read throws, the base receives null.
        /// </summary>
        protected override void InitializeLibraryPaths(string rootPath = "")
        {
            string root = null;
            try
            {
                root = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Weltezo\Titan\Libraries","IconLibraryPath",null) as string;
            }
            catch
            {
                root = null;
            }
            base.InitializeLibraryPaths(root);
        }

        public static IconLibrary Instance
        {
            get { return instance; }
        }


        #region Constructors
        /// <summary>
        /// Protected so callers go through Instance; CreateDirectory does nothing for directories
        /// that already exist, so this is safe on every start.
        /// </summary>
        protected IconLibrary()
        {
            Directory.CreateDirectory(WorkDirectoryPath);
            Directory.CreateDirectory(DefaultFactoryLibraryPath);
            Directory.CreateDirectory(UserLibraryPath);
            ReloadHistory();
        }

        #endregion

        #region Icon Access Methods
        /// <summary>
        /// Retrieves the icon with iconId from the working directory, user library or factory library respectivelly.
        /// </summary>
        /// <param name="id">The name of the icon file to be retrieved. Without the extension.</param>
        /// <returns>The icon with the specified name.</returns>
        public static ScribbleIcon GetIcon(string id)
        {
            return Instance.Get(id);
        }

        /// <summary>
        /// The cache wins over the flags: once an id is cached, it is returned after Update
        /// whatever useWork, useUser or useFactory say. On a miss the first enabled directory
        /// holding "&lt;id&gt;.xml" supplies the icon, for example working before user. A null or
        /// empty id returns null without touching the cache, and any exception is logged and turned
        /// into a null result.
        /// </summary>
        public override ScribbleIcon Get(string id, bool useWork, bool useUser, bool useFactory)
        {
            try
            {
                ScribbleIcon icon = null;

                if (!string.IsNullOrEmpty(id))
                {
                    if (!iconCache.TryGetValue(id, out icon))
                    {
                        string filename = string.Format(@"{0}.xml", id);
                        if (useWork && File.Exists(Path.Combine(WorkDirectoryPath, filename)))
                        {
                            icon = new ScribbleIcon(WorkDirectoryPath, id);
                        }
                        else if(useUser && File.Exists(Path.Combine(UserLibraryPath, filename)))
                        {
                            icon = new ScribbleIcon(UserLibraryPath, id);
                        }
                        else if (useFactory && File.Exists(Path.Combine(FactoryLibraryPath, filename)))
                         {
                             icon = new ScribbleIcon(FactoryLibraryPath, id);
                         }
                        else
                        {
                            //icon not found we are returning null.....
                            return null;
                        }

                        //update the cache
                        iconCache[id] = icon;
                    }
                    else
                    {
                        // Cached hit: Update is called on the existing object before it is
                        // returned, so callers share one instance per id.
                        icon.Update();
                    }
                }


                return icon;
            }
            catch(Exception ex)
            {
                ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Error );
                return null;
            }

        }


        /// <summary>
        /// Results are collected in user, factory, then working order. Because GetDirectoryIcons
        /// resolves names through the shared cache, an id present in several directories can appear
        /// more than once, as the same object. The ArgumentException for a null or empty tag is
        /// caught below, so such a call logs an error and returns null rather than throwing.
        /// </summary>
        public override IEnumerable<ScribbleIcon> GetTagIcons(string tag, bool useWork, bool useUser, bool useFactory)
        {
            try
            {
                if (string.IsNullOrEmpty(tag))
                {
                    throw new ArgumentException("You must give a tag name when calling GetByTag().");
                }

                var iconList = new List<ScribbleIcon>();

                if (useUser)
                {
                    iconList.AddRange(
                        GetUserLibraryIcons().Where((icon) => (icon.Tags.Contains(tag))));
                }
                if (useFactory)
                {
                    iconList.AddRange(
                        GetFactoryLibraryIcons().Where((icon) => (icon.Tags.Contains(tag))));
                }

                if (useWork)
                {
                    iconList.AddRange(GetWorkIcons().Where((icon) => (icon.Tags.Contains(tag))));
                }

                return iconList;
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Error);
                return null;
            }
        }


        /// <summary>
        /// Dictionary.Add rather than the indexer, so this throws if the new icon's id is already
        /// cached.
        /// </summary>
        public ScribbleIcon CreateFromStrokeCollection(StrokeCollection strokes)
        {
            var icon = new ScribbleIcon(WorkDirectoryPath);
            icon.Strokes = strokes;
            icon.Save();
            //Add the strokecollection to the cache
            iconCache.Add(icon.Id, icon);
            return icon;
        }

        public ScribbleIcon CreateFromBitmapImage(string filename)
        {
            var bitmapImage = new BitmapImage(new Uri(filename));
            return CreateFromBitmapImage(bitmapImage);
        }

        /// <summary>
        /// The image is re-encoded into a memory stream in its own raw format; Position is reset to
        /// 0 so the BitmapImage decodes from the start of the data rather than the end.
        /// </summary>
        public ScribbleIcon CreateFromImage(Image image)
        {
            if (image == null)
            {
                return null;
            }
            var imageStream = new MemoryStream();
            image.Save(imageStream, image.RawFormat);
            imageStream.Position = 0;
            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            bitmapImage.StreamSource = imageStream;
            bitmapImage.EndInit();

            return CreateFromBitmapImage(bitmapImage);
        }

        /// <summary>
        /// The caller's stream is handed straight to the BitmapImage; its current position is where
        /// decoding begins.
        /// </summary>
        public ScribbleIcon CreateFromStream(Stream imageStream)
        {
            if (imageStream == null)
            {
                return null;
            }
			BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            bitmapImage.StreamSource = imageStream;
			bitmapImage.EndInit();
            return CreateFromBitmapImage(bitmapImage);
        }

        /// <summary>
        /// Shared end point of the image-based creators: the icon is saved to the working directory
        /// before it is cached, and Add throws on a duplicate id.
        /// </summary>
        public ScribbleIcon CreateFromBitmapImage(BitmapImage bitmapImage)
        {
            var icon = new ScribbleIcon(WorkDirectoryPath);
            icon.BitmapSource = bitmapImage;
            icon.Save();
            //Add the icon to the cache
            iconCache.Add(icon.Id, icon);
            return icon;
        }


        /// <summary>
        /// The copy is cached but not saved here, so nothing is written to disk until a later Save.
        /// </summary>
        public ScribbleIcon CreateFromExtant(ScribbleIcon icon)
        {
            var newIcon = new ScribbleIcon(icon);
            iconCache.Add(newIcon.Id, newIcon);
            return newIcon;
        }

        /// <summary>
        /// This constructs an iconscrible based on a list of colours
        /// </summary>
        public ScribbleIcon CreateFromColours(List<IconLibrayColor> colourList)
        {
            StrokeCollection strokes = new StrokeCollection();
            // Duplicates are removed so each colour gets one stripe; HashSet order decides the
            // left-to-right order of stripes.
            HashSet<IconLibrayColor> distinctColours = new HashSet<IconLibrayColor>();

            foreach(var colour in colourList)
            {
                distinctColours.Add(colour);
            }

            int numColours = distinctColours.Count;
            int iconWidth = ScribbleIcon.IconWidth;
            int iconHeight = ScribbleIcon.IconHeight;
            if(numColours == 1)
            {
                // a single colour
                Stroke iconStroke = GetColourScribbleTemplate();
                Color colour = IconLibraryColourToWcfColour(colourList.First());
                iconStroke.DrawingAttributes.Color = colour;
                strokes.Add(iconStroke);
            }
            else
            {
                // Rounded to the nearest whole unit, so stripe totals can slightly exceed or fall
                // short of the icon width.
                int stripeSize = (int)(Math.Round(((double)iconWidth/numColours),0));
                if(stripeSize < 2)
                {
                    return null;
                }
                int x = 0;
                foreach (var scolour in distinctColours)
                {
                    Color colour = IconLibraryColourToWcfColour(scolour);
                    DrawingAttributes da = new DrawingAttributes();
                    da.Width = 2.4f;
                    da.Height = 2.4f;
                    da.Color = colour;
                    da.FitToCurve = true;
                    
                    for (int y = 0; y < stripeSize; y += 2)
                    {

                        StylusPoint startPoint = new StylusPoint(x, 0);
                        StylusPoint endPoint = new StylusPoint(x, iconHeight);

                        StylusPointCollection stripePoints = new StylusPointCollection();
                        stripePoints.Add(startPoint);
                        stripePoints.Add(endPoint);
                        Stroke tempStroke = new Stroke(stripePoints);
                        tempStroke.DrawingAttributes = da;
                        // x is shared across colours, so each colour's stripe starts where the
                        // previous one ended.
                        x += 2;
                        strokes.Add(tempStroke);
                    }



                }
            }
            return CreateFromStrokeCollection(strokes);
        }

        /// <summary>
        /// Copies each channel one-to-one, including alpha, into a WPF colour.
        /// </summary>
        private static Color IconLibraryColourToWcfColour(IconLibrayColor c)
        {
            return new Color
                       {
                           A = c.Alpha,
                           R = c.Red,
                           G = c.Green,
                           B = c.Blue,
                           
                       };
        }

        /// <summary>
        /// Lazily parsed once from the embedded colourStroke resource and kept for the life of the
        /// process.
        /// </summary>
        private static Stroke colourSribbleTemplate = null;
        private static Stroke GetColourScribbleTemplate()
        {
            if(colourSribbleTemplate == null)
            {
                var doc = new XmlDocument();
                doc.LoadXml(WPF.Properties.Resources.colourStroke);
                var node = doc.DocumentElement;
                var helper = new StrokeCollectionXmlHelper();
                colourSribbleTemplate = helper.FactoryLoadStroke(node);


            }
            // A clone is returned so callers can change colour without altering the cached
            // template.
            return colourSribbleTemplate.Clone();
        }
        #endregion

        #region Transfer Ink Methods and Properties

        // sets or gets the currect transfer icon id.  When set, the selected icon Id is stored in the registry, when read,
        // the stored Id is returned.
        public static string TransferIconId
        {
            get
            {
                // Registry.GetValue returns null when the key does not exist, so an unset transfer
                // id reads as null.
                return Registry.GetValue(RegistryKey, CurrentInkFileRegistryValue, null) as string;
            }
            set
            {
                // null is written as an empty string, so after clearing, the getter returns an
                // empty string rather than null.
                Registry.SetValue(RegistryKey, CurrentInkFileRegistryValue, value ?? string.Empty);
            }
        }

        public ScribbleIcon TransferIcon
        {
            get
            {
                // Resolves whatever id the registry currently holds, so a value written by another
                // process is seen here.
                return GetIcon(TransferIconId);
            }
            set
            {
                TransferIconId = value == null ? null : value.Id;
            }
        }

        #endregion

        #region Read And Write Methods for Use with the Show File.

        // This is called when a new show file is created.
        public void PurgeWorkingSet()
        {

            // Deletes files and clears the cache, so later lookups read icons from disk again.
            iconCache.Clear();
            // Only top-level files are removed; IO and access errors are swallowed per file, any
            // other exception propagates.
            foreach (string file in Directory.GetFiles(WorkDirectoryPath))
            {
                try
                {
                    File.Delete(file);

                }
                catch (IOException)
                {
                    // ignore... best effort to clean up.
                }
                catch (UnauthorizedAccessException)
                {
                    // ignore... best effort to clean up.
                }
            }
        }

        // This is called when saving a show file.
        public void SaveIcon(XmlWriter writer, string iconId)
        {
            // Writes nothing when the id cannot be resolved.
            var icon = base.Get(iconId);
            if (icon != null)
            {
                icon.Save(writer);

            }
        }

        // This is called when loading a show file.
        public void LoadIconsToWorkingSet(XmlNode node)
        {
            // Each child node matching the icon node name is loaded in document order; later nodes
            // with the same id replace earlier ones.
            foreach (XmlNode iconNode in node.SelectNodes(ScribbleIcon.XmlNodeName))
            {
                LoadIconToWorkingSet(iconNode);
            }
        }

        // This is called when loading a show file.
        public ScribbleIcon LoadIconToWorkingSet(XmlNode iconNode)
        {
            // The icon is written to the working directory before the cache is touched, so the
            // file exists before Update is called on any older cached object.
            var icon = new ScribbleIcon(WorkDirectoryPath, iconNode);
            icon.Save();
            // Update the cache if it is already in the cache, else add to the cache
            ScribbleIcon cacheIcon; 
            if (iconCache.TryGetValue(icon.Id, out cacheIcon))
            {
                // The previously cached object is given Update before its cache entry is replaced,
                // so code still holding that old reference is not left untouched.
                cacheIcon.Update();
            }
            iconCache[icon.Id] = icon;
            return icon;
        }

        /// <summary>
        /// Builds an icon from XML without saving it or adding it to the cache.
        /// </summary>
        public ScribbleIcon CreateScribbleIcon(XmlNode iconNode)
        {
            
            return new ScribbleIcon(iconNode);
        }

        #endregion

        #region Library User Modification Methods


        public void AddToUserLibrary(ScribbleIcon icon)
        {
            SetDirectory(icon, UserLibraryPath);
        }

        public void AddToFactoryLibrary(ScribbleIcon icon)
        {
            SetDirectory(icon, FactoryLibraryPath);
        }

        /// <summary>
        /// Moves an icon by changing its directory and saving there; this code does not delete the
        /// file from its previous directory.
        /// </summary>
        private static void SetDirectory(ScribbleIcon icon, string directory)
        {
            icon.DirectoryPath = directory;
            icon.Save();
        }

        public IEnumerable<ScribbleIcon> GetFactoryLibraryIcons()
        {
            return GetDirectoryIcons(FactoryLibraryPath).OrderBy(i => i.Name);
        }

        public IEnumerable<ScribbleIcon> GetUserLibraryIcons()
        {
            return GetDirectoryIcons(UserLibraryPath).OrderBy(i => i.Name);
        }

        public IEnumerable<ScribbleIcon> GetWorkIcons()
        {
            return GetDirectoryIcons(WorkDirectoryPath).OrderBy(i => i.Name);
        }

        public IEnumerable<ScribbleIcon> GetFactoryAndUserLibraryIcons()
        {
            // The two directories are concatenated before sorting, so an id present in both
            // appears twice.
            return GetDirectoryIcons(FactoryLibraryPath).Concat(GetDirectoryIcons(UserLibraryPath)).OrderBy(i => i.Name);
            
        }


        /// <summary>
        /// Every file name in the directory, minus extension, is looked up through GetIcon; names
        /// that resolve to null are skipped, and the list is filled eagerly.
        /// </summary>
        private IEnumerable<ScribbleIcon> GetDirectoryIcons(string IconLibraryPath)
        {
            var icons = new List<ScribbleIcon>();

            foreach (var name in Directory.GetFiles(IconLibraryPath).Select(f => Path.GetFileNameWithoutExtension(f)))
            {
                var icon = GetIcon(name);
                if (icon != null)
                {
                    icons.Add(icon);
                }
            }
            return icons;
        }
        #endregion


        #region Library File Modification Methods
        // This is called to save an IconScribble to file either to FactoryIcons, UserIcons or WorkingIconSet.
        public void SaveIcon(ScribbleIcon icon)
        {
            //The the current directory path is saved.
            icon.Save();
            //Construct the local filename
            string filename = string.Format(@"{0}.xml", icon.Id);
            //If the file is not in the working directory already, check in the working directory and the user/factory 
            //library path for the file and update if existing.
            if (icon.DirectoryPath != WorkDirectoryPath)
            {
                if (File.Exists(Path.Combine(WorkDirectoryPath, filename)))
                {
                    File.Copy(icon.FilePath, Path.Combine(WorkDirectoryPath, filename), true);
                }
            }
            if (icon.DirectoryPath != UserLibraryPath)
            {
                if (File.Exists(Path.Combine(UserLibraryPath, filename)))
                {
                    File.Copy(icon.FilePath, Path.Combine(UserLibraryPath, filename), true);
                }
            }

            if (icon.DirectoryPath != FactoryLibraryPath)
            {
                if (File.Exists(Path.Combine(FactoryLibraryPath, filename)))
                {
                    File.Copy(icon.FilePath, Path.Combine(FactoryLibraryPath, filename), true);
                }
            }
        }

        /// <summary>
        /// Delete iconname file from working directory, user library and factory library
        /// </summary>
        /// <param name="icon"></param>
        public void DeleteIcon(ScribbleIcon icon)
        {
            // File.Delete does not throw for a missing file, so an icon present in only one
            // directory can still be deleted here.
            string filename = string.Format(@"{0}.xml", icon.Id);
            File.Delete(Path.Combine(WorkDirectoryPath, filename));
            File.Delete(Path.Combine(UserLibraryPath, filename));
            File.Delete(Path.Combine(FactoryLibraryPath, filename));

            // The cache entry is dropped so a later lookup does not return the deleted icon.
            iconCache.Remove(icon.Id);
        }

        /// <summary>
        /// Delete each iconname file from working directory, user library and factory library
        /// </summary>
        /// <param name="iconList"></param>
        public void DeleteIcons(IEnumerable<ScribbleIcon> iconList)
        {
            foreach (var icon in iconList)
            {
                DeleteIcon(icon);
            }
        }

        #endregion


        #region Search Library methods

        public IEnumerable<string> GetKeywordList()
        {
            // Used as a set: repeated tags map to one key.
            Dictionary<string,bool> keywordMap = new Dictionary<string,bool>();
            try
            {
                foreach (var icon in GetFactoryAndUserLibraryIcons())
                {
                    foreach (var tag in icon.Tags)
                    {
                        keywordMap[tag] = true;
                    }
                }
                return new List<string>(keywordMap.Keys);
            }
            catch (Exception e)
            {
                // A partial failure still returns what was gathered and logs a warning; a failure
                // before any tag was found throws instead.
                if (keywordMap.Count > 0)
                {
                    ExceptionManager.LogException(new InvalidOperationException("Unable to get the complete list of factory or user Icon Library keywords", e), System.Diagnostics.TraceEventType.Warning);
                    return new List<string>(keywordMap.Keys);
                }
                throw new InvalidOperationException("Unable to get the list of factory and user Icon Library keywords", e);
            }
        }
        #endregion

        /// <summary>
        /// The cache is cleared because cached icons may have been loaded from the old factory
        /// path.
        /// </summary>
        public void SetFactoryLibraryPath(string path)
        {
            FactoryLibraryPath = path;
            iconCache.Clear();
        }

        /// <summary>
        /// Keyed by icon id; shared by lookups, creation, show-file loading, deletion and purging.
        /// </summary>
        protected Dictionary<string, ScribbleIcon> iconCache = new Dictionary<string, ScribbleIcon>();
    }
}
