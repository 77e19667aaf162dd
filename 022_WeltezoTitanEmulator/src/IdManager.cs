/*
 * Hands out integer ids for strings and keeps a two-way map so ids can be turned back into
 * strings. New ids come from a counter that skips any id already in allocatedIds. Reset rebuilds
 * the fixed reserved names and ids, and Load reserves the ids listed in the node's ID attribute.
 * Locks are always taken stringToIdMap first, then allocatedIds.
 */
using System;
using System.Collections.Generic;
using Weltezo.General.Utilities;
using System.Xml.XPath;

namespace Weltezo.TitanEmulator
{
	internal class IdManager : IManager
	{
		private BijectiveDictionary<string, int> stringToIdMap = new BijectiveDictionary<string, int>();

		private HashSet<int> allocatedIds = new HashSet<int>();
		/// <summary>
		/// Only ever moves up: GetId pre-increments it, and ReserveId pushes it past any id
		/// reserved at or above it.
		/// </summary>
		private int lastAllocatedId = 0;

		/// <summary>
		/// After these calls lastAllocatedId is 891 (890 + 1), so the first GetId returns 892.
		/// </summary>
		public void CreateReservedMappings()
		{
			CreateReservedMapping("Dimmer", 16);
			CreateReservedMapping("Pan", 32);
			CreateReservedMapping("Tilt", 48);
			CreateReservedMapping("Red", 240);
			CreateReservedMapping("Green", 256);
			CreateReservedMapping("Blue", 272);
			CreateReservedMapping("Cyan", 64);
			CreateReservedMapping("Magenta", 80);
			CreateReservedMapping("Yellow", 96);

			ReserveId(865);
			ReserveId(866);
			ReserveId(867);
			ReserveId(868);
			ReserveId(869);
			ReserveId(870);
			ReserveId(871);
			ReserveId(872);
			ReserveId(873);

			ReserveId(888);
			ReserveId(889);
			ReserveId(890);
		}

		public void CreateReservedMapping(string stringKey, int intKey)
		{
			lock(stringToIdMap)
			{
				lock(allocatedIds)
				{
					// Reserving before mapping means a duplicate id throws before the map changes.
					ReserveId(intKey);
					stringToIdMap[stringKey] = intKey;
				}
			}
		}

		public string IdToString(int id)
		{
			lock(stringToIdMap)
			{
				return stringToIdMap.GetByValue(id);
			}
		}

		public int StringToId(string stringValue)
		{
			lock(stringToIdMap)
			{
				// A known string keeps its id. Only an unseen string draws a new one, which GetId
				// marks as allocated.
				if(!stringToIdMap.TryGetByKey(stringValue, out int result))
				{
					result = GetId();
					stringToIdMap[stringValue] = result;
				}

				return result;
			}
		}

		public int GetId()
		{
			lock(allocatedIds)
			{
				// For example, with last at 891 and nothing above it reserved, the increment gives
				// 892, which is free and is taken.
				while(allocatedIds.Contains(++lastAllocatedId))
					continue;

				allocatedIds.Add(lastAllocatedId);
				return lastAllocatedId;
			}
		}

		internal void ClaimReservedId(int id)
		{
			lock(allocatedIds)
			{
				// Only checks that the id is already in the set and allocates nothing.
				if(!allocatedIds.Contains(id))
				    throw new IndexOutOfRangeException("Corrupt show, reserved id was not pre-delcared");
			}
		}

		internal void ReserveId(int id)
		{
			lock(allocatedIds)
			{
				if(allocatedIds.Contains(id))
					throw new IndexOutOfRangeException("Corrupt show, reserved id allready allocated");
				
				allocatedIds.Add(id);
				// For example, reserving 888 while last is 874 sets last to 889.
				if(lastAllocatedId <= id)
					lastAllocatedId = id + 1;
			}
		}

		#region Implementation of IManager
		public void Reset()
		{
			lock(stringToIdMap)
			{
				lock(allocatedIds)
				{
					stringToIdMap.Clear();
					allocatedIds.Clear();
					lastAllocatedId = 0;
				}
			}

			CreateReservedMappings();
		}

		public void Load(XPathNavigator node)
		{
			var idListAttribute = node.SelectSingleNode("@ID");

			lock(allocatedIds)
			{
				// Empty entries from doubled or trailing commas are skipped. An id that is
				// repeated, or already reserved by CreateReservedMappings, throws from ReserveId.
				foreach(var rawId in idListAttribute.Value.Split(new char[]{','}, StringSplitOptions.RemoveEmptyEntries))
					ReserveId(int.Parse(rawId));
			}
		}

		public string XmlNodeName { get { return "IDPool"; } }
		#endregion

	}
}
