using System;
using System.Xml.Serialization;
using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers.Console.Reports
{
	/// <summary>
	/// Report view of one autoload of a cue: the target playback, the action and the cue it goes
	/// to.
	/// </summary>
	[Serializable]
	public class AutoLoadInfo
	{
		[XmlIgnore]
		public AutoloadInformation Info;

		public AutoLoadInfo()
		{
			Info = new AutoloadInformation();
		}

		public AutoLoadInfo(AutoloadInformation info)
		{
			Info = info;
		}

		[XmlAttribute(AttributeName = "TargetPlaybackId")]
		public string TargetPlaybackId
		{
			get { return Info.TargetPlaybackId.ToString(); }
			set { Info.TargetPlaybackId = int.Parse(value); }
		}

		[XmlAttribute(AttributeName = "Action")]
		public string Action
		{
			get { return Info.Action.ToString(); }
			set { Info.Action = (AutoloadInformation.AutoloadAction)Enum.Parse(typeof(AutoloadInformation.AutoloadAction), value); }
		}

		[XmlAttribute(AttributeName = "GotoCueId")]
		public string GotoCueId
		{
			get { return Info.GotoCueId.ToString(); }
			set { Info.GotoCueId = int.Parse(value); }
		}
	}
}
