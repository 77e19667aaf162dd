/*
 * Publishes AcwPackageManager instances, keyed by package id, through the IAcwPackages service
 * contract. The behavior attribute makes one service object serve every call, with calls allowed
 * to run at the same time, so all of them share the dictionary. Each operation looks up the
 * manager and then forwards to it. Exceptions become FaultExceptions, and their details are
 * included in faults sent to clients.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;

namespace Weltezo.Acw.Packages
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false, IncludeExceptionDetailInFaults = true)]
    public class AcwPackageService : IAcwPackages
    {
        public AcwPackageService()
        {
        }

        public void AddPackage(string packageId, AcwPackageManager packageManager)
        {
            // Dictionary.Add throws ArgumentException if the id is already present.
            packageManagers.Add(packageId, packageManager);
        }

        public AcwPackageManager LookupPackage(string packageId)
        {
            if (!packageManagers.TryGetValue(packageId, out var theManager))
            {
                throw new FaultException("Unable to find package with id " + packageId);
            }
            return theManager;
        }


        #region IAcwPackages Members

        public AcwVersion GetCurrentVersion(string packageId)
        {
            var theManager = LookupPackage(packageId);
            return new AcwVersion() { Version = theManager.CurrentVersion };
        }

        public IEnumerable<AcwVersion> GetAvailableVersions(string packageId)
        {
            var theManager = LookupPackage(packageId);
            // The projection is deferred, so the repository is queried only when the result is
            // enumerated.
            return theManager.AvailableVersions.Select(item => new AcwVersion() { Version = item });
        }

        public Task Load(string packageId)
        {
            // The lookup runs before the task starts, so an unknown id throws from this call
            // rather than producing a faulted task. Failures inside the task keep only their
            // message.
            var theManager = LookupPackage(packageId);

            return Task.Run(new Action(() =>
            {
                try
                {
                    theManager.Load();
                }
                catch (Exception e)
                {
                    throw new FaultException(e.Message);
                }
            }));
        }

        public Task Unload(string packageId)
        {
            var theManager = LookupPackage(packageId);

            return Task.Run(new Action(() =>
            {
                try
                {
                    theManager.Unload();
                }
                catch (Exception e)
                {
                    throw new FaultException(e.Message);
                }
            }));
        }

        public Task Update(string packageId, Version version)
        {
            var theManager = LookupPackage(packageId);

            return Task.Run(new Action(() =>
            {
                try
                {
                    theManager.Update(version);
                }
                catch (Exception e)
                {
                    throw new FaultException(e.Message);
                }
            }));
        }

        #endregion


        Dictionary<string, AcwPackageManager> packageManagers = new Dictionary<string, AcwPackageManager>();
    }
}
