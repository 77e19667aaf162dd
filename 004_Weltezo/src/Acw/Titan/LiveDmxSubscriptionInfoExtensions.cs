using Weltezo.Acw.Titan;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.ServiceModel;

namespace Weltezo.Acw.Titan
{
	/// <summary>
	/// Extensions for LiveDmxSubscriptionInfo.
	/// </summary>
	public static class LiveDmxSubscriptionInfoExtensions
	{
		#region Conversion

		/// <summary>
		/// Make a lookup to find all instances of a universe with a specific host address.
		/// </summary>
		public static ILookup<IPAddress, int> HostLookup(this IEnumerable<LiveDmxSubscriptionInfo> list)
		{
			// Several entries can share one host, so a host maps to every universe it subscribed,
			// duplicates included; the lookup is built eagerly when this is called.
			return list.ToLookup(
				i => i.GetHostAddress(),
				i => i.Universe);
		}

		/// <summary>
		/// Get universes for a specific host from a set of LiveDmxSubscriptionInfos.
		/// </summary>
		public static IEnumerable<int> GetUniverses(this IEnumerable<LiveDmxSubscriptionInfo> list, IPAddress hostAddress)
		{
			// Equals on IPAddress compares the address value, so a separately parsed copy of the
			// same address still matches; Distinct drops repeated universes for that host.
			return list
				.Where(i => i.GetHostAddress().Equals(hostAddress))
				.Select(i => i.Universe)
				.Distinct();
		}

		/// <summary>
		/// Clone every instance with the HostAddress removed.
		/// </summary>
		public static IEnumerable<LiveDmxSubscriptionInfo> CloneWithoutHost(this IEnumerable<LiveDmxSubscriptionInfo> list)
		{
			// Lazy: nothing is cloned until the result is enumerated, and it is cloned again on
			// every enumeration.
			return list
				.Select(info => info.CloneWithoutHost());
		}

		/// <summary>
		/// Update the HostAddress property on all members of the list.
		/// </summary>
		public static void UpdateHostAddress(this IEnumerable<LiveDmxSubscriptionInfo> list, OperationContext context)
		{
			// Changes each entry in place; the list itself is not copied or replaced.
			foreach (var info in list)
			{
				info.UpdateHostAddress(context);
			}
		}

		#endregion
	}
}
