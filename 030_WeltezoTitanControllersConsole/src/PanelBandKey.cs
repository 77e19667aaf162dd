using System;

namespace Weltezo.Titan.Controllers.Console
{
	/// <summary>
	/// Key representing a panel and a frequency band of that panel
	/// </summary>
	public class PanelBandKey : IComparable
	{
		#region Member variables

		protected int panelId;
		protected int frequencyBand;
		protected int hashcode;

#endregion // Member variables

		#region Constructors

/// <summary>
/// Hidden parameterless constructor so panel id and band can be set - allows serialisation
/// </summary>
		protected PanelBandKey()
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="panelId">The panel id</param>
		/// <param name="frequencyBand">The frequency band</param>
		public PanelBandKey(int panelId, int frequencyBand)
		{
			this.panelId = panelId;
			this.frequencyBand = frequencyBand;
			// The hash is cached here and recomputed by both setters. Changing a key already
			// stored in a dictionary or hash set changes its hash, so it can no longer be found
			// there.
			GenerateHashCode();
		}

		#endregion // Constructors

		#region Public Properties

		public int PanelId
		{
			get { return panelId; }
			set
			{
				panelId = value;
				GenerateHashCode();
			}
		}

		public int FrequencyBand
		{
			get { return frequencyBand; }
			set
			{
				frequencyBand = value;
				GenerateHashCode();
			}
		}

		#endregion // Public Properties
		#region IComparable Members

		public virtual int CompareTo(object obj)
		{
			PanelBandKey otherUniqueKey = obj as PanelBandKey;

			if (otherUniqueKey == null)
			{
				throw new ArgumentException("Can't compare non PlaybackCueFixtureControlKey");
			}
			int panelIdComparison = panelId.CompareTo(otherUniqueKey.panelId);
			if (panelIdComparison != 0)
			{
				return panelIdComparison;
			}
			return this.frequencyBand.CompareTo(otherUniqueKey.frequencyBand);
		}

		#endregion

		public override bool Equals(object obj)
	{
		if (obj is PanelBandKey)
		{
			PanelBandKey otherKey = (PanelBandKey)obj;
			return otherKey.PanelId == panelId
			    && otherKey.FrequencyBand == frequencyBand;
		}
		else
			return base.Equals(obj);
	}

		protected virtual void GenerateHashCode()
		{
			// Shift binds tighter than XOR, giving band ^ (panelId << 16). For example, panel 2,
			// band 5 gives 131072 ^ 5 = 131077.
			hashcode = FrequencyBand ^ panelId << 16;
		}

		public override int GetHashCode()
		{
			return hashcode;
		}
	}
}
