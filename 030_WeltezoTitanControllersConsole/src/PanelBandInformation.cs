using System.Globalization;
using System.Runtime.Serialization;
using System.Xml;

namespace Weltezo.Titan.Controllers.Console
{
	/// <summary>
	/// Trigger settings for one frequency band of one panel. They are saved to XML through
	/// ISaveable and also marked for data contract serialisation.
	/// </summary>
	[DataContract]
	public class PanelBandInformation : ISaveable
	{
		#region Member Variables

		private float level;
		private float thresholdLevel;
		private bool triggerEnabled;
		private bool autoMode;
		private PanelBandKey key = new PanelBandKey(0, 0);

		#endregion // Member Variables

		#region Constructors

		/// <summary>
		/// Empty constructor so also fully specified constructors are also available
		/// E.g. serialisation
		/// </summary>
		public PanelBandInformation()
		{
		}

		/// <summary>
		/// Construct from a band audio event
		/// </summary>
		/// <param name="audioEvent">the event</param>
		public PanelBandInformation(Weltezo.Titan.Controllers.Console.Triggers.AudioBandEvent audioEvent)
		{
			// Level is runtime state only. Save never writes it and Load never reads it.
			Key = new PanelBandKey(audioEvent.PanelId, audioEvent.FrequencyBand);
			Level = audioEvent.Level;
		}

		#endregion // Constructors

		#region Public Properties

		/// <summary>
		/// Key related to this object.
		/// Holds the Panel and mapping key.
		/// </summary>
		[DataMember]
		public PanelBandKey Key
		{
			get { return key; }
			set { key = value; }
		}

		/// <summary>
		/// Current level of the audio band
		/// </summary>
		[DataMember]
		public float Level
		{
			get { return level; }
			set { level = value; }
		}

		/// <summary>
		/// Threshold level that must be passed before we trigger
		/// </summary>
		[DataMember]
		public float ThresholdLevel
		{
			get { return thresholdLevel; }
			set { thresholdLevel = value; }
		}

		/// <summary>
		/// Whether this mapping should trigger or not
		/// </summary>
		[DataMember]
		public bool TriggerEnabled
		{
			get { return triggerEnabled; }
			set { triggerEnabled = value; }
		}

		/// <summary>
		/// Whether this band uses auto mode
		/// </summary>
		[DataMember]
		public bool AutoMode
		{
			get { return autoMode; }
			set { autoMode = value; }
		}

		#endregion

		#region Load and Save

		public string XmlNodeName
		{
			get
			{
				return "panelBandInformation";
			}
		}

		public void Save(XmlWriter writer)
		{
			writer.WriteStartElement(XmlNodeName);

			writer.WriteAttributeString("panelId", Key.PanelId.ToString());
			writer.WriteAttributeString("bandId", Key.FrequencyBand.ToString());
			// Invariant culture, matching the parse in Load, so the threshold round-trips where
			// the decimal separator is a comma.
			writer.WriteAttributeString("thresholdLevel", ThresholdLevel.ToString(CultureInfo.InvariantCulture));
			// bool.ToString gives "True" or "False", which bool.TryParse in Load accepts.
			writer.WriteAttributeString("triggerEnabled", TriggerEnabled.ToString());
			writer.WriteAttributeString("autoMode", AutoMode.ToString());

			writer.WriteEndElement();
		}

		public void Load(XmlNode node)
		{
			if (node == null || node.Name != XmlNodeName)
				throw new System.ApplicationException("Attempt to load a TriggerPatch from a node that isn't a triggerMapping");

			XmlNode parameter = null;

			int panelId = 0;
			parameter = node.SelectSingleNode("@panelId");
			// A parsable panel id is required, or this throws. A missing or bad band id does not
			// throw; the key is left as it was, (0, 0) for a new object.
			if (parameter != null && int.TryParse(parameter.Value, out panelId))
			{
				int frequencyBand = 0;
				parameter = node.SelectSingleNode("@bandId");
				if (parameter != null && int.TryParse(parameter.Value, out frequencyBand))
				{
					Key = new PanelBandKey(panelId, frequencyBand);
				}
			}
			else
			{
				throw new System.ApplicationException("Couldn't load a Band Trigger Info - it has no id");
			}

			// The remaining attributes are optional. When one is missing or unparsable, its
			// property keeps its current value.
			float thresholdLevel = 0;
			parameter = node.SelectSingleNode("@thresholdLevel");
			if (parameter != null && float.TryParse(parameter.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out thresholdLevel))
			{
				ThresholdLevel = thresholdLevel;
			}

			bool triggerEnabled = false;
			parameter = node.SelectSingleNode("@triggerEnabled");
			if (parameter != null && bool.TryParse(parameter.Value, out triggerEnabled))
			{
				TriggerEnabled = triggerEnabled;
			}

			bool autoMode = true;
			parameter = node.SelectSingleNode("@autoMode");
			if (parameter != null && bool.TryParse(parameter.Value, out autoMode))
			{
				AutoMode = autoMode;
			}

		}

		#endregion //load/save
	}
}
