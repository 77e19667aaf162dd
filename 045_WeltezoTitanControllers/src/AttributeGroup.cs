/*
 * Holds the attributes of one bank of a fixture in a sorted list keyed by integer, and gathers the
 * static tables that translate between wheel numbers, wheel display letters, bank names, record
 * masks and restore types. The instance side is a SortedList with a fixed bank and a settable
 * fixture id, and lookups by attribute id walk the values in key order. The static side is plain
 * switches and shared arrays: several banks fold into one record mask, and FirstBankFromGroup,
 * BanksInGroup and AcwRestoreTypeFromAttributeGroup map a mask back to banks or to a restore type.
 */
using System;
using System.Collections.Generic;
using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers
{
	public class AttributeGroup : SortedList<int, IAttribute>
	{
		/// <summary>
		/// Fixed at construction and has no setter, so a group never changes bank.
		/// </summary>
		private readonly AttributeBankNames bank;
		private int fixtureId = 0;

		public AttributeGroup(AttributeBankNames group)
		{
			this.bank = group;
		}

		public AttributeBankNames Bank
		{
			get { return bank; }
		}

		public int FixtureId
		{
			get { return this.fixtureId; }
			set { this.fixtureId = value; }
		}

		/// <summary>
		/// Returns the position in key order, not the key. The result is 0 both when the first
		/// value matches and when none does; TryLookupAttribute reports whether a match exists at
		/// all.
		/// </summary>
		public int FindIndexByAttributeId(string attributeId)
		{
			for (int i = 0; i < this.Count; i++)
			{
				if (this.Values[i].AttributeId == attributeId)
					return i;
			}
			return 0;
		}

		/// <summary>
		/// Linear scan by string equality. On a miss the out value is null and the result is false.
		/// </summary>
		public bool TryLookupAttribute(string attributeId, out IAttribute attribute)
		{
			attribute = null;
			foreach (IAttribute a in this.Values)
			{
				if (a.AttributeId == attributeId)
				{
					attribute = a;
					return true;
				}
			}
			return false;
		}

		public static AttributeBankNames WheelIndexToGroup(int wheelIndex)
		{
			int groupInd = (int)AttributeBankNames.All;
			// Handle the special case of control wheels 1 to 3, which are Intensity and Position
			if (wheelIndex == 1)
				return AttributeBankNames.Intensity;
			if (wheelIndex == 2 || wheelIndex == 3)
				return AttributeBankNames.Position;
			// The rest of the wheels are defined by groups of 3, the first two of which fall into the same
			// wheel order group. We therefore need to shift the indexes by one before moding by three.
			groupInd = Math.Abs((wheelIndex-1) % (10 * 3) / 3);
			switch (groupInd)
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
					return AttributeBankNames.Special;
				case 10:
					return AttributeBankNames.FX;
			}
			// Reached when the index is 0 (for example wheels 0 and 31), which is cast straight to
			// the enum.
			return (AttributeBankNames)groupInd;
		}

		public static AttributeBankNames WheelDisplayGroupToGroup(string WheelDisplayGroup)
		{
			// Matching is exact and case-sensitive. Any other string, null included, falls to FX,
			// the same result as "FX".
			switch (WheelDisplayGroup) {
				case "I": return AttributeBankNames.Intensity;
				case "P": return AttributeBankNames.Position;
				case "C": return AttributeBankNames.Colour;
				case "G": return AttributeBankNames.Gobo1;
				case "B": return AttributeBankNames.Beam;
				case "E": return AttributeBankNames.Effect;
				case "S": return AttributeBankNames.Special;
				case "FX": return AttributeBankNames.FX;
				default: return AttributeBankNames.FX;
			}
		}

		#region Titan AttributeGroup Mask Conversion

		public static AcwRecordMask AcwAttributeMaskFromAttributeGroup(AttributeBankNames groupType)
		{
			// Many-to-one: Shutter folds into Intensity, Orientation and Rotate into Position,
			// ColourMix into Colour, and Gobo2 into Gobo. Unlisted values give All.
			switch (groupType)
			{
				case AttributeBankNames.All:
					return AcwRecordMask.All;
				case AttributeBankNames.Intensity:
					return AcwRecordMask.Intensity;
				case AttributeBankNames.Shutter:
					return AcwRecordMask.Intensity;
				case AttributeBankNames.Position:
					return AcwRecordMask.Position;
				case AttributeBankNames.Orientation:
					return AcwRecordMask.Position;
				case AttributeBankNames.Rotate:
					return AcwRecordMask.Position;
				case AttributeBankNames.Colour:
					return AcwRecordMask.Colour;
				case AttributeBankNames.ColourMix:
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
				case AttributeBankNames.FX:
					return AcwRecordMask.FX;
				default:
					return AcwRecordMask.All;
			}
		}


		public static AttributeBankNames FirstBankFromGroup(AcwRecordMask mask)
		{
			// Returns the first entry of the matching BanksInGroup array, so the Colour mask
			// yields ColourMix rather than Colour. A round trip from Colour to mask and back
			// therefore ends at ColourMix. Masks not listed, All included, give All.
			switch (mask)
			{
				case AcwRecordMask.Intensity: return AttributeBankNames.Intensity;
				case AcwRecordMask.Position: return AttributeBankNames.Position;
				case AcwRecordMask.Colour: return AttributeBankNames.ColourMix;
				case AcwRecordMask.Gobo: return AttributeBankNames.Gobo1;
				case AcwRecordMask.Beam: return AttributeBankNames.Beam;
				case AcwRecordMask.Effect: return AttributeBankNames.Effect;
				case AcwRecordMask.Special: return AttributeBankNames.Special;
				case AcwRecordMask.FX: return AttributeBankNames.FX;
				default: return AttributeBankNames.All;
			}
		}

		public static AttributeBankNames CycleBankWithinIpcgbesGroups(AttributeBankNames bankId)
		{
			AttributeBankNames bank = bankId;
			// Steps to the next bank of the same mask. Two-bank groups toggle, for example
			// Intensity and Shutter. Position goes to Orientation, then Rotate, then back to
			// Position. Single-bank groups and unlisted values come back unchanged.
			switch (bankId)
			{
				case AttributeBankNames.Intensity: bank = AttributeBankNames.Shutter; break;
				case AttributeBankNames.Shutter: bank = AttributeBankNames.Intensity; break;
				case AttributeBankNames.Position: bank = AttributeBankNames.Orientation; break;
				case AttributeBankNames.Orientation: bank = AttributeBankNames.Rotate; break;
				case AttributeBankNames.Rotate: bank = AttributeBankNames.Position; break;
				case AttributeBankNames.Colour: bank = AttributeBankNames.ColourMix; break;
				case AttributeBankNames.ColourMix: bank = AttributeBankNames.Colour; break;
				case AttributeBankNames.Gobo1: bank = AttributeBankNames.Gobo2; break;
				case AttributeBankNames.Gobo2: bank = AttributeBankNames.Gobo1; break;
				case AttributeBankNames.FX: bank = AttributeBankNames.FX; break;
				default: bank = bankId; break;
			}
			return bank;
		}


		/// <summary>
		/// BanksInGroup returns these arrays as they are, so every caller gets the same instances.
		/// The first entry of each array matches what FirstBankFromGroup returns for that mask.
		/// </summary>
		private static readonly AttributeBankNames[] IntensityBanks = new AttributeBankNames[] { AttributeBankNames.Intensity, AttributeBankNames.Shutter };
		private static readonly AttributeBankNames[] PositionBanks = new AttributeBankNames[] { AttributeBankNames.Position, AttributeBankNames.Orientation, AttributeBankNames.Rotate };
		private static readonly AttributeBankNames[] ColourBanks = new AttributeBankNames[] { AttributeBankNames.ColourMix, AttributeBankNames.Colour };
		private static readonly AttributeBankNames[] GoboBanks = new AttributeBankNames[] { AttributeBankNames.Gobo1, AttributeBankNames.Gobo2 };
		private static readonly AttributeBankNames[] BeamBanks = new AttributeBankNames[] { AttributeBankNames.Beam };
		private static readonly AttributeBankNames[] EffectBanks = new AttributeBankNames[] { AttributeBankNames.Effect };
		private static readonly AttributeBankNames[] SpecialBanks = new AttributeBankNames[] { AttributeBankNames.Special };
		private static readonly AttributeBankNames[] FXBanks =    new AttributeBankNames[] { AttributeBankNames.FX };


		
		public static IEnumerable<AttributeBankNames> BanksInGroup(AcwRecordMask mask)
		{
			switch (mask)
			{
				case AcwRecordMask.Intensity: return IntensityBanks;
				case AcwRecordMask.Position: return PositionBanks;
				case AcwRecordMask.Colour: return ColourBanks;
				case AcwRecordMask.Gobo: return GoboBanks;
				case AcwRecordMask.Beam: return BeamBanks;
				case AcwRecordMask.Effect: return EffectBanks;
				case AcwRecordMask.Special: return SpecialBanks;
				case AcwRecordMask.FX: return FXBanks;
				// Unlisted masks, All included, yield the Special bank, whereas FirstBankFromGroup
				// gives All for the same input.
				default: return SpecialBanks;
			}
		}

		public static AcwRestoreType AcwRestoreTypeFromAttributeGroup(AttributeBankNames attributeBank)
		{
			// Goes through the record mask, so every bank of one mask gets the same restore type.
			// Intensity, Shutter and any bank that maps to All give RestoreTypeBankChangeI.
			switch (AcwAttributeMaskFromAttributeGroup(attributeBank))
			{
				case AcwRecordMask.Position: return AcwRestoreType.RestoreTypeBankChangeP;
				case AcwRecordMask.Colour: return AcwRestoreType.RestoreTypeBankChangeC;
				case AcwRecordMask.Gobo: return AcwRestoreType.RestoreTypeBankChangeG;
				case AcwRecordMask.Beam: return AcwRestoreType.RestoreTypeBankChangeB;
				case AcwRecordMask.Effect: return AcwRestoreType.RestoreTypeBankChangeE;
				case AcwRecordMask.Special: return AcwRestoreType.RestoreTypeBankChangeS;
				case AcwRecordMask.FX: return AcwRestoreType.RestoreTypeBankChangeFX;
				default: return AcwRestoreType.RestoreTypeBankChangeI;
			}
		}

		#endregion
	}
}
