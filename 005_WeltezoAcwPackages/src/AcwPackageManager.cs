/*
 * Installs versions of one NuGet package into a local directory, hosts its entry assembly in a
 * separate AppDomain, and runs the package's startup and shutdown hooks with a time limit. The
 * calls depend on order: LoadObject needs CurrentVersion, which only Update sets, and refuses
 * while a domain is held. Unload releases the domain and clears the field.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using NuGet;

namespace Weltezo.Acw.Packages
{
    public class AcwPackageManager
    {
        /// <summary>
        /// Throws ArgumentException if installPath is missing, before any repository is created.
        /// ControlTimeout starts at one minute.
        /// </summary>
        public AcwPackageManager(string repoUrl, string packageId, string installPath, IAcwPackageControl packageControl)
        {
            if (!Directory.Exists(installPath))
            {
                throw new ArgumentException("installPath must be a directory that exists.");
            }

            PackageId = packageId;
            InstallPath = installPath;
            this.packageControl = packageControl;

            repo = PackageRepositoryFactory.Default.CreateRepository(repoUrl);
            packageManager = new PackageManager(repo, InstallPath);
            ControlTimeout = TimeSpan.FromMinutes(1.0);
        }


        public string PackageId { get; set; }
        public string InstallPath { get; protected set; }
        public Version CurrentVersion { get; protected set; }
        public TimeSpan ControlTimeout { get; set; }
        public IEnumerable<Version> AvailableVersions
        {
            get
            {
                // Deferred query, so each enumeration asks the repository again. Each
                // SemanticVersion is reduced to its System.Version part, so prerelease labels are
                // dropped.
                return repo.FindPackagesById(PackageId).Select(item => item.Version.Version);
            }
        }

        public void Update(Version newVersion)
        {
            // Uses exact System.Version equality, so a requested 1.2 does not match a package
            // versioned 1.2.0.
            var targetVersion = repo.FindPackagesById(PackageId).Where(item => item.Version.Version == newVersion).FirstOrDefault();
            if (targetVersion == null)
            {
                throw new InvalidOperationException("Unable to locate the module version " + newVersion);
            }

            packageManager.InstallPackage(targetVersion.Id, targetVersion.Version);
            // Set only after InstallPackage returns, so a failed install leaves the previous
            // value.
            CurrentVersion = targetVersion.Version.Version;
        }

        public TEntryInterface LoadObject<TEntryInterface>(string entryTypeName)
        {
            if (domain != null)
            {
                throw new InvalidOperationException("You already have an assembly loaded, please iunload it first.");
            }

            var localPackage = packageManager.LocalRepository.FindPackage(PackageId, new SemanticVersion(CurrentVersion));
            // The entry assembly is the first file whose effective path starts with the package
            // id. CreateInstanceAndUnwrap below also uses the package id as the assembly name.
            var modulePackageFile = localPackage.GetFiles().Where(item => item.EffectivePath.StartsWith(PackageId)).FirstOrDefault();
            if (modulePackageFile == null)
            {
                throw new InvalidOperationException("Unable to find entry assembly for package '" + PackageId + "'");
            }

            // If the resolver returns a relative name, InstallPath C:\pkgs, directory Foo.1.2.0
            // and file lib\net45\Foo.dll give the base C:\pkgs\Foo.1.2.0\lib\net45.
            var absoluteBaseDir = Path.Combine(InstallPath, packageManager.PathResolver.GetPackageDirectory(localPackage), Path.GetDirectoryName(modulePackageFile.Path));

            AppDomainSetup objectBridgeDomainSetup = new AppDomainSetup();
            objectBridgeDomainSetup.ApplicationBase = absoluteBaseDir;
            objectBridgeDomainSetup.ConfigurationFile = "app.config";

            var evidence = AppDomain.CurrentDomain.Evidence;
            domain = AppDomain.CreateDomain(PackageId, evidence, objectBridgeDomainSetup);

            // Load the package type.
            return (TEntryInterface)domain.CreateInstanceAndUnwrap(PackageId, entryTypeName);
        }

        public void Load()
        {
            try
            {
                var task = Task.Run(new Action(() =>
                {
                    packageControl.Startup();
                }));
                // Wait returns false on timeout without throwing, so a slow Startup still lets
                // Load return. An exception from Startup is replaced by a FaultException naming
                // only the package id.
                task.Wait(ControlTimeout);
            }
            catch (Exception e)
            {
                throw new FaultException(string.Format("Failed to load the package {0}, it may not function correctly.", PackageId));
            }
        }

        public void Unload()
        {
            try
            {
                var task = Task.Run(new Action(() =>
                {
                    packageControl.Shutdown();
                }));
                task.Wait(ControlTimeout);
            }
            catch (Exception e)
            {
            }
            // Runs whether or not Shutdown finished or threw. Unload errors are only written to
            // the console before the field is cleared.
            try
            {
                AppDomain.Unload(domain);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }

            domain = null;
        }

        NuGet.IPackageRepository repo;
        PackageManager packageManager;
        AppDomain domain;
        System.Reflection.Assembly entryAssembly;

        IAcwPackageControl packageControl;
    }
}
