/*
 * Serializable description of one pixel-map effect: the effect itself, the fixtures and groups it
 * covers, its pixel size, per-fixture control lists and shadow-cue details. ExtensionData keeps
 * members unknown to this contract so they survive a round trip.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Weltezo.Titan.PixelMapper.Info;

namespace Weltezo.Acw.Titan.PixelMapper
{
	[DataContract]
	public class AcwPixelMapEffectInformation : IExtensibleDataObject
	{
		[DataMember]
		public int Id { get; set; }
        [DataMember]
        public int PaletteEffectId { get; set; }
        [DataMember]
		public List<int> FixtureIds { get; set; } = new List<int>();
		[DataMember]
		public List<int> GroupIds { get; set; }
		[DataMember]
		public int PixelWidth { get; set; }
		[DataMember]
		public int PixelHeight { get; set; }
		[DataMember]
		public Dictionary<int, List<int>> EffectFixtureControls { get; set; }

		#region IExtensibleDataObject Members

		ExtensionDataObject extensionDataField;
		[DataMember]
		public EffectInfo Effect { get; set; }

		public ExtensionDataObject ExtensionData
		{
			get
			{
				return this.extensionDataField;
			}
			set
			{
				this.extensionDataField = value;
			}
		}

        [DataMember]
        public bool IsShadow { get; set; }

        [DataMember]
        public int? ShadowSourceCueId { get; set; }

        #endregion
    }
}
