using System;
using System.Diagnostics;
using System.Windows.Media;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Windows.Ink;
using System.Windows.Input;
using System.Collections.Generic;
using System.Xml;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.IconLibrary.Properties;
using Microsoft.Win32;

namespace Weltezo.General.IconLibrary
{
    /// <summary>
    ///     Stores ScribbleIcon objects.
    /// </summary>
    public class IconLibrary
    {
        /// <summary>
        ///     The root of the Weltezo icon library.
        /// </summary>
        public static readonly string IconLibraryPath;

        /// <summary>
        ///     The root of locally stored icon data.
        /// </summary>
        public static readonly string WorkDirectoryPath;

        /// <summary>
        ///     The root of static icon data.
        /// </summary>
        public static readonly string ArchivePath;

        /// <summary>
        ///     The root of default Weltezo icons.
        /// </summary>
        private static readonly string DefaultFactoryLibraryPath;

        /// <summary>
        ///     The root of default Weltezo icons.
        /// </summary>
        public static string FactoryLibraryPath { get; private set; }

        /// <summary>
        ///     The root of user icons.
        /// </summary>
        public static readonly string UserLibraryPath;

        private static readonly IconLibrary instance;

        private const string RegistryKey = @"HKEY_CURRENT_USER\Software\Weltezo\IconLibrary";

        /// <summary>
        ///     The name of the registry value indicating the currently selected ink file.
        /// </summary>
        public const string CurrentInkFileRegistryValue = "SelectedIconId";

        static IconLibrary()
        {
            String ilp = null;
            try
            {
                // A machine-wide registry value overrides the default. Any failure reading it, or
                // an empty value, falls back to the per-user application data folder.
                ilp = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Weltezo\Titan\Libraries", "IconLibraryPath", null) as string;
            }
            catch
            {
                ilp = null;
            }

            if (string.IsNullOrEmpty(ilp))
            {
                ilp = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    @"Weltezo\Icon Library");
            }

            IconLibraryPath = ilp;
            WorkDirectoryPath = Path.Combine(IconLibraryPath, "WorkingSet");
            ArchivePath = Path.Combine(IconLibraryPath, "Archive");
            DefaultFactoryLibraryPath = Path.Combine(ArchivePath, "Factory");
            FactoryLibraryPath = DefaultFactoryLibraryPath;
            UserLibraryPath = Path.Combine(ArchivePath, "User");

            // Must run after the path fields are set, because the history field initializer and
            // the constructor both read them.
            instance = new IconLibrary();
        }

        /// <summary>
        ///     Gets the singleton IconLibrary instance.
        /// </summary>
        public static IconLibrary Instance
        {
            get { return instance; }
        }

        ///<summary>
        /// The dictionary of available icons, by id string.
        ///</summary>
        protected Dictionary<String, ScribbleIcon> iconCache = new Dictionary<string, ScribbleIcon>();

        /// <summary>
        /// This initializer runs inside the static constructor's new IconLibrary(), so ArchivePath
        /// is already set. History.xml sits in the archive root, outside the three icon folders
        /// that are listed by file name.
        /// </summary>
        private IconHistoryList history = new IconHistoryList { Length = 10, Filename = Path.Combine(ArchivePath, "History.xml") };

        /// <summary>
        ///     Default constructor.  Only for singleton use.
        /// </summary>
        protected IconLibrary()
        {
            Directory.CreateDirectory(WorkDirectoryPath);
            // Only the default factory folder is created. A path given later to
            // SetFactoryLibraryPath is not created here, and listing a missing folder throws.
            Directory.CreateDirectory(DefaultFactoryLibraryPath);
            Directory.CreateDirectory(UserLibraryPath);

            ReloadHistory();
        }

        #region Lookup

        /// <summary>
        ///     Gets an icon by it's unique ID.
        /// </summary>
        ///<param name="id">The ID of the icon to retrieve.</param>
        ///<returns>The matching ScribbleIcon, or null.</returns>
        public static ScribbleIcon GetIcon(string id)
        {
            return Instance.Get(id);
        }

        /// <summary>
        ///     Gets an icon by it's unique ID.
        /// </summary>
        ///<param name="id">The ID of the icon to retrieve.</param>
        ///<returns>The matching ScribbleIcon, or null.</returns>
        public ScribbleIcon Get(string id)
        {
            return Get(id, true, true, true);
        }

        /// <summary>
        ///     Gets an icon by it's unique ID.
        /// </summary>
        ///<param name="id">The ID of the icon to retrieve.</param>
        ///<param name="useWork">Flag indicating if the Icon Library WorkDirectoryPath should be included in the search.</param>
        ///<param name="useUser">Flag indicating if the Icon Library UserLibraryPath should be included in the search.</param>
        ///<param name="useFactory">Flag indicating if the Icon Library FactoryLibraryPath should be included in the search.</param>
        ///<returns>The matching ScribbleIcon, or null.</returns>
        public ScribbleIcon Get(string id, bool useWork, bool useUser, bool useFactory)
        {
            try
            {
                ScribbleIcon retVal = null;

                // A null or empty id returns null without touching the cache.
                if (false == String.IsNullOrEmpty(id))
                {
                    // A cached icon is returned without checking which folder holds its file now.
                    // The three flags only apply when the id is not cached yet, so a cache hit can
                    // come from a folder the caller excluded.
                    if (false == iconCache.TryGetValue(id, out retVal))
                    {
                        var filename = String.Format("{0}.xml", id);
                        // Search order is work, user, factory, so a working copy shadows library
                        // copies with the same id.
                        if (useWork && File.Exists(System.IO.Path.Combine(WorkDirectoryPath, filename)))
                        {
                            retVal = new ScribbleIcon(WorkDirectoryPath, id);
                        }
                        else if (useUser && File.Exists(System.IO.Path.Combine(UserLibraryPath, filename)))
                        {
                            retVal = new ScribbleIcon(UserLibraryPath, id);
                        }
                        else if (useFactory && File.Exists(System.IO.Path.Combine(FactoryLibraryPath, filename)))
                        {
                            retVal = new ScribbleIcon(FactoryLibraryPath, id);
                        }
                        else
                        {
                            return null;
                        }

                        iconCache[id] = retVal;
                    }
                    else
                    {
                        // A cached entry gets Update on every lookup instead of being rebuilt.
                        retVal.Update();
                    }
                }

                return retVal;
            }
            catch (Exception e)
            {
                // Any failure while loading is logged and reported as not found.
                ExceptionManager.LogException(e, TraceEventType.Error);
                return null;
            }
        }

        /// <summary>
        ///     Gets a list of all icons that have the requested tag.
        /// </summary>
        ///<param name="tag">The tag to find.</param>
        ///<param name="useWork">Flag indicating if the Icon Library WorkDirectoryPath should be included in the search.</param>
        ///<param name="useUser">Flag indicating if the Icon Library UserLibraryPath should be included in the search.</param>
        ///<param name="useFactory">Flag indicating if the Icon Library FactoryLibraryPath should be included in the search.</param>
        ///<returns>The matching ScribbleIcons, or null.</returns>
        public IEnumerable<ScribbleIcon> GetTagIcons(String tag, bool useWork, bool useUser, bool useFactory)
        {
            try
            {
                // This exception is caught below, so callers get null rather than an exception.
                if (String.IsNullOrEmpty(tag))
                    throw new ArgumentException("You must give a tag name when calling GetByTag().");

                List<ScribbleIcon> matchingIcons = new List<ScribbleIcon>();

                // Each listing resolves file names through GetIcon, which prefers the working
                // copy. An id present in several enabled folders can therefore appear more than
                // once in the result, each time as the same cached object.
                if (useUser)
                    matchingIcons.AddRange(GetUserLibraryIcons().Where(icon => icon.Tags.Contains(tag)));

                if (useFactory)
                    matchingIcons.AddRange(GetFactoryLibraryIcons().Where(icon => icon.Tags.Contains(tag)));

                if (useWork)
                    matchingIcons.AddRange(GetWorkIcons().Where(icon => icon.Tags.Contains(tag)));

                return matchingIcons;
            }
            catch (Exception e)
            {
                ExceptionManager.LogException(e, TraceEventType.Error);
                return null;
            }
        }

        #endregion

        #region Create

        /// <summary>
        ///     Constructs a new ScribbleIcon object from the strokes given.
        /// </summary>
        ///<param name="strokes">The strokes to use to build the icon.</param>
        ///<returns>The new ScribbleIcon.</returns>
        public ScribbleIcon CreateFromStrokeCollection(StrokeCollection strokes)
        {
            ScribbleIcon i = new ScribbleIcon(WorkDirectoryPath);
            i.Strokes = strokes;
            i.Save();
            // The file is written before the cache entry. Dictionary.Add throws if the id is
            // already cached, leaving the saved file behind.
            iconCache.Add(i.Id, i);
            return i;
        }

        /// <summary>
        ///     Constructs a new ScribbleIcon from the BMP, JPG, or PNG file given.
        /// </summary>
        ///<param name="filename">The bitmap file to import.</param>
        ///<returns>The new ScribbleIcon.</returns>
        public ScribbleIcon CreateFromBitmapImage(String filename)
        {
            BitmapImage imported = new BitmapImage(new Uri(filename));
            return CreateFromBitmapImage(imported);
        }

        /// <summary>
        ///     Constructs a new ScribbleIcon from the bitmapp.
        /// </summary>
        ///<param name="image">The source bitmap.</param>
        ///<returns>The processed icon for the given bitmap.</returns>
        public ScribbleIcon CreateFromImage(System.Drawing.Image image)
        {
            if (image == null)
                return null;

            MemoryStream i = new MemoryStream();
            // Saves in the image's own format rather than converting it.
            image.Save(i, image.RawFormat);
            i.Position = 0;

            BitmapImage b = new BitmapImage();
            b.BeginInit();
            b.StreamSource = i;
            b.EndInit();

            return CreateFromBitmapImage(b);
        }

        /// <summary>
        ///     Constructs a new ScribbleIcon from a bitmap stream.
        /// </summary>
        ///<param name="imageStream">Stream to read the image from.</param>
        ///<returns>Converted ScribbleIcon.</returns>
        public ScribbleIcon CreateFromStream(Stream imageStream)
        {
            if (imageStream == null)
                return null;

            BitmapImage b = new BitmapImage();
            b.BeginInit();
            b.StreamSource = imageStream;
            b.EndInit();

            return CreateFromBitmapImage(b);
        }

        /// <summary>
        ///     Constructs a new ScribbleIcon object from the BitmapImage given.
        /// </summary>
        ///<param name="bitmapImage">The source bitmap.</param>
        ///<returns>The new ScribbleIcon.</returns>
        public ScribbleIcon CreateFromBitmapImage(BitmapImage bitmapImage)
        {
            ScribbleIcon i = new ScribbleIcon(WorkDirectoryPath);
            i.BitmapSource = bitmapImage;
            i.Save();
            iconCache.Add(i.Id, i);
            return i;
        }

        /// <summary>
        ///     Constructs a new ScribbleIcon object from an existing one.
        /// </summary>
        ///<param name="icon">The ScribbleIcon to copy.</param>
        ///<returns>The new ScribbleIcon.</returns>
        public ScribbleIcon CreateFromExtant(ScribbleIcon icon)
        {
            ScribbleIcon retVal = new ScribbleIcon(icon);
            iconCache.Add(retVal.Id, retVal);
            return retVal;
        }

        /// <summary>
        ///     Creates a new ScribbleIcon direct from a list of colours c0 > c1 > c2 etc.
        /// </summary>
        public ScribbleIcon CreateFromColours(List<IconLibrayColor> colourList)
        {
            var strokeCollection = new StrokeCollection();
            HashSet<IconLibrayColor> uniqueColours = new HashSet<IconLibrayColor>();
            foreach (var colour in colourList)
            {
                uniqueColours.Add(colour);
            }
            // Duplicate colours collapse here, as far as IconLibrayColor equality treats them as
            // equal, so each distinct colour gets one band.
            int colourCount = uniqueColours.Count;
            int IconWidth = ScribbleIcon.IconWidth;
            int IconHeight = ScribbleIcon.IconHeight;

            if (colourCount != 1)
            {
                // The division is integer, so the band width is truncated. For example, a width of
                // 32 with 3 colours gives 10-pixel bands drawn as 5 two-pixel strokes, leaving 2
                // pixels undrawn on the right. An empty list gives zero colours and the division
                // throws.
                int width = (int)Math.Round((double)(IconWidth / colourCount), 0);
                // With more colours than half the icon width, bands would be under one stroke
                // wide, so no icon is made and null is returned.
                if (width < 2)
                    return null;

                int leftHalfStrokeX = 0;
                foreach (var wColor in uniqueColours)
                {
                    Color c = IconLibraryColourToWcfColour(wColor);

                    // Create the context & stroke attributes
                    DrawingAttributes attribs = new DrawingAttributes();
                    // All strokes of one colour share this attributes object.
                    attribs.Width = 2.4f;
                    attribs.Height = 2.4f;
                    attribs.Color = c;
                    attribs.FitToCurve = true;

                    for (int i = 0; i < width; i += 2)
                    {
                        var pointTopStart = new StylusPoint(leftHalfStrokeX, 0);
                        var pointBottomFinish = new StylusPoint(leftHalfStrokeX, IconHeight);
                        var points = new StylusPointCollection();
                        points.Add(pointTopStart);
                        points.Add(pointBottomFinish);

                        Stroke stroke = new Stroke(points);
                        stroke.DrawingAttributes = attribs;
                        leftHalfStrokeX += 2;
                        strokeCollection.Add(stroke);
                    }
                }
            }
            else
            {
                // Only one colour
                Stroke stroke = GetColourScribbleTemplate();

                // With a single distinct colour, a recoloured template scribble is used instead of
                // bands.
                Color c = IconLibraryColourToWcfColour(colourList.First());
                stroke.DrawingAttributes.Color = c;

                strokeCollection.Add(stroke);
            }

            return CreateFromStrokeCollection(strokeCollection);
        }

        /// <summary>
        /// Converts an Icon library text colour into a WPF Colour.
        /// </summary>
        /// <param name="c">IconLibraryColour to convert.</param>
        /// <returns>WPF Colour</returns>
        private static Color IconLibraryColourToWcfColour(IconLibrayColor c)
        {
            return new Color { A = c.Alpha, R = c.Red, G = c.Green, B = c.Blue };
        }


        private static Stroke colourSribbleTemplate = null;
        private static Stroke GetColourScribbleTemplate()
        {
            if (colourSribbleTemplate == null)
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(Resources.colourStroke);
                XmlNode firstnode = doc.DocumentElement;

                var xmlHelper = new StrokeCollectionXmlHelper();
                colourSribbleTemplate = xmlHelper.FactoryLoadStroke(firstnode);
            }

            // Clone so callers can recolour the result without changing the cached template. The
            // XML resource is parsed only on first use.
            return colourSribbleTemplate.Clone();
        }
        #endregion

        #region Transfer Slot

        /// <summary>
        ///     Gets or sets the ID of the icon currently stored in the transfer slot.
        /// </summary>
        ///<see cref="IconLibrary.CurrentInkFileRegistryValue"/>
        public static String TransferIconId
        {
            get
            {
                // Kept under the current user's registry key so every process of that user sees
                // the same slot. Returns null when the key is missing.
                return Registry.GetValue(RegistryKey, CurrentInkFileRegistryValue, null) as String;
            }
            set
            {
                // Registry.SetValue rejects null, so clearing the slot writes an empty string,
                // which GetIcon treats as no icon.
                Registry.SetValue(RegistryKey, CurrentInkFileRegistryValue, value == null ? String.Empty : value);
            }
        }

        /// <summary>
        ///     Gets or sets the icon currently stored in the transfer slot.
        /// </summary>
        public ScribbleIcon TransferIcon
        {
            get { return GetIcon(TransferIconId); }
            set { TransferIconId = value == null ? null : value.Id; }
        }

        #endregion

        #region Working Set

        /// <summary>
        ///     Clears the users working set directory.
        /// </summary>
        ///<remarks>Any failure to delete a work file will be ignored.</remarks>
        public void PurgeWorkingSet()
        {
            // Deletes files, skipping any that fail with an IO or access error, and clears
            // iconCache, so later lookups read icons from disk again.
            iconCache.Clear();
            foreach (var i in Directory.GetFiles(WorkDirectoryPath))
            {
                try
                {
                    File.Delete(i);
                }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
            }
        }

        #region Save ICO

        /// <summary>
        ///     Saves an icon to an XmlTextWriter.
        /// </summary>
        ///<param name="writer">The destination to save to.</param>
        ///<param name="iconId">The ID of the icon to save.</param>
        public void SaveIcon(XmlWriter writer, String iconId)
        {
            ScribbleIcon i = Get(iconId);
            if (i == null)
                return;

            i.Save(writer);
        }

        #endregion

        #region Load ICO

        /// <summary>
        ///     Loads icons into the working set from a console instance XmlNode.
        /// </summary>
        ///<param name="node">The source console instance node.</param>
        public void LoadIconsToWorkingSet(XmlNode node)
        {
            foreach (XmlNode i in node.SelectNodes(ScribbleIcon.XmlNodeName))
            {
                LoadIconToWorkingSet(i);
            }
        }

        /// <summary>
        ///     Loads an icon into the working set from an XmlNode.
        /// </summary>
        ///<param name="iconNode">The source icon node.</param>
        ///<returns>The loaded ScribbleIcon.</returns>
        public ScribbleIcon LoadIconToWorkingSet(XmlNode iconNode)
        {
            // Writes to the working folder, replacing any file with the same id.
            ScribbleIcon i = new ScribbleIcon(WorkDirectoryPath, iconNode);
            i.Save();
            ScribbleIcon pruneCandidate;
            // An instance already cached for this id gets Update after the new file is written,
            // and is then replaced in the cache by the new object.
            if (iconCache.TryGetValue(i.Id, out pruneCandidate))
            {
                pruneCandidate.Update();
            }

            iconCache[i.Id] = i;
            return i;
        }

        /// <summary>
        ///     Creates an ICO from an icon node, but does not save it or add it to the icon library.
        /// </summary>
        ///<param name="iconNode">The source icon node.</param>
        ///<returns>The loaded ScribbleIcon.</returns>
        public ScribbleIcon CreateScribbleIcon(XmlNode iconNode)
        {
            return new ScribbleIcon(iconNode);
        }

        #endregion Load ICO

        #endregion

        #region History

        /// <summary>
        ///     Reloads the icon history file.
        /// </summary>
        public void ReloadHistory()
        {
            history.Load();
        }

        /// <summary>
        ///     Adds an icon to the beginning of the icon history.
        /// </summary>
        ///<param name="icon">The icon to add.</param>
        public void AddToHistory(ScribbleIcon icon)
        {
            history.Enqueue(icon.Id);
        }

        /// <summary>
        ///     Gets the icon history.
        /// </summary>
        ///<returns>A list of the icons present in the history file.</returns>
        public IEnumerable<ScribbleIcon> GetHistory()
        {
            // Lazy: each enumeration looks the ids up again, and ids with no file in any folder
            // are dropped.
            return history.Select(i => GetIcon(i)).Where(p => p != null);
        }

        #endregion

        #region Libraries

        #region Ajdustment

        /// <summary>
        ///     Adds an icon to the user library.
        /// </summary>
        ///<param name="icon">The icon to add.</param>
        public void AddToUserLibrary(ScribbleIcon icon)
        {
            SetDirectory(icon, UserLibraryPath);
        }

        /// <summary>
        ///     Adds an icon to the factory library.
        /// </summary>
        ///<param name="icon">The icon to add.</param>
        public void AddToFactoryLibrary(ScribbleIcon icon)
        {
            SetDirectory(icon, FactoryLibraryPath);
        }

        private static void SetDirectory(ScribbleIcon icon, String directory)
        {
            // The icon is written in the new folder. Its file in the former folder is not removed
            // here.
            icon.DirectoryPath = directory;
            icon.Save();
        }
        #endregion

        #region Retrieval

        /// <summary>
        ///     Gets the icons in the factory library.
        /// </summary>
        ///<returns>A list of icons in the factory library.</returns>
        public IEnumerable<ScribbleIcon> GetFactoryLibraryIcons()
        {
            return GetDirectoryIcons(FactoryLibraryPath).OrderBy(i => i.Name);
        }

        /// <summary>
        ///     Gets the icons in the user library.
        /// </summary>
        ///<returns>A list of icons in the user library.</returns>
        public IEnumerable<ScribbleIcon> GetUserLibraryIcons()
        {
            return GetDirectoryIcons(UserLibraryPath).OrderBy(i => i.Name);
        }

        /// <summary>
        ///     Gets the icons in the work library.
        /// </summary>
        ///<returns>A list of icons in the work library.</returns>
        public IEnumerable<ScribbleIcon> GetWorkIcons()
        {
            return GetDirectoryIcons(WorkDirectoryPath).OrderBy(i => i.Name);
        }

        /// <summary>
        ///     Gets the icons in the factory library and the user library.
        /// </summary>
        ///<returns>A list of icons in the factory and user libraries.</returns>
        public IEnumerable<ScribbleIcon> GetFactoryAndUserLibraryIcons()
        {
            return GetDirectoryIcons(FactoryLibraryPath).Concat(GetDirectoryIcons(UserLibraryPath)).OrderBy(i => i.Name);
        }

        private IEnumerable<ScribbleIcon> GetDirectoryIcons(String IconLibraryPath)
        {
            List<ScribbleIcon> icons = new List<ScribbleIcon>();

            // Every file in the folder is taken as an id by stripping its extension. The icon
            // returned may come from another folder, since GetIcon searches the working folder
            // first.
            foreach (String f in Directory.GetFiles(IconLibraryPath).Select(f => Path.GetFileNameWithoutExtension(f)))
            {
                var icon = GetIcon(f);
                if (icon != null)
                {
                    icons.Add(icon);
                }
            }

            return icons;
        }

        #endregion

        #region Persistance

        /// <summary>
        ///     Stores an icon in the local directory.
        /// </summary>
        ///<param name="icon">The icon to save.</param>
        public void SaveIcon(ScribbleIcon icon)
        {
            icon.Save();

            var filename = String.Format("{0}.xml", icon.Id);
            // After saving in its own folder, the icon overwrites same-id copies that already
            // exist in the other folders. No new copies are created.
            if (icon.DirectoryPath != WorkDirectoryPath && File.Exists(System.IO.Path.Combine(WorkDirectoryPath, filename)))
            {
                File.Copy(icon.FilePath, System.IO.Path.Combine(WorkDirectoryPath, filename), true);
            }

            if (icon.DirectoryPath != UserLibraryPath && File.Exists(System.IO.Path.Combine(UserLibraryPath, filename)))
            {
                File.Copy(icon.FilePath, System.IO.Path.Combine(UserLibraryPath, filename), true);
            }

            if (icon.DirectoryPath != FactoryLibraryPath && File.Exists(System.IO.Path.Combine(FactoryLibraryPath, filename)))
            {
                File.Copy(icon.FilePath, System.IO.Path.Combine(FactoryLibraryPath, filename), true);
            }
        }

        /// <summary>
        ///  Deletes the given icon Library file
        /// </summary>
        public void DeleteIcon(ScribbleIcon icon)
        {
            var filename = String.Format("{0}.xml", icon.Id);

            // File.Delete does not throw for an absent file, so the icon may live in any subset of
            // the folders.
            File.Delete(System.IO.Path.Combine(WorkDirectoryPath, filename));
            File.Delete(System.IO.Path.Combine(UserLibraryPath, filename));
            File.Delete(System.IO.Path.Combine(FactoryLibraryPath, filename));

            // Done last, so if a delete throws, the cache entry stays.
            iconCache.Remove(icon.Id);
        }

        /// <summary>
        ///  Deletes the icons specified
        /// </summary>
        /// <param name="iconList"> list of icons to be deleted</param>
        public void DeleteIcons(IEnumerable<ScribbleIcon> iconList)
        {
            foreach (ScribbleIcon icon in iconList)
            {
                DeleteIcon(icon);
            }
        }
        #endregion

        #endregion

        /// <summary>
        ///     Gets the complete list of tags applied to icons in the factory and user libraries.
        /// </summary>
        /// <returns>An enumerable list of all icon tags in the factory and user library.</returns>
        public IEnumerable<string> GetKeywordList()
        {
            // Used as a set so each tag is listed once.
            Dictionary<string, bool> tagNameIndex = new Dictionary<string, bool>();

            try
            {
                foreach (ScribbleIcon factoryAndUserIcon in GetFactoryAndUserLibraryIcons())
                {
                    foreach (string tag in factoryAndUserIcon.Tags)
                    {
                        tagNameIndex[tag] = true;
                    }
                }

                return new List<string>(tagNameIndex.Keys);
            }
            catch (Exception e)
            {
                // If we have extracted any data from the factory and user libraries, return this.
                if (tagNameIndex.Count > 0)
                {
                    // Partial tags are returned with a warning. Only a failure before any tag was
                    // gathered reaches the caller.
                    ExceptionManager.LogException(new InvalidOperationException("Unable to get the complete list of factory or user Icon Library keywords", e), TraceEventType.Warning);

                    return new List<string>(tagNameIndex.Keys);
                }
                else
                {
                    throw new InvalidOperationException("Unable to get the list of factory and user Icon Library keywords", e);
                }
            }
        }

        /// <summary>
        /// Set the factory library path so other apps know to look elsewhere.
        /// </summary>
        /// <param name="path">Path to factory library.</param>
        public void SetFactoryLibraryPath(string path)
        {
            // The path is static, so this affects every user of it in this process only. The cache
            // is cleared because entries may have been resolved against the old factory folder.
            FactoryLibraryPath = path;
            this.iconCache.Clear();
        }
    }
}
