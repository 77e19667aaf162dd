/*
 * Creates WCF service hosts for contract types and opens or closes them as a group. Each Build
 * call appends a definition holding the contract and its ServiceHost to the manager's list.
 * OpenAsync and CloseAsync then act on every host in that list inside a thread-pool task, starting
 * all opens or closes before waiting on their handles together. OpenTimeout and CloseTimeout, 60
 * and 10 seconds by default, bound those operations.
 */
namespace Weltezo.Acw
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// A value type, so Endpoint returns a copy, but every copy shares the same ServiceHost
    /// reference and endpoints added through any copy reach the managed host. Endpoint does not
    /// change the Endpoints list.
    /// </summary>
    public struct AcwServiceDefinition
    {
        public Type Contract { get; set; }
        public List<Uri> Endpoints { get; internal set; }
        public ServiceHost Host { get; set; }
        public AcwServiceDefinition Endpoint(Binding binding, Uri url)
        {
            Host.AddServiceEndpoint(Contract, binding, url);
            return this;
        }
    }

    public class AcwServiceManager
    {
        private List<AcwServiceDefinition> services = new List<AcwServiceDefinition>();


        public AcwServiceManager()
        {
            OpenTimeout = TimeSpan.FromSeconds(60);
            CloseTimeout = TimeSpan.FromSeconds(10);
        }
        public TimeSpan OpenTimeout { get; set; }
        public TimeSpan CloseTimeout { get; set; }

        public AcwServiceDefinition Build<TContract>(object singleInstance)
        {
            services.Add(new AcwServiceDefinition() { Contract = typeof(TContract), Host = new ServiceHost(singleInstance) });
            return services.Last();
        }

        /// <summary>
        /// Uses the contract type itself as the service type, with the given base addresses; unlike
        /// the other overloads it returns nothing.
        /// </summary>
        public void Build<TContract>(params Uri[] endpoints)
        {
            services.Add(new AcwServiceDefinition() { Contract = typeof(TContract), Endpoints = endpoints.ToList(), Host = new ServiceHost(typeof(TContract), endpoints) });
        }

        public AcwServiceDefinition Build<TContract>(object singleInstance, params Uri[] endpoints)
        {
            services.Add(new AcwServiceDefinition() { Contract = typeof(TContract), Endpoints = endpoints.ToList(), Host = new ServiceHost(singleInstance, endpoints) });
            return services.Last();
        }

        public async Task OpenAsync()
        {
            await Task.Run(() =>
            {
                var waitHandles = new List<WaitHandle>(services.Count);
                var openResults = new List<IAsyncResult>(services.Count);

                services.ForEach((service) =>
                {
                    // Every open is started before any wait, so the hosts open concurrently, each
                    // bounded by OpenTimeout.
                    var openResult = service.Host.BeginOpen(OpenTimeout, null, null);
                    openResults.Add(openResult);
                    waitHandles.Add(openResult.AsyncWaitHandle);
                });

                if (waitHandles.Count > 0 && !WaitHandle.WaitAll(waitHandles.ToArray()))
                {
                    throw new InvalidOperationException("Not all ACW clients started correctly in the alloted time.");
                }

                // Results were collected in list order, so index i matches services[i]; EndOpen
                // surfaces any failure raised while that host opened.
                for (int i = 0; i < openResults.Count; i++)
                {
                    services[i].Host.EndOpen(openResults[i]);
                }
            });
        }

        public async Task CloseAsync()
        {
            await Task.Run(() =>
            {
                var waitHandles = new Dictionary<AcwServiceDefinition, WaitHandle>(services.Count);

                foreach (AcwServiceDefinition service in services)
                {
                    if (service.Host != null)
                    {
                        // If a ComObject crashes or exits unexpectedly, the close callback is never called and the await for waitHandles for the timeout occurs.
                        // So secondary WaitHandle times out first and then the Abort stops everything that did not properly shutdown
                        // After secondary wait handle timeouts, de-allocate services that did not respond within the secondary timeout.
                        waitHandles.Add(service, service.Host.BeginClose(CloseTimeout, null, null).AsyncWaitHandle);
                    }
                }
                // The wait allows twice CloseTimeout, 20 seconds with the default, so hosts
                // honouring their own 10-second close finish first and only unresponsive ones
                // remain.
                if (waitHandles.Count > 0 && !WaitHandle.WaitAll(waitHandles.Values.ToArray(), CloseTimeout + CloseTimeout))
                {
                    // WaitOne(0) tests each handle without blocking, picking out the hosts whose
                    // close has not completed.
                    var failedShutdown = waitHandles.Where((item) => !item.Value.WaitOne(0)).Select((item) => item.Key);
                    var shutdownMessage = "The following ACW clinets did not shutdown within the alloted time:\n " + string.Join("\n", failedShutdown.Select((item) => item.Contract.ToString()));
                    Trace.WriteLine(shutdownMessage);
                    // Every host is aborted, not just the ones that timed out, before the
                    // exception is thrown.
                    foreach (AcwServiceDefinition service in services)
                    {
                        service.Host.Abort();
                    }
                    throw new InvalidOperationException(shutdownMessage);
                }
            });
        }
    }
}
