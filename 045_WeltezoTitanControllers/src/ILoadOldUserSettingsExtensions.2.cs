/*
 * Adds a one-call helper that registers an old-user-settings client with a distributed properties
 * controller, both for loading old-show settings and as a distributed properties client.
 */
namespace Weltezo.Titan.Controllers
{
    public static class ILoadOldUserSettingsExtensions
    {
        public static void RegisterOldUserSettingsClient(this ILoadOldUserSettings controller, DistributedPropertiesController distributedProperties)
        {
            distributedProperties.RegisterSettingsClientToLoadOldShow(controller);
            distributedProperties.RegisterDistributedPropertiesClient(controller);
        }
    }
}
