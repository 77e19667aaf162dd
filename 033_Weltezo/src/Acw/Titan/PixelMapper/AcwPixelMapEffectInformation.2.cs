using System.Collections.Generic;
using System.Runtime.Serialization;
using Weltezo.Titan.PixelMapper.Info;

namespace Weltezo.Acw.Titan.PixelMapper
{
    /// <summary>
    /// A contract to provide pixel map info to the render service.
    /// </summary>
    [DataContract]
    public class AcwPixelMapEffectInformation : IExtensibleDataObject
    {
        #region IExtensibleDataObject Members

        ExtensionDataObject extensionDataField;
        public ExtensionDataObject ExtensionData
        {
            get { return extensionDataField; }
            set { extensionDataField = value; }
        }

        #endregion        

        /// <summary>
        /// Gets and sets the unique ID for the pixel map.
        /// </summary>
        [DataMember]
        public int Id { get; set; }

        /// <summary>
        /// Gets and sets the unique Id for the Render Service Effect.
        /// </summary>
        [DataMember]
        public int PaletteEffectId { get; set; }

        /// <summary>
        /// A list of ids for the fixture groups that this pixel map affects.
        /// </summary>
        [DataMember]
        public List<int> GroupIds { get; set; }

        /// <summary>
        /// The width in pixels for the pixel map.
        /// </summary>
        [DataMember]
        public int PixelWidth { get; set; }

        /// <summary>
        /// The height in pixels for the pixel map.
        /// </summary>
        [DataMember]
        public int PixelHeight { get; set; }

        /// <summary>
        /// A mapping between the fixture IDs and the control IDs.
        /// </summary>
        [DataMember]
        public Dictionary<int, List<int>> EffectFixtureControls { get; set; }

        /// <summary>
        /// Pixel Mapper Effect information.
        /// </summary>
        [DataMember]
        public EffectInfo Effect { get; set; }
    }    
}
