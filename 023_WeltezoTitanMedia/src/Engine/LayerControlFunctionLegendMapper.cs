/*
 * Maps a pair of control id and filter function id to a table of function legends, packing both
 * ids into one 64-bit dictionary key. AddLookupMapping fills the tables and
 * UpdateLayerEffectControlFunctionLookups builds them from layer effect lists. RemoveLookupMapping
 * and ClearLookupMap prune them, and GetFunctionLegendLookup reads them, falling back to the
 * filter-0 tables.
 */
using Weltezo.Acw.Ai;
using Weltezo.Acw.Titan;
using Weltezo.TitanMedia.Managers;
using System.Collections.Generic;
using System.ServiceModel;
using Weltezo.General.ExceptionHandling;
using Weltezo.Titan;
using Weltezo.Titan.Fixtures;

namespace Weltezo.TitanMedia.Engine
{
	public class LayerControlFunctionLegendMapper : IFixtureControlFunctionLegendMapper
	{
		private Kennel Fido;

		/// <summary>
		/// The outer key is GetCombinedId(control, filter), and the inner key is the function id.
		/// </summary>
		private Dictionary<ulong, Dictionary<int, AcwFixtureControlFunctionLookupValue>> FixtureControlFunctionLookupMap;

		public LayerControlFunctionLegendMapper(Kennel fido)
		{
			this.Fido = fido;
			this.FixtureControlFunctionLookupMap = new Dictionary<ulong, Dictionary<int, AcwFixtureControlFunctionLookupValue>>();
		}

		public void AddLookupMapping(int controlId, int filterFunctionId, int functionId, AcwFixtureControlFunctionLookupValue value)
		{
			AddLookupMapping(GetCombinedId(controlId, filterFunctionId), functionId, value);
		}

		/// <summary>
		/// A negative filterFunctionId removes every table for the control. Otherwise a negative
		/// functionId removes the matching table, and a non-negative one removes just that entry,
		/// leaving the table in place even if it is now empty.
		/// </summary>
		public void RemoveLookupMapping(int controlId, int filterFunctionId, int functionId)
		{
			List<ulong> keysToRemove = new List<ulong>();
			foreach (KeyValuePair<ulong, Dictionary<int, AcwFixtureControlFunctionLookupValue>> kpv in FixtureControlFunctionLookupMap)
			{
				int c_controlId = 0;
				int c_functionFilterId = 0;
				GetControlFilterIdPair(kpv.Key, out c_controlId, out c_functionFilterId);

				if (c_controlId == controlId)
				{
					if (filterFunctionId >= 0)
					{
						if (c_functionFilterId == filterFunctionId)
						{
							if (functionId >= 0)
							{
								kpv.Value.Remove(functionId);
							}
							else
							{
								keysToRemove.Add(kpv.Key);
							}
						}
					}
					else
					{
						keysToRemove.Add(kpv.Key);
					}
				}
			}
			// Keys are removed after the scan because removing from a Dictionary while enumerating
			// it throws InvalidOperationException.
			foreach (ulong key in keysToRemove)
			{
				FixtureControlFunctionLookupMap.Remove(key);
			}
		}

		public void ClearLookupMap()
		{
			FixtureControlFunctionLookupMap.Clear();
		}

		public Dictionary<int, AcwFixtureControlFunctionLookupValue> GetFunctionLegendLookup(int controlId, int filterFunctionId)
		{
			if (filterFunctionId < 0)
			{
				return null;
			}

			ulong combinedId = GetCombinedId(controlId, filterFunctionId);
			if (FixtureControlFunctionLookupMap.ContainsKey(combinedId))
			{
				return FixtureControlFunctionLookupMap[combinedId];
			}
			else if(filterFunctionId == 0)
			{
				// in case we have control only data
				combinedId++;
				// Incrementing the packed key raises only the filter half, so for control 5 the
				// lookup moves from key 0x0000000500000000 to 0x0000000500000001, the filter-1
				// table.
				if(FixtureControlFunctionLookupMap.ContainsKey(combinedId))
				{
					return FixtureControlFunctionLookupMap[combinedId];
				}
			}
			else
			{
				// we could be looking up an effect parameter with the selected effect but casing a value that can also be attributed to
				// all effects (unselected)
				return GetFunctionLegendLookup(controlId, 0);
			}
			return null;
		}

		private ulong GetCombinedId(int controlId, int filterFunctionId)
		{
			long control = controlId;
			ulong filter = (uint)filterFunctionId;

			// The control fills the upper 32 bits and the filter fills the lower, widened through
			// uint so a negative value does not sign-extend; control 5 with filter 3 gives
			// 0x0000000500000003.
			return (ulong)(control << 32) | filter;
		}

		private void GetControlFilterIdPair(ulong combinedId, out int controlId, out int filterFunctionId)
		{
			controlId = (int)(combinedId >> 32);
			filterFunctionId = (int)combinedId;
		}
		public void AddLookupMapping(ulong combinedId, int functionId, AcwFixtureControlFunctionLookupValue value)
		{
			// Creates the inner table on first use; a repeated functionId overwrites the earlier
			// value.
			if (!FixtureControlFunctionLookupMap.ContainsKey(combinedId))
			{
				FixtureControlFunctionLookupMap[combinedId] = new Dictionary<int, AcwFixtureControlFunctionLookupValue>();
			}

			FixtureControlFunctionLookupMap[combinedId][functionId] = value;
		}

		public void UpdateLayerEffectControlFunctionLookups(List<AiLayerFXInformation> effectCollection, int effectControlId, List<int> paramControlIds)
		{
			ulong combinedId = GetCombinedId(effectControlId, 0); // all effects
			foreach (var fx in effectCollection)
			{
				// Effect index 0 becomes function 1, and each effect name goes into the effect
				// control's filter-0 table.
				int functionId = fx.EffectIndex + 1;
				AddLookupMapping(combinedId, functionId, new AcwFixtureControlFunctionLookupValue() { Legend = fx.EffectName, Value = functionId });
				int i = 0;
				foreach(string param in fx.ParameterNames)
				{
					if(i >= paramControlIds.Count)
					{
						break;
					}
					// Parameter i is stored under paramControlIds[i], filtered by the effect's
					// function id, as a single function-1 entry. Parameters beyond the supplied
					// control ids are dropped, and existing tables are added to, not cleared.
					AddLookupMapping(GetCombinedId(paramControlIds[i], functionId), 1, new AcwFixtureControlFunctionLookupValue() { Legend = param, Value = 1 });
					i++;
				}
			}
		}
	}
}
