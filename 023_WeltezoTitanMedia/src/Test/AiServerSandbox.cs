/*
 * Builds a throwaway media-server sandbox for tests. The constructor describes two test surfaces
 * and picks a sandbox folder from the current user's registry, or from the Documents folder if
 * that fails. It then wipes any earlier copy and recreates an empty library and upload tree.
 * Startup hands the finished sandbox to TitanMediaCore.Start as its callback object, so the
 * folders already exist when the core starts running.
 */
using Microsoft.Win32;
using System.Collections.Generic;
using System.IO;

namespace Weltezo.TitanMedia.Test
{
    public class AiServerSandbox : MediaServerSandboxBase
    {
        /// <summary>
        /// The single-argument Start logs failures instead of throwing them, so the sandbox is
        /// returned even if the core did not start.
        /// </summary>
        public static AiServerSandbox Startup(TitanMediaCore core)
        {
            var server = new AiServerSandbox();
            core.Start(server);
            return server;
        }

        public AiServerSandbox()
            : base()
        {
            // Two mirrored surfaces on Titan id 0 at indices 0 and 1. Each has a 540 by 1920
            // canvas, feeds its own output (1 and 2) and has two parked layers.
            TestSurfaces = new List<Weltezo.Acw.Ai.AiSurfaceInformation>()
            {
                new Weltezo.Acw.Ai.AiSurfaceInformation()
                {
                    SurfaceType = Acw.Ai.TitanSurfaceType.Video3d512x512,
                    TitanId = 0,
                    SurfaceIndex = 0,
                    RenderTopToBottom = true,
                    CanvasResolutionX = 540,
                    CanvasResolutionY = 1920,
                    Name = "Left Screen",
                    ConnectedOutputs = new List<int>() { 1 },
                    Layers = new List<Acw.Ai.AiLayerInformation>()
                    {
                        new Weltezo.Acw.Ai.AiLayerInformation() { DmxAssignment = Acw.DmxAssignment.Parked },
                        new Weltezo.Acw.Ai.AiLayerInformation() { DmxAssignment = Acw.DmxAssignment.Parked },
                    }
                },
                new Weltezo.Acw.Ai.AiSurfaceInformation()
                {
                    SurfaceType = Acw.Ai.TitanSurfaceType.Video3d512x512,
                    TitanId = 0,
                    SurfaceIndex = 1,
                    RenderTopToBottom = true,
                    CanvasResolutionX = 540,
                    CanvasResolutionY = 1920,
                    Name = "Right Screen",
                    ConnectedOutputs = new List<int>() { 2 },
                    Layers = new List<Acw.Ai.AiLayerInformation>()
                    {
                        new Weltezo.Acw.Ai.AiLayerInformation() { DmxAssignment = Acw.DmxAssignment.Parked },
                        new Weltezo.Acw.Ai.AiLayerInformation() { DmxAssignment = Acw.DmxAssignment.Parked },
                    }
                }
            };

            this.serverName = "Ai Sandbox";

            // When the unit test starts we want to [optionally delete} and create a new folder structure 
            // for the sandbox. The sandbox is a temp location with no persistence.
            RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Weltezo\Titan");

            if (key != null)
            {
                string personalityDir = key.GetValue("UserPersonalityDirectory") as string;
                if (personalityDir != null)
                {
                    // GetDirectoryName drops the last segment of the stored path, and
                    // "..\AISandbox" climbs one level more. A personality path of
                    // C:\Data\Titan\Personalities gives C:\Data\Titan\..\AISandbox, which resolves
                    // to C:\Data\AISandbox.
                    this.serverFolder = Path.Combine(Path.GetDirectoryName(personalityDir), @"..\AISandbox");
                }
            }

            // Reached when the key or the value is missing. The sandbox then goes under
            // Titan\AISandbox in the user's Documents folder.
            if (string.IsNullOrEmpty(this.serverFolder))
            {
                this.serverFolder = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "Titan\\AISandbox");
            }

            // The recursive delete removes everything left from a previous run, so each sandbox
            // starts empty.
            if (Directory.Exists(this.serverFolder))
            {
                Directory.Delete(this.serverFolder, true);
            }

            this.serverLibraryFolder = Path.Combine(this.serverFolder, "Library");
            this.serverUploadFolder = Path.Combine(this.serverFolder, "Uploads");

            // CreateDirectory also creates missing parents, so these calls bring back the sandbox
            // root and the Library folder after the delete.
            Directory.CreateDirectory(Path.Combine(this.serverLibraryFolder, "Bank1"));
            Directory.CreateDirectory(Path.Combine(this.serverLibraryFolder, "Bank2"));
            Directory.CreateDirectory(this.serverUploadFolder);
        }
    }
}
