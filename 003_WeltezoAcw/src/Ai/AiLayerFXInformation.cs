/*
 * Describes one layer effect as a data contract: its index, its name and the names of its
 * parameters. The constructors fill it in four ways: empty, index and name only, an explicit
 * parameter list, or one parameter name repeated a given number of times.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;

namespace Weltezo.Acw.Ai
{
    [DataContract]
	[ComVisible(true)]
	[Guid("E0AF0A2E-7FF6-4371-8311-07CC16CA9B3E")]
	public class AiLayerFXInformation : IExtensibleDataObject
	{
        /// <summary>
        /// Starts at -1 when the object is built with new, but the DataContractSerializer does not
        /// run field initializers, so a deserialized instance without this member holds 0.
        /// </summary>
        private int effectIndex = -1;
        private string effectName = string.Empty;
		#region Generated Properties description="AiLayerFXInformation"

        [DataMember]
        public int EffectIndex
        {
            get { return effectIndex; }
            set {effectIndex = value;}
        }

        [DataMember]
        public string EffectName
        {
            get { return effectName; }
            set { effectName = value; }
        }

        /// <summary>
        /// Gets or sets the parameters.
        /// </summary>
        /// <value>The parameters.</value>
        [DataMember]
        public IEnumerable<string> ParameterNames
        { get; set; }

		#endregion

		#region Constructors

        public AiLayerFXInformation() : base() { }

        public AiLayerFXInformation(int effectIndex, string effectName) : base()
        {
            EffectIndex = effectIndex;
            EffectName = effectName;
        }

        public AiLayerFXInformation(int effectIndex, string effectName, params string[] parameterNames) : base()
        {
            EffectIndex = effectIndex;
            EffectName = effectName;
            // ToList copies the array, so later changes to the caller's array do not reach
            // ParameterNames; an explicit null argument makes ToList throw.
            ParameterNames = parameterNames.ToList();
        }

        public AiLayerFXInformation(int effectIndex, string effectName, string repeatedParameterName, int repeats) : base()
        {
            EffectIndex = effectIndex;
            EffectName = effectName;
            // Enumerable.Repeat gives a lazy sequence rather than a list, e.g. ("Gain", 3) yields
            // Gain, Gain, Gain on each enumeration; a negative repeats throws
            // ArgumentOutOfRangeException.
            ParameterNames = Enumerable.Repeat(repeatedParameterName, repeats);
        }

        #endregion

        /// <summary>
        /// Holds members in incoming data that this contract does not declare, so they are written
        /// back out when the object is serialized again.
        /// </summary>
        private ExtensionDataObject extensionDataField;

        public ExtensionDataObject ExtensionData
        {
            get
            {
                return extensionDataField;
            }

            set
            {
                extensionDataField = value;
            }
        }
	}
}
