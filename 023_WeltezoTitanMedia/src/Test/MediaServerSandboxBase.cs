/*
 * Simulates a media server for tests: an in-memory list of surfaces and their layers answers the
 * surface and layer calls, while a real folder tree on disk backs the media library and upload
 * handling. Subclasses must fill TestSurfaces and the library and upload folder fields before use.
 * NewShow copies TestSurfaces into Surfaces, and each call that adds, removes or replaces surfaces
 * renumbers them so every SurfaceIndex equals its list position. Uploads go through
 * GetPathForIncomingFile, which packs bank, file name and client id into one file name in the
 * upload folder, and EndMediaUpload later unpacks that name to move each file into its bank.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Weltezo.Acw;
using Weltezo.Acw.Ai;
using Weltezo.General.ExceptionHandling;
using Weltezo.Titan.Time;

namespace Weltezo.TitanMedia.Test
{
    public abstract class MediaServerSandboxBase : ITitanMediaCoreEvents
    {
        /// <summary>
        /// Live surface list for the current show. NewShow adds the very AiSurfaceInformation
        /// objects held in TestSurfaces, so edits made through the setters also change those
        /// template entries and reappear after the next NewShow.
        /// </summary>
        protected readonly List<AiSurfaceInformation> Surfaces = new List<AiSurfaceInformation>();
        /// <summary>
        /// Template filled by a subclass; NewShow iterates it, so it must be non-null before
        /// NewShow is called.
        /// </summary>
        protected List<AiSurfaceInformation> TestSurfaces;
        protected string serverFolder = string.Empty;
        protected string serverName = "Media Server Sandbox";
        /// <summary>
        /// Root of the media library with one subfolder per bank; FillMediaInfo, AddMediaBank and
        /// the upload methods all combine paths with it, so a subclass must set it first.
        /// </summary>
        protected string serverLibraryFolder;
        /// <summary>
        /// Staging folder for incoming files, named by GetPathForIncomingFile and emptied into the
        /// library by EndMediaUpload.
        /// </summary>
        protected string serverUploadFolder;

        /// <summary>
        /// Entries carrying any of these attributes are left out of FillMediaInfo's bank listing.
        /// The file mask also includes ReadOnly, so a read-only clip is hidden while a read-only
        /// bank folder still appears.
        /// </summary>
        private const FileAttributes IgnoreableFolders = FileAttributes.Hidden | FileAttributes.System | FileAttributes.Temporary | FileAttributes.NotContentIndexed;
        private const FileAttributes IgnoreableFiles = FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System | FileAttributes.Temporary | FileAttributes.NotContentIndexed;

        public virtual bool GetMediaServerType(ref MediaServerType type)
        {
            type = MediaServerType.Undefined;
            return true;
        }

        public bool SetMediaServerType(MediaServerType type)
        {
            return true;
        }

        public virtual bool GetNumberOutputs(ref int numberOfOutputs)
        {
            numberOfOutputs = 4;
            return true;
        }

        public bool GetBankCount(ref int bankCount)
        {
            bankCount = 5;
            return true;
        }

        public bool GetBankName(int bankIndex, ref string bankName)
        {
            bankName = string.Empty;
            return true;
        }

        public bool GetFileCount(int bankIndex, ref int fileCount)
        {
            fileCount = 20;
            return true;
        }

        public bool NewShow(string showName)
        {
            // Clearing first makes repeated NewShow calls leave exactly the TestSurfaces entries,
            // numbered 0 to n-1, rather than piling up duplicates.
            Surfaces.Clear();

            foreach (var ai in TestSurfaces)
            {
                Surfaces.Add(ai);
            }

            SyncSurfaceIndexes();

            return true;
        }

        public bool SetArtNetControlState(bool status)
        {
            return true;
        }

        public bool SaveCurrentProject(bool autoSave)
        {
            return true;
        }

        /// <summary>
        /// Keeps SurfaceIndex equal to list position. Removing the surface at 1 out of three shifts
        /// the last one from 2 to 1, and this loop rewrites its index to match.
        /// </summary>
        private void SyncSurfaceIndexes()
        {
            for (var index = 0; index < Surfaces.Count; index++)
            {
                Surfaces[index].SurfaceIndex = index;
            }
        }

        public bool FillAiSurfaceInformation(ref List<AiSurfaceInformation> surfaces)
        {
            // Hands out a new list holding the same surface objects: adding to or removing from
            // the caller's list leaves Surfaces alone, but changing a surface's fields changes the
            // stored surface.
            surfaces = Surfaces.ToList();
            return true;
        }

        public virtual bool CreateSurface(TitanSurfaceType type, int titanId)
        {
            // The new surface lands at the old count, for example position 3 when three surfaces
            // exist. It starts with no outputs and four parked layers, and SyncSurfaceIndexes then
            // writes its index.
            var index = Surfaces.Count;

            Surfaces.Add(new AiSurfaceInformation
            {
                SurfaceType = type,
                TitanId = titanId,
                ConnectedOutputs = new List<int>(),
                Layers = new List<AiLayerInformation>
                {
                    new AiLayerInformation {DmxAssignment = DmxAssignment.Parked},
                    new AiLayerInformation {DmxAssignment = DmxAssignment.Parked},
                    new AiLayerInformation {DmxAssignment = DmxAssignment.Parked},
                    new AiLayerInformation {DmxAssignment = DmxAssignment.Parked}
                }
            });

            SyncSurfaceIndexes();

            return true;
        }

        public virtual bool DeleteSurface(int surfaceIndex)
        {
            // After removal, later surfaces move down one place and are renumbered, so any index a
            // caller kept for them now points one surface further on.
            if (surfaceIndex < Surfaces.Count)
            {
                Surfaces.RemoveAt(surfaceIndex);
                SyncSurfaceIndexes();
                return true;
            }

            return false;
        }

        public bool GetSurfaceTitanId(int surfaceIndex, ref int titanId)
        {
            if (surfaceIndex < Surfaces.Count)
            {
                titanId = Surfaces[surfaceIndex].TitanId;
                return true;
            }

            return false;
        }

        public bool SetSurfaceTitanId(int surfaceIndex, int titanId)
        {
            if (surfaceIndex < Surfaces.Count)
            {
                Surfaces[surfaceIndex].TitanId = titanId;
                return true;
            }

            return false;
        }

        public bool GetSurfaceType(int surfaceIndex, ref TitanSurfaceType type)
        {
            if (surfaceIndex < Surfaces.Count)
            {
                type = Surfaces[surfaceIndex].SurfaceType;
                return true;
            }

            return false;
        }

        public bool GetSurfaceName(int surfaceIndex, ref string name)
        {
            if (surfaceIndex < Surfaces.Count)
            {
                name = Surfaces[surfaceIndex].Name;
                return true;
            }

            return false;
        }

        public bool SetSurfaceName(int surfaceIndex, string name)
        {
            if (surfaceIndex < Surfaces.Count)
            {
                Surfaces[surfaceIndex].Name = name;
                return true;
            }

            return false;
        }

        public bool GetSurfaceCanvasResolution(int surfaceIndex, ref int x, ref int y)
        {
            if (surfaceIndex < Surfaces.Count)
            {
                x = Surfaces[surfaceIndex].CanvasResolutionX;
                y = Surfaces[surfaceIndex].CanvasResolutionY;
                return true;
            }

            return false;
        }

        public bool SetSurfaceCanvasResolution(int surfaceIndex, int x, int y)
        {
            if (surfaceIndex < Surfaces.Count)
            {
                Surfaces[surfaceIndex].CanvasResolutionX = x;
                Surfaces[surfaceIndex].CanvasResolutionY = y;
                return true;
            }

            return false;
        }

        public bool GetLayerRenderOrder(int surfaceIndex, ref bool layerOrder)
        {
            if (surfaceIndex < Surfaces.Count)
            {
                layerOrder = Surfaces[surfaceIndex].RenderTopToBottom;
                return true;
            }

            return false;
        }

        public bool SetLayerRenderOrder(int surfaceIndex, bool layerOrder)
        {
            if (surfaceIndex < Surfaces.Count)
            {
                Surfaces[surfaceIndex].RenderTopToBottom = layerOrder;
                return true;
            }

            return false;
        }

        public bool GetSurfaceLayerCount(int surfaceIndex, ref int layerCount)
        {
            if (surfaceIndex < Surfaces.Count)
            {
                layerCount = Surfaces[surfaceIndex].Layers.Count;
                return true;
            }

            return false;
        }

        public bool UpdateSurfaceOutputs(int surfaceIndex, List<int> attachedOutputs)
        {
            if (surfaceIndex < Surfaces.Count)
            {
                // Stores the caller's list object itself, so later changes the caller makes to
                // attachedOutputs show up in ConnectedOutputs.
                Surfaces[surfaceIndex].ConnectedOutputs = attachedOutputs;
                return true;
            }

            return false;
        }

        public bool SetSurfaceControlState(int surfaceIndex, bool controlState)
        {
            return true;
        }

        public virtual bool CreateSurfaceLayer(int surfaceIndex)
        {
            if (surfaceIndex < Surfaces.Count)
            {
                Surfaces[surfaceIndex].Layers.Add(new AiLayerInformation {DmxAssignment = DmxAssignment.Parked});
                return true;
            }

            return false;
        }

        public virtual bool CreateSurfaceLayers(int surfaceIndex, int amount)
        {
            if (surfaceIndex < Surfaces.Count)
            {
                for (int i = 0; i < amount; i++)
                {
                    Surfaces[surfaceIndex].Layers.Add(new AiLayerInformation {DmxAssignment = DmxAssignment.Parked});
                }
                return true;
            }

            return false;
        }

        public virtual bool DeleteSurfaceLayer(int surfaceIndex, int layerIndex)
        {
            if (surfaceIndex < Surfaces.Count &&
                layerIndex < Surfaces[surfaceIndex].Layers.Count)
            {
                Surfaces[surfaceIndex].Layers.RemoveAt(layerIndex);
                return true;
            }

            return false;
        }

        public virtual bool DeleteSurfaceLayers(int surfaceIndex, int startingLayerIndex, int amount)
        {
            if (surfaceIndex < Surfaces.Count &&
                startingLayerIndex < Surfaces[surfaceIndex].Layers.Count)
            {
                Surfaces[surfaceIndex].Layers.RemoveRange(startingLayerIndex, amount);
                return true;
            }

            return false;
        }

        public bool GetDMXAddress(int surfaceIndex, int layerIndex, ref int universe, ref int channel)
        {
            throw new NotImplementedException();
        }

        public bool SetDMXAddress(int surfaceIndex, int layerIndex, int universe, int channel)
        {
            throw new NotImplementedException();
        }

        public void SetLayerControlValues(int surfaceIndex, int layerIndex, byte[] values, float speedMultiplier, float bpmOverride)
        {
        }

        public bool ToggleSampleRegionNDIOverlay(string streamName, bool activate)
        {
            return true;
        }

        public bool ToggleSamplePointOverlay(int surfaceIndex, bool activate)
        {
            return true;
        }

        public bool UpdateSelectedPoints(double x1, double y1, double x2, double y2)
        {
            return true;
        }

        public bool UpdateUnselectedPoints(IEnumerable<AcwFixtureLocation> locations)
        {
            return true;
        }

        public bool GetOutputName(int outputIndex, ref string name)
        {
            throw new NotImplementedException();
        }

        public bool SetOutputName(int outputIndex, ref string name)
        {
            throw new NotImplementedException();
        }

        public bool GetOutputResolution(int outputIndex, ref int width, ref int height)
        {
            throw new NotImplementedException();
        }

        public bool GetOutputInformation(int outputIndex, ref AiOutputInformation output)
        {
            throw new NotImplementedException();
        }

        public bool GetFileMetadata(int bankIndex, int fileIndex, ref string bankName, ref int fileArtNetChannelId, ref string filename,
            ref int transcodeState)
        {
            bankName = string.Empty;
            // The file index doubles as the Art-Net channel id, so file 5 reports channel 5; names
            // stay empty and the transcode state is 0.
            fileArtNetChannelId = fileIndex;
            filename = string.Empty;
            transcodeState = 0;
            return true;
        }

        public bool GenerateThumbnail(int bankIndex, int fileIndex, int width, int height)
        {
            return true;
        }

        public bool FillEffectCollection(ref List<AiLayerFXInformation> effectCollection)
        {
            // Produces 101 entries: id 0 named "None" with 16 raw DMX channels, then effects 1 to
            // 100 with 16 named parameters each.
            effectCollection = new List<AiLayerFXInformation>();
            effectCollection.Add(new AiLayerFXInformation(0, "None", "Raw DMX", 16)); // Raw DMX Channels Only

            for (int i = 1; i <= 100; i++)
            {
                string[] parameters = new string[16];

                for (int p = 0; p < 16; p++)
                {
                    // Parameter numbers are one-based, so effect 7 gets "E7 P1" up to "E7 P16".
                    parameters[p] = $"E{i} P{p + 1}";
                }
                effectCollection.Add(new AiLayerFXInformation(i, $"Effect {i}", parameters));
            }

            return true;
        }

        public bool GetNdiPreviewStreams(ref List<MediaServerNdiStreamInformation> streams)
        {
            streams = new List<MediaServerNdiStreamInformation>();
            return true;
        }

        public bool GetAutoNdiPreviewState(ref bool autoNdiStreams)
        {
            autoNdiStreams = false;
            return true;
        }

        public bool SetAutoNdiPreviewState(bool autoNdiPreviews)
        {
            return true;
        }

        public virtual bool GetPixelDataFromSurface(int surfaceIndex, ref MediaServerPixelData pixelData)
        {
            if (surfaceIndex < Surfaces.Count)
            {
                // Trick the sample pixel map into rendering correctly (Not the best way to do this)
                var hasRouteRed = false;
                var hasRouteGreen = false;
                var hasRouteBlue = false;
                // Outputs 1, 2 and 3 turn on red, green and blue. Any other output number,
                // including 0, adds no colour, so outputs {1, 3} give magenta and a surface with
                // no outputs gives black.
                foreach (int output in Surfaces[surfaceIndex].ConnectedOutputs)
                {
                    switch (output)
                    {
                        case 1:
                            hasRouteRed = true;
                            break;
                        case 2:
                            hasRouteGreen = true;
                            break;
                        case 3:
                            hasRouteBlue = true;
                            break;
                    }
                }

                // Sawtooth wave for testing purposes, make it scroll along regardless of rendering frame rate
                float flashValue = TimeLord.TheDoctor.GetGlobalTickCount().Milliseconds / 1000f;
                // flashValue is the tick reading's Milliseconds divided by 1000; a reading whose
                // Milliseconds is 250 gives 0.25. It is read once, so every sample in one call
                // gets the same level.
                for (int i = 0; i < pixelData.PixelSamples.Length; i++)
                {
                    // Alpha is always 1 and each routed channel carries flashValue: with outputs
                    // {1, 3} and flashValue 0.25, a sample becomes (1, 0.25, 0, 0.25).
                    pixelData.PixelSamples[i].SetArgb(1f,
                        hasRouteRed ? flashValue : 0f,
                        hasRouteGreen ? flashValue : 0f,
                        hasRouteBlue ? flashValue : 0f
                        );
                }
                return true;
            }

            return false;
        }

        public bool SubscribeToSurfacePixelData(int surfaceIndex)
        {
            return true;
        }

        public bool UnsubscribeFromSurfacePixelData(int surfaceIndex)
        {
            return true;
        }

        #region FILE MANAGEMENT
        public bool FillMediaInfo(ref MediaServerInformation info)
        {
            info.Name = serverName;
            info.LibraryPath = serverLibraryFolder;

            // The library's path root is compared with each drive's Name. If no ready fixed drive
            // matches, as with a network share, DiskSize and OccupiedSpace keep whatever values
            // info already had.
            var driveName = Path.GetPathRoot(serverLibraryFolder);

            var drive = DriveInfo.GetDrives().FirstOrDefault(d => d.IsReady && d.DriveType == DriveType.Fixed && d.Name == driveName);
            if (drive != null)
            {
                info.DiskSize = (ulong)drive.TotalSize;
                // Occupied space is total size minus the space available to the current user, so
                // under disk quotas it can be more than the space actually used.
                info.OccupiedSpace = (ulong)(drive.TotalSize - drive.AvailableFreeSpace);
            }

            // Banks are the library's immediate subfolders, each listing only its own top-level
            // files. If the library folder does not exist, info.Banks is not assigned.
            var di = new DirectoryInfo(serverLibraryFolder);
            if (di.Exists)
            {

                info.Banks = di.EnumerateDirectories().Where(d => (d.Attributes & IgnoreableFolders) == 0).Select(d => new MediaServerBankInformation
                {
                    Name = d.Name,
                    Files = d.EnumerateFiles().Where(f => (f.Attributes & IgnoreableFiles) == 0)
                        .Select(f => new MediaServerFileInformation
                        {
                            Path = f.FullName,
                            FileSize = (ulong)f.Length,
                            LastWriteTime = f.LastWriteTime
                        }).ToList()
                }).ToList();
            }

            return true;
        }

        public bool AddMediaBank(string bankName)
        {
            try
            {
                // Path.Combine yields the bank name itself when that name is rooted, and ".."
                // names climb out of the library. IsWithinFolder rejects both, for example
                // "..\Other", before any folder is made.
                var bankPath = Path.Combine(serverLibraryFolder, bankName);
                if (!IsWithinFolder(serverLibraryFolder, bankPath))
                {
                    return false;
                }

                // CreateDirectory also succeeds when the folder already exists, so adding a bank
                // that is already there still returns true.
                Directory.CreateDirectory(bankPath);
            }
            catch (Exception e)
            {
                // Failures such as denied access are logged and reported as false instead of
                // escaping to the caller.
                e.LogException();
                return false;
            }

            return true;
        }

        public bool GetPathForIncomingFile(string filename, string bank, string clientId, ref string filePath)
        {
            // Bank "Bank1", filename "D:\clips\intro.mp4" and clientId "c7" give
            // "Bank1;;intro.mp4.c7". Only the last segment of filename is kept, so folders the
            // client sends are dropped.
            var uploadName = $"{bank};;{Path.GetFileName(filename)}.{clientId}";
            var uploadPath = Path.Combine(serverUploadFolder, uploadName);

            // The first check fails when bank or clientId contains a directory separator, because
            // the packed name would then differ from its own last segment. The second keeps the
            // upload inside the upload folder. The third places a dummy "file" entry under the
            // bank, so a bank such as ".." that would leave the library is refused.
            if (uploadName != Path.GetFileName(uploadName) ||
                !IsWithinFolder(serverUploadFolder, uploadPath) ||
                !IsWithinFolder(serverLibraryFolder, Path.Combine(serverLibraryFolder, bank, "file")))
            {
                return false;
            }

            filePath = uploadPath;
            return true;
        }

        private static bool IsWithinFolder(string baseFolder, string path)
        {
            // Exactly one separator is appended to the normalised base, so sibling folders that
            // share a prefix fail: with base "C:\Media\Library", the path "C:\Media\Library2\x"
            // does not start with "C:\Media\Library\". The base folder itself also does not count
            // as inside. A null or empty base stands for the current directory, and case is
            // ignored.
            var root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        public bool EndMediaUpload(bool transcode, string clientId)
        {
            // Only files whose name contains clientId are moved. When the upload folder is missing
            // nothing happens, and the result is still true.
            var di = new DirectoryInfo(serverUploadFolder);

            if (di.Exists)
            {
                foreach (var fi in di.EnumerateFiles())
                {
                    if (fi.Name.Contains(clientId))
                    {
                        // For "Bank1;;intro.mp4.c7", part 0 is "Bank1", and
                        // GetFileNameWithoutExtension on part 1 drops ".c7", leaving "intro.mp4".
                        var nameParts = fi.Name.Split(new[] { ";;" }, StringSplitOptions.None);
                        var bankName = nameParts[0];
                        var realName = Path.GetFileNameWithoutExtension(nameParts[1]);

                        var newPath = Path.Combine(serverLibraryFolder, bankName, realName);

                        // A name whose bank resolves outside the library is skipped, not treated
                        // as a failure, so that file stays in the upload folder.
                        if (!IsWithinFolder(serverLibraryFolder, newPath))
                        {
                            continue;
                        }

                        // MoveTo without an overwrite flag fails on an existing target, so an
                        // older library file with the same name is deleted first and the new
                        // upload replaces it.
                        if (File.Exists(newPath))
                        {
                            File.Delete(newPath);
                        }

                        fi.MoveTo(newPath);
                    }
                }
            }

            return true;
        }
        #endregion
    }
}
