/*
 * Keeps an in-memory registry of lighting fixtures, keyed by the string form of their FixtureId,
 * where each entry holds a name, a DMX universe, a start address, a channel count and an optional
 * ActivePersonality. ActiveFixtures routes every per-fixture query and update through GetFixture,
 * which checks a one-entry cache before the dictionary, so Remove and RemoveAll must clear that
 * cache to keep removed fixtures from coming back. Queries on unknown fixtures return null, 0 or
 * false instead of throwing. The class also maps swatch Uris to thumbnail files: it writes byte or
 * bitmap thumbnails as quality-50 JPEGs into a Thumbnails folder under the common application data
 * path, then records the file name.
 */
using System;

using System.Collections.Generic;

using Microsoft.Win32;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Weltezo.Citp.PersonalityMapping;
using Weltezo.General.ExceptionHandling;
using System.Diagnostics;
using System.Windows.Forms;

namespace Weltezo.Citp.ActiveFixture
{
    // We have a class to store information about each active fixture
    public class ActiveFixture
    {
        /// <summary>
        /// Set once by the constructor; GetFixture compares this against the requested id when it
        /// checks its one-entry cache.
        /// </summary>
        private FixtureId m_ID;
        private int m_DeskID;
        private string m_Name;
        private string m_Product;
        private string m_Manufacturer;
        private int m_DmxUniverse;
        private int m_DMXAddress;
        private int m_DmxChannels;
        /// <summary>
        /// Stays null until SetPersonalityFile or SetPersonalityString attaches one, and every
        /// caller below checks for null before using it.
        /// </summary>
        private ActivePersonality m_Personality;


        public FixtureId ID
        {
            get { return m_ID; }
            set { m_ID = value; }
        }

        public int DeskID
        {
            get { return m_DeskID; }
            set { m_DeskID = value; }
        }

        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }
        
        public string Product
        {
            get { return m_Product; }
            set { m_Product = value; }
        }

        public string Manufacturer
        {
            get { return m_Manufacturer; }
            set { m_Manufacturer = value; }
        }
 
        public int DmxUniverse
        {
            get { return m_DmxUniverse; }
            set { m_DmxUniverse = value; }
        }

        public int DMXAddress
        {
            get { return m_DMXAddress; }
            set { m_DMXAddress = value; }
        }

        public int DmxChannels
        {
            get { return m_DmxChannels; }
            set { m_DmxChannels = value; }
        }

        public ActivePersonality Personality
        {
            get { return m_Personality; }
            set { m_Personality = value; }
        }

        /// <summary>
        /// Only the id is set here; Add fills in the name and DMX fields afterwards.
        /// </summary>
        public ActiveFixture(FixtureId FixtureID)
        {
            this.ID = FixtureID;
        }
    }


    // All of the active fixtures we know about
    public class ActiveFixtures
    {
        /// <summary>
        /// One-entry cache of the most recent successful GetFixture result; it must be cleared
        /// whenever its fixture leaves Fixtures, or GetFixture would keep returning a removed
        /// fixture.
        /// </summary>
        private ActiveFixture LastActiveFixtureLookup;

        /// <summary>
        /// Keyed by FixtureId.ToString(), so two ids with the same string form count as one
        /// fixture.
        /// </summary>
        private Dictionary<string, ActiveFixture> Fixtures = new Dictionary<string, ActiveFixture>();
        private Dictionary<int, string> DeskIDAssignment = new Dictionary<int, string>();
        /// <summary>
        /// Maps each swatch Uri to the path of its saved thumbnail; the device is not part of the
        /// key, so the same Uri from two devices shares one entry and the later registration wins.
        /// </summary>
        private Dictionary<Uri, string> Swatches = new Dictionary<Uri, string>();
        public ActiveFixtures()
        {
        }

        public void SendPersonality(FixtureId fixture)
        {
        }


        // Have we completed entering a personality yet?
        private void Fido_PersonalityComplete(object sender, FixtureEventArgs e)
        {
            // Sets the completion flag only when the fixture and its personality both exist;
            // otherwise the event has no effect.
            ActiveFixture fixture = GetFixture(e.FixtureID);

            if(fixture != null && fixture.Personality != null) fixture.Personality.Complete = true;
        }
        ~ActiveFixtures()
        {
        }

        // Return the actual active fixture given the FIDs
        public ActiveFixture GetFixture(FixtureId ID)
        {
            // First of all, try using the last character we looked up to save doing a dictionary lookup
            if (LastActiveFixtureLookup != null && LastActiveFixtureLookup.ID == ID)
                return LastActiveFixtureLookup;

            // Search for it in the dictionary...
            if (Fixtures.ContainsKey(ID.ToString()))
            {
                // Refreshes the cache so a repeated query for the same id can be answered without
                // hashing the key string.
                LastActiveFixtureLookup = Fixtures[ID.ToString()];
                return LastActiveFixtureLookup;
            }

            // Unknown ids give null, which every wrapper below turns into its own default.
            return null;
        }

        public string GetPersonality(FixtureId ID)
        {
            // With no fixture or no personality the caller gets an empty string, not null.
            string personality = "";
            ActiveFixture active = GetFixture(ID);

            // The XML comes from serialising the attached personality with SaveXml.
            if (active != null && active.Personality != null) personality = active.Personality.SaveXml();
            return personality;
        }

        // Are any Personality Layers incomplete for a particular Fixture
        public bool IsPersonalityComplete(FixtureId FixtureID)
        {
            ActiveFixture Fixture = this.GetFixture(FixtureID);
            // A missing fixture or personality counts as incomplete, so callers cannot tell
            // "unknown" apart from "not finished".
            if (Fixture != null && Fixture.Personality != null) return Fixture.Personality.Complete;
            return false;
        }

        public string GetFixtureName(FixtureId ID)
        {
            ActiveFixture Fixture = this.GetFixture(ID);
            if (Fixture != null) return Fixture.Name;
            return null;
        }

        /// <summary>
        /// Reports success through the return value; on false the ref argument keeps whatever the
        /// caller passed in.
        /// </summary>
        public bool GetFixtureManufacturer(FixtureId ID, ref string Manufacturer)
        {
            ActiveFixture Fixture = this.GetFixture(ID);
            if (Fixture != null)
            {
                // This can still hand back null, because Add never sets Manufacturer.
                Manufacturer = Fixture.Manufacturer;
                return true;
            }
            return false;
        }

        public int GetDMXChannelCount(FixtureId ID)
        {
            ActiveFixture Fixture = this.GetFixture(ID);
            if (Fixture != null) return Fixture.DmxChannels;
            // A return of 0 is ambiguous: it is used both for an unknown fixture and for a stored
            // channel count of zero. The universe and address getters below behave the same way.
            return 0;
        }

        public int GetDmxUniverse(FixtureId ID)
        {
            ActiveFixture Fixture = this.GetFixture(ID);
            if (Fixture != null) return Fixture.DmxUniverse;
            return 0;
        }

        public int GetDMXAddress(FixtureId ID)
        {
            ActiveFixture Fixture = this.GetFixture(ID);
            if (Fixture != null) return Fixture.DMXAddress;
            return 0;
        }

        public bool SetDMXAddress(FixtureId ID, int DmxAddress)
        {
            ActiveFixture Fixture = this.GetFixture(ID);
            if (Fixture != null)
            {
                // The value is stored without any range check against the DMX address space or the
                // channel count.
                Fixture.DMXAddress = DmxAddress;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Moves the fixture to a new universe and address in one step; like the two-argument form
        /// it returns false and changes nothing for an unknown id.
        /// </summary>
        public bool SetDMXAddress(FixtureId ID, int DmxUniverse, int DmxAddress)
        {
            ActiveFixture Fixture = this.GetFixture(ID);

            if (Fixture != null)
            {
                Fixture.DmxUniverse = DmxUniverse;
                Fixture.DMXAddress = DmxAddress;
                return true;
            }

            return false;
        }

        public void SetPersonalityFile(FixtureId myId, string personalityFile, string modeName, string fixtureName, FixtureDefinitionsLoader mapping)
        {
            ActiveFixture Fixture = this.GetFixture(myId);
            //attach a personality to an active fixture and update fields in the fixture definition from those found in the personality
            if (Fixture != null)
            {
                // Any existing personality is replaced, along with its Complete flag, before the
                // file is loaded. If LoadXml throws, the fixture is left holding the new, partly
                // loaded personality.
                Fixture.Personality = new ActivePersonality(myId.ToString(), fixtureName);
                Fixture.Personality.LoadXml(personalityFile, modeName);
            }

        }

        public void SetPersonalityString(FixtureId myId, string personalityXml, string fixtureName)
        {
            ActiveFixture Fixture = this.GetFixture(myId);
            //attach a personality to an active fixture and update fields in the fixture definition from those found in the personality
            if (Fixture != null)
            {
                // Follows the same replace-then-load order as SetPersonalityFile, but the source
                // is an XML string, not a file and mode name.
                Fixture.Personality = new ActivePersonality(myId.ToString(), fixtureName);
                Fixture.Personality.LoadXmlString(personalityXml);
            }

        }

        public void AddMediaFunctionToPersonality(FixtureId fixtureId, byte libraryID, short elementID, byte minDmx, byte maxDmx, string name,
        Uri swatchId, FixtureDefinitionsLoader mapping)
        {
            ActiveFixture Fixture = this.GetFixture(fixtureId);
            if (Fixture != null)
            {
                // Only a NullReferenceException from the personality call is caught and logged as
                // a warning; any other exception reaches the caller. A fixture with no personality
                // is skipped without notice.
                try
                {
                    if (Fixture.Personality != null)
                    {
                        Fixture.Personality.AddMediaFunctionToPersonality(libraryID, elementID, minDmx, maxDmx, name, swatchId, mapping);
                    }
                }
                catch (System.NullReferenceException ex)
                {
                    ExceptionManager.LogException(ex, TraceEventType.Warning);
                }
            }
        }

        public void AddSwatch(global::Acn.Rdm.UId device, Uri swatchID, string filename)
        {
           // The indexer overwrites an earlier file name for the same Uri instead of throwing on a
           // duplicate key.
           Swatches[swatchID] = filename;
        }

        /// <summary>
        /// The lock is static, so the byte-array AddSwatch is serialised across all ActiveFixtures
        /// instances, covering folder creation, the file write and the map update.
        /// </summary>
        static object addSwatchLock = new Object();


        // Adds a byte[] for a swatch
        public void AddSwatch(global::Acn.Rdm.UId device, Uri swatchId, byte[] thumbnailBuffer)
        {
            // A null buffer is ignored without saving or registering anything.
            if (thumbnailBuffer != null)
            {
                
               try
                {
                    // Holding the lock around the existence check and the CreateDirectory call
                    // keeps two threads from racing to create the folder or write the same file.
                    lock (addSwatchLock)
                    {
                        string swatchFolder = Path.Combine(Application.CommonAppDataPath, "Thumbnails");
                        if (!Directory.Exists(swatchFolder))
                            Directory.CreateDirectory(swatchFolder);

                        // Swatch uri's seem to be totally randomised, so revert back to this
                        string filename = Path.Combine(swatchFolder, swatchId.AbsoluteUri.Replace("://", "-").Replace("/", "-") + ".jpg");

                        // Image.FromStream throws ArgumentException for bytes that are not a
                        // readable image, and the catch below turns that into a logged warning.
                        using (Image graphic = Image.FromStream(new MemoryStream(thumbnailBuffer)))
                        {
                           SaveCompressedImage(graphic, filename);
                        }
                        // Registration happens only after a successful save, so the map never
                        // points at a file whose write failed.
                        AddSwatch(device, swatchId, filename);
                    }
                }
                catch (IOException ex)
                {
                    // File errors are logged as warnings, and the swatch stays unregistered
                    // because the AddSwatch call above is never reached.
                    ExceptionManager.LogException(ex, TraceEventType.Warning);
                    // Avoid crashing on a file error
                }
                catch (ArgumentException ex)
                {
                    ExceptionManager.LogException(ex, TraceEventType.Warning);
                    // Avoid crashing on invalid jpeg's
                }
            }
        }

        /// <summary>
        /// Method to save a file to a formatted jpg
        /// </summary>
        /// <param name="img"></param>
        /// <param name="filename"></param>
        private void SaveCompressedImage(Image img, string filename)
        {
            // Finds the JPEG codec by format GUID, then saves the image with a single quality
            // parameter attached.
            ImageCodecInfo jpgEncoder = GetEncoder(ImageFormat.Jpeg);

            // Create an Encoder object based on the GUID

            // for the Quality parameter category.
            System.Drawing.Imaging.Encoder myEncoder =
                System.Drawing.Imaging.Encoder.Quality;

            // Create an EncoderParameters object.
            // An EncoderParameters object has an array of EncoderParameter
            // objects. In this case, there is only one
            // EncoderParameter object in the array.
            EncoderParameters myEncoderParameters = new EncoderParameters(1);

            // JPEG quality runs from 0 to 100; 50 gives smaller thumbnail files at the cost of
            // some detail.
            EncoderParameter myEncoderParameter = new EncoderParameter(myEncoder, 50L);
            myEncoderParameters.Param[0] = myEncoderParameter;
            img.Save(filename, jpgEncoder, myEncoderParameters);
        }

        /// <summary>
        /// Method to get the currenet method for encodeing jpg's
        /// </summary>
        /// <param name="format"></param>
        /// <returns></returns>
        private ImageCodecInfo GetEncoder(ImageFormat format)
        {

            // Scans the codecs from GetImageDecoders and returns the first whose FormatID matches
            // the format's Guid.
            ImageCodecInfo[] codecs = ImageCodecInfo.GetImageDecoders();

            foreach (ImageCodecInfo codec in codecs)
            {
                if (codec.FormatID == format.Guid)
                {
                    return codec;
                }
            }
            // Null means no codec matched the requested format.
            return null;
        }

        /// <summary>
        /// Add a bitmap 
        /// </summary>
        /// <param name="device"></param>
        /// <param name="swatchID"></param>
        /// <param name="thumbnail"></param>
        public void AddSwatch(global::Acn.Rdm.UId device, Uri swatchID, Bitmap thumbnail)
        {
            
            if (thumbnail != null)
            {
                // Writes to the same Thumbnails folder as the byte-array overload, but runs
                // outside addSwatchLock and catches nothing, so folder, encoding and file errors
                // reach the caller.
                string swatchFolder = Path.Combine(Application.CommonAppDataPath, "Thumbnails");

                if (!Directory.Exists(swatchFolder))
                {
                    Directory.CreateDirectory(swatchFolder);
                }

                string swatchName = swatchID == null ? null : swatchID.ToString().Replace("://", "-").Replace("/", "-");
                string filename = Path.Combine(swatchFolder, swatchName + ".jpg");
                SaveCompressedImage(thumbnail, filename);

                // The map is updated only after the JPEG has been written.
                AddSwatch(device, swatchID, filename);
            }
        }

        public string GetSwatch(global::Acn.Rdm.UId Device, Uri swatchID)
        {
            string filename;
            // A null Uri is checked first and returns null, so TryGetValue is never called with a
            // null key.
            if (swatchID != null && Swatches.TryGetValue(swatchID, out filename))
                return filename;
            return null;
        }

        public int RemoveAllSwatches()
        {
            // Only the Uri-to-file map is cleared; JPEG files already written to the Thumbnails
            // folder stay on disk. It always returns 0.
            Swatches.Clear();
            return 0;
        }

        // Add a Fixture to the database
        public void Add(FixtureId ID, string Name, int DMXChannels, int DMXUniverse, int DMXAddress)
        {
            // Are we already aware of this fixture?
            if (!Fixtures.ContainsKey(ID.ToString()))
            {
                // Runs only for an unseen id. A repeated Add leaves the existing fixture,
                // including its personality and DMX fields, untouched rather than updating it.
                ActiveFixture Fixture = new ActiveFixture(ID);

                Fixture.Name = Name;
                Fixture.DmxChannels = DMXChannels;
                Fixture.DmxUniverse = DMXUniverse;
                Fixture.DMXAddress = DMXAddress;

                // Uses the same ToString key that GetFixture and Remove look up.
                Fixtures.Add(ID.ToString(), Fixture);
            }
        }

        // Remove a fixture from the database
        public void Remove(FixtureId ID)
        {
            if (Fixtures.ContainsKey(ID.ToString()))
            {
                // Is this the one we have cached in LastActiveFixtureLookup? If it is, NULL it out...
                if (LastActiveFixtureLookup == Fixtures[ID.ToString()])
                    LastActiveFixtureLookup = null;

                // The cache has already been cleared above when it pointed at this fixture, so
                // removing the entry here cannot leave a stale cached hit.
                Fixtures.Remove(ID.ToString());
                
            }
        }

        // Clears ALL of the fixtures Out
        public int RemoveAll(global::Acn.Rdm.UId DeviceID)
        {
            // Clears every fixture whatever device id is passed, then resets the cache for the
            // same reason Remove does; it always returns 0.
            Fixtures.Clear();

            LastActiveFixtureLookup = null;

            return 0;
        }

        public int Count()
        {
            return Fixtures.Count;
        }


        public List<FixtureId> GetFixtureIds()
        {
            // Returns a new list, so callers can change it without touching the registry; the
            // order follows the dictionary's enumeration.
            List<FixtureId> ids = new List<FixtureId>();

            foreach (KeyValuePair<string, ActiveFixture> fixture in Fixtures)
                ids.Add(fixture.Value.ID);

            return ids;
        }
    }
}
