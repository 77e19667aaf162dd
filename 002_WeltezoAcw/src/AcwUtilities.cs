/*
 * Closes groups of WCF communication objects in parallel, closing each one gracefully unless it is
 * faulted, in which case it is aborted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;

namespace Weltezo.Acw
{
    public static class AcwUtilities
    {
        /// <summary>
        /// Closes the services.
        /// </summary>
        /// <param name="services">The services.</param>
        public static void CloseServices(params ICommunicationObject[] services)
        {
            // Forwards the array as a sequence; a call with no arguments yields an empty array and
            // closes nothing.
            CloseServices(services.AsEnumerable());
        }

        /// <summary>
        /// Closes the services.
        /// </summary>
        /// <param name="services">The services.</param>
        public static void CloseServices(IEnumerable<ICommunicationObject> services)
        {
            // Each object is closed on a thread-pool thread, and the call returns only after all
            // of them have finished; any exception other than the two caught below comes back
            // wrapped in an AggregateException.
            Parallel.ForEach(services, service =>
                {
                    CloseService(service);
                });
        }

        /// <summary>
        /// Closes the service.
        /// </summary>
        /// <param name="commObject">The comm object.</param>
        public static void CloseService(ICommunicationObject commObject)
        {
            try
            {
                // Null entries are skipped, so sequences with gaps are accepted.
                if (commObject != null)
                {
                    if (commObject.State != CommunicationState.Faulted)
                    {
                        commObject.Close();
                    }
                    else
                    {
                        commObject.Abort();
                    }
                }
            }
            catch (CommunicationException)
            {
                commObject.Abort();
            }
            catch (TimeoutException)
            {
                commObject.Abort();
            }
        }
    }
}
