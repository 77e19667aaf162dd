using System;
using System.Linq;
using System.Collections.Generic;
using Weltezo.Acw.Titan;
using Weltezo.Titan.Model;

namespace Weltezo.Titan.Controllers
{
	/// <summary>
	/// Entries are keyed by wheel number, as the fixture editor stores them, so Values run in
	/// ascending wheel order and not in insertion order.
	/// </summary>
	public class AttributeGroup : SortedList<int, IAttribute>
	{
		// The bank that this group represents
		
		private AttributeBankNames bank;

		// Group for each AttributeBankName value
		
		private static readonly AttributeBankNames[] IntensityBanks = new AttributeBankNames[] { AttributeBankNames.Intensity, AttributeBankNames.Shutter };
		private static readonly AttributeBankNames[] PositionBanks = new AttributeBankNames[] { AttributeBankNames.Position };
		private static readonly AttributeBankNames[] ColourBanks = new AttributeBankNames[] { AttributeBankNames.Colour, AttributeBankNames.ColourMix };
		private static readonly AttributeBankNames[] GoboBanks = new AttributeBankNames[] { AttributeBankNames.Gobo1, AttributeBankNames.Gobo2 };
		private static readonly AttributeBankNames[] BeamBanks = new AttributeBankNames[] { AttributeBankNames.Beam };
		private static readonly AttributeBankNames[] EffectBanks = new AttributeBankNames[] { AttributeBankNames.Effect };
		private static readonly AttributeBankNames[] SpecialBanks = new AttributeBankNames[] { AttributeBankNames.Special };
		private static readonly AttributeBankNames[] FXBanks = new AttributeBankNames[] { AttributeBankNames.FX };

		/// <summary>
		/// Stays 0 until a caller sets it; the constructor does not take a fixture.
		/// </summary>
		private int fixtureId;

		/// <summary>
		/// Initializes a new instance of the <see cref="Weltezo.Titan.Controllers.AttributeGroup"/> class.
		/// </summary>
		/// <param name="group">Bank for the attributes to be added to this group</param>
		public AttributeGroup(AttributeBankNames group)
		{
			this.bank = group;
		}

		/// <summary>
		/// Gets the bank that this attribute group represents
		/// </summary>
		public AttributeBankNames Bank
		{
			get
			{
				return this.bank;
			}
		}

		/// <summary>
		/// Gets or sets the fixture id association with this attribute group
		/// </summary>
		public int FixtureId
		{
			get
			{
				return this.fixtureId;
			}

			set
			{
				fixtureId = value;
			}
		}
		/// <summary>
		/// Find the position within this group of the attribute with the specified AttributeId
		/// </summary>
		/// <param name="attributeId">The name/Id of the attribute to find the index for</param>
		/// <returns>Index of the attribute in the group, or 0 if it is not found</returns>
		public int FindIndexByAttributeId(string attributeId)
		{
			// cnt is the position in sorted order, not the wheel key.
			for (int cnt = 0; cnt < this.Count; cnt++)
			{
				if (Values[cnt].AttributeId == attributeId)
				{
					return cnt;
				}
			}
			// A missing id also gives 0, the same as a match in the first position. Use
			// TryLookupAttribute when a caller needs to know whether the id was found.
			return 0;
		}

		/// <summary>
		/// Given an attribute Id, find and return the attribute from the attribute group
		/// </summary>
		/// <param name="attributeId">Attribute Id to lookup </param>
		/// <param name="attribute">Attribute found as a result of the search</param>
		/// <returns></returns>
		public bool TryLookupAttribute(string attributeId, out IAttribute attribute)
		{
			attribute = null;

			foreach (var value in Values)
			{
				if (value.AttributeId == attributeId)
				{
					attribute = value;

					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Given a control wheel index, return the attribute controllers group type
		/// </summary>
		/// <param name="wheelIndex"></param>
		/// <returns>The attribute controllers group type</returns>
		public static AttributeBankNames WheelIndexToGroup(int wheelIndex)
		{
			int group = 0;

			// Wheel 1 is intensity and wheels 2 and 3 are pan and tilt. Every other index falls
			// into a bank by the formula below.
			switch (wheelIndex)
			{
				case 1:
					return AttributeBankNames.Intensity;

				case 2:
				case 3:
					return AttributeBankNames.Position;

				default:
					// Remove Intensity and Pan/Tilt
					group = Math.Abs((wheelIndex - 1) % 30 / 3);

					switch (group)
					{
						case 1:
							return AttributeBankNames.Shutter;
						case 2:
							return AttributeBankNames.Colour;
						case 3:
							return AttributeBankNames.ColourMix;
						case 4:
							return AttributeBankNames.Gobo1;
						case 5:
							return AttributeBankNames.Gobo2;
						case 6:
							return AttributeBankNames.Beam;
						case 7:
							return AttributeBankNames.Effect;
						case 8:
							return AttributeBankNames.Special;
						case 9:
							// Groups 8 and 9 both map to Special, so wheels 25-30 all land in one
							// bank.
							return AttributeBankNames.Special;
						case 10:
							return AttributeBankNames.FX;
						default:
							// Reached for group 0, which is cast directly to the enum.
							return (AttributeBankNames)group;
					}
			}
		}

		/// <summary>
		/// Converts a WheelDisplayGroup into an AttributeBankNames
		/// </summary>
		/// <param name="WheelDisplayGroup">Wheel display group defined in control data</param>
		/// <returns></returns>
		public static AttributeBankNames WheelDisplayGroupToGroup(string WheelDisplayGroup)
		{
			// Only single-letter codes and "FX" are recognised. "G" always means Gobo1. A null,
			// unknown or lower-case code falls to FX.
			switch (WheelDisplayGroup)
			{
				case "I": //Intensity
					return AttributeBankNames.Intensity;

				case "P": //Position
					return AttributeBankNames.Position;

				case "C": //Colour
					return AttributeBankNames.Colour;

				case "G": //Gobo
					return AttributeBankNames.Gobo1;

				case "B": //Beam
					return AttributeBankNames.Beam;

				case "E": //Effect
					return AttributeBankNames.Effect;

				case "S": //Special
					return AttributeBankNames.Special;
				case "FX": //FX
					return AttributeBankNames.FX;

				default:
					return AttributeBankNames.FX;
			}
		}
		/// <summary>
		/// Given an AttributeBankNames groupType, findout the corresponding Acw Attribute mask id
		/// / </summary>
		/// <param name="groupType"></param>
		/// <returns></returns>
		public static AcwRecordMask AcwAttributeMaskFromAttributeGroup(AttributeBankNames groupType)
		{
			// This is many-to-one: Shutter folds into Intens, ColourMix into Colour and Gobo2 into
			// Gobo. FirstBankFromGroup therefore cannot recover the second bank of a pair.
			switch (groupType)
			{
				case AttributeBankNames.All:
					return AcwRecordMask.All;
				case AttributeBankNames.Intensity:
					return AcwRecordMask.Intens;
				case AttributeBankNames.Shutter:
					return AcwRecordMask.Intens;
				case AttributeBankNames.Position:
					return AcwRecordMask.Position;
				case AttributeBankNames.Colour:
					return AcwRecordMask.Colour;
				case AttributeBankNames.Beam:
					return AcwRecordMask.Beam;
				case AttributeBankNames.Gobo1:
					return AcwRecordMask.Gobo;
				case AttributeBankNames.Gobo2:
					return AcwRecordMask.Gobo;
				case AttributeBankNames.Special:
					return AcwRecordMask.Special;
				case AttributeBankNames.Effect:
					return AcwRecordMask.Effect;
				case AttributeBankNames.ColourMix:
					return AcwRecordMask.Colour;
				case AttributeBankNames.FX:
					return AcwRecordMask.FX;
				default:
					return AcwRecordMask.All;
			}
		}
		/// <summary>
		/// Given an AcwRecordMask mask, findout the first AtributeGroup bank
		/// / </summary>
		/// <param name="mask"></param>
		/// <returns></returns>
		public static AttributeBankNames FirstBankFromGroup(AcwRecordMask mask)
		{
			// Returns the first bank of each mask's pair. All and any unlisted mask give All.
			switch (mask)
			{
				case AcwRecordMask.Intens:
					return AttributeBankNames.Intensity;
				case AcwRecordMask.Position:
					return AttributeBankNames.Position;
				case AcwRecordMask.Colour:
					return AttributeBankNames.Colour;
				case AcwRecordMask.Gobo:
					return AttributeBankNames.Gobo1;
				case AcwRecordMask.Beam:
					return AttributeBankNames.Beam;
				case AcwRecordMask.Effect:
					return AttributeBankNames.Effect;
				case AcwRecordMask.Special:
					return AttributeBankNames.Special;
				case AcwRecordMask.FX:
					return AttributeBankNames.FX;
				default:
					return AttributeBankNames.All;
			}
		}
		/// <summary>
		/// Given an AttributeBankNames, cycle within the Attribute banks belonging to the corresponding IPCGBES Group
		/// and return the next bank
		/// </summary>
		/// <param name="bankId"></param>
		/// <returns>The next bank</returns>
		public static AttributeBankNames CycleBankWithinIpcgbesGroups(AttributeBankNames bankId)
		{
			AttributeBankNames id = bankId;

			// Two-bank groups toggle, so calling twice returns the original bank. Single-bank
			// groups, FX included, return the bank unchanged.
			switch (bankId)
			{
				case AttributeBankNames.Intensity:
					id = AttributeBankNames.Shutter;
					break;
				case AttributeBankNames.Shutter:
					id = AttributeBankNames.Intensity;
					break;
				case AttributeBankNames.Colour:
					id = AttributeBankNames.ColourMix;
					break;
				case AttributeBankNames.ColourMix:
					id = AttributeBankNames.Colour;
					break;
				case AttributeBankNames.Gobo1:
					id = AttributeBankNames.Gobo2;
					break;
				case AttributeBankNames.Gobo2:
					id = AttributeBankNames.Gobo1;
					break;
				case AttributeBankNames.FX:
					id = AttributeBankNames.FX;
					break;
				default:
					id = bankId;
					break;
			}
			return id;
		}
		/// <summary>
		/// Given an AcwRecordMask, return all banks that belong to the corresponding IPCGBES Group
		/// </summary>
		/// <param name="mask"></param>
		/// <returns></returns>
		public static IEnumerable<AttributeBankNames> BanksInGroup(AcwRecordMask mask)
		{
			// Special, All and any unlisted mask all yield SpecialBanks.
			switch (mask)
			{
				case AcwRecordMask.Intens:
					return IntensityBanks;
				case AcwRecordMask.Position:
					return PositionBanks;
				case AcwRecordMask.Colour:
					return ColourBanks;
				case AcwRecordMask.Gobo:
					return GoboBanks;
				case AcwRecordMask.Beam:
					return BeamBanks;
				case AcwRecordMask.Effect:
					return EffectBanks;
				case AcwRecordMask.FX:
					return FXBanks;
				default:
					return SpecialBanks;
			}
		}
		/// <summary>
		/// Given an AttributeBankNames, find the corresponding Acw Attribute's RestoreType
		/// </summary>
		/// <param name="attributeBank"></param>
		/// <returns></returns>
		public static AcwRestoreType AcwRestoreTypeFromAttributeGroup(AttributeBankNames attributeBank)
		{
			// Going through the record mask makes paired banks share a restore type, so Shutter
			// gives Intensities and Gobo2 gives Gobos. All and unknown banks reach the default and
			// also give Intensities.
			var mask = AcwAttributeMaskFromAttributeGroup(attributeBank);

			switch (mask)
			{
				case AcwRecordMask.Position:
					return AcwRestoreType.Positions;

				case AcwRecordMask.Colour:
					return AcwRestoreType.Colours;

				case AcwRecordMask.Gobo:
					return AcwRestoreType.Gobos;

				case AcwRecordMask.Beam:
					return AcwRestoreType.Beams;

				case AcwRecordMask.Effect:
					return AcwRestoreType.Effect;

				case AcwRecordMask.Special:
					return AcwRestoreType.Special;

				case AcwRecordMask.FX:
					return AcwRestoreType.FX;

				case AcwRecordMask.Intens:
				default:
					return AcwRestoreType.Intensities;
			}
		}
	}
}
