/*
 * Client side of IAcwPackages. The constructor passes the endpoint configuration name and address
 * to AcwClientBase, and each operation forwards its arguments unchanged to the inherited Channel
 * and returns what it returns.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading.Tasks;

namespace Weltezo.Acw.Packages
{
    public class AcwPackagesClient : AcwClientBase<IAcwPackages>, IAcwPackages
    {
        public AcwPackagesClient(string endpointConfigurationName, string address) : base(endpointConfigurationName, address)
        {
        }

        public IEnumerable<AcwVersion> GetAvailableVersions(string packageId)
        {
            return Channel.GetAvailableVersions(packageId);
        }

        public AcwVersion GetCurrentVersion(string packageId)
        {
            return Channel.GetCurrentVersion(packageId);
        }

        public Task Load(string packageId)
        {
            return Channel.Load(packageId);
        }

        public Task Unload(string packageId)
        {
            return Channel.Unload(packageId);
        }

        public Task Update(string packageId, Version version)
        {
            return Channel.Update(packageId, version);
        }
    }
}
