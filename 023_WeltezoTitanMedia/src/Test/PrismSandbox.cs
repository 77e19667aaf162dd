/*
 * Turns the sandbox into a single-output Prism server with one fixed 540 by 1920 surface holding
 * one parked layer. The constructor fills TestSurfaces and picks a folder on disk, from the Titan
 * user directory in the current user's registry or else under Documents. It then wipes that folder
 * and rebuilds an empty library with two banks plus an upload folder for the base class's file
 * methods. Creating or deleting surfaces and layers is refused, so the set of surfaces changes
 * only through NewShow. Pixel data is a red-only sawtooth whatever outputs are connected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Weltezo.Acw;
using Weltezo.Acw.Ai;
using Weltezo.Titan.Time;
using Microsoft.Win32;

namespace Weltezo.TitanMedia.Test
{
    public class PrismSandbox : MediaServerSandboxBase
    {
        public PrismSandbox()
        {
            // Build a single surface that maps to some physical device
            TestSurfaces = new List<AiSurfaceInformation>
            {
                new AiSurfaceInformation
                {
                    // Output 0 is the only connection, matching the single output GetNumberOutputs
                    // reports.
                    SurfaceType = TitanSurfaceType.PrototypePrism,
                    TitanId = 0,
                    SurfaceIndex = 0,
                    RenderTopToBottom = true,
                    CanvasResolutionX = 540,
                    CanvasResolutionY = 1920,
                    Name = "",
                    ConnectedOutputs = new List<int> {0 },
                    Layers = new List<AiLayerInformation>
                    {
                            new AiLayerInformation
                            {
                                DmxAssignment = DmxAssignment.Parked
                            }
                    }
                }
            };

            serverName = "Prism Sandbox";

            // grab the Titan user directory as the base path for the media sandbox
            {
                // A missing key or a value that is not a string leaves rootFolder null, which
                // leads to the Documents fallback below.
                var titanKey = Registry.CurrentUser.OpenSubKey(@"Software\Weltezo\Titan");
                var rootFolder = titanKey?.GetValue("UserPersonalityDirectory") as string;

                if (rootFolder != null)
                {
                    // Goes one level above the value's parent folder: for a value "X:\A\B\C", the
                    // parent is "X:\A\B" and the sandbox resolves to "X:\A\PrismSandbox".
                    serverFolder = Path.Combine(Path.GetDirectoryName(rootFolder), @"..\PrismSandbox");
                }
            }

            // The base class starts serverFolder as an empty string, so this branch runs only when
            // the registry lookup produced no folder.
            if (string.IsNullOrEmpty(serverFolder))
            {
                var docsFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                serverFolder = Path.Combine(docsFolder, @"Titan\PrismSandbox");
            }

            // clear any remnants from last time
            if (Directory.Exists(serverFolder))
            {
                // The recursive delete removes everything from an earlier run, uploaded media
                // included, each time a PrismSandbox is constructed.
                Directory.Delete(serverFolder, true);
            }

            // create some library folders for testing
            serverLibraryFolder = Path.Combine(serverFolder, "Library");
            serverUploadFolder = Path.Combine(serverFolder, "Uploads");

            // CreateDirectory also creates the Library folder, and the two empty banks give
            // FillMediaInfo something to list.
            Directory.CreateDirectory(Path.Combine(serverLibraryFolder, "Bank1"));
            Directory.CreateDirectory(Path.Combine(serverLibraryFolder, "Bank2"));

            Directory.CreateDirectory(serverUploadFolder);
        }

        public override bool GetMediaServerType(ref MediaServerType type)
        {
            type = MediaServerType.Prism;
            return true;
        }

        public override bool GetNumberOutputs(ref int numberOfOutputs)
        {
            // Prism only has a single output
            numberOfOutputs = 1;
            return true;
        }

        public override bool CreateSurface(TitanSurfaceType type, int titanId)
        {
            // Not supported on Prism
            return false;
        }

        public override bool DeleteSurface(int surfaceIndex)
        {
            // Not supported on Prism
            return false;
        }

        public override bool CreateSurfaceLayer(int surfaceIndex)
        {
            // Not supported on Prism
            return false;
        }

        public override bool CreateSurfaceLayers(int surfaceIndex, int amount)
        {
            // Not supported on Prism
            return false;
        }

        public override bool DeleteSurfaceLayer(int surfaceIndex, int layerIndex)
        {
            // Not supported on Prism
            return false;
        }

        public override bool DeleteSurfaceLayers(int surfaceIndex, int startingLayerIndex, int amount)
        {
            // Not supported on Prism
            return false;
        }

        public override bool GetPixelDataFromSurface(int surfaceIndex, ref MediaServerPixelData pixelData)
        {
            if (surfaceIndex < Surfaces.Count)
            {
                // Same sawtooth as the base class but fixed to the red channel. The surface's only
                // output is 0, which the base class's routing switch would render black.
                float flashValue = TimeLord.TheDoctor.GetGlobalTickCount().Milliseconds / 1000f;
                for (int i = 0; i < pixelData.PixelSamples.Length; i++)
                {
                    pixelData.PixelSamples[i].SetArgb(1f, flashValue, 0, 0);
                }
                return true;
            }

            return false;
        }
    }
}
