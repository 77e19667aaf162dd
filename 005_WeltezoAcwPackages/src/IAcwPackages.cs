/*
 * WCF service contract for reading, installing, loading and unloading packages by id.
 * AcwPackageService implements it on the host, and AcwPackagesClient calls it remotely.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading.Tasks;

namespace Weltezo.Acw.Packages
{
    [ServiceContract]
    public interface IAcwPackages
    {
        [OperationContract]
        AcwVersion GetCurrentVersion(string packageId);

        [OperationContract]
        IEnumerable<AcwVersion> GetAvailableVersions(string packageId);

        /// <summary>
        /// The version must equal a repository package's System.Version exactly.
        /// </summary>
        [OperationContract]
        Task Update(string packageId, Version version);

        [OperationContract]
        Task Load(string packageId);
        [OperationContract]
        Task Unload(string packageId);
    }
}
