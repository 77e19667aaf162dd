/*
 * Registers a controller with a distributed properties controller twice: as a client for loading
 * old show settings, then as a distributed-properties client.
 */
using Weltezo.Titan.Controllers.Session;

namespace Weltezo.Titan.Controllers
{
    public static class ILoadOldUserSettingsExtensions
    {
        public static void RegisterOldUserSettingsClient( this ILoadOldUserSettings controller, DistributedPropertiesController distributedProperties)
        {
            distributedProperties.RegisterSettingsClientToLoadOldShow( controller );
            distributedProperties.RegisterDistributedPropertiesClient( controller );
        }
    }
}
