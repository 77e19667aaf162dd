/*
 * Maps a set list to the SetLists table, holding ordered track ids and macro ids as blob fields
 * with a custom XML serialiser. In XML both lists are written as comma-separated attributes,
 * TrackIds and Macros, and read back by parsing each piece as an integer. Changes go through
 * Update with the previous and new list, and GetInfo produces an AcwSetListInformation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using Weltezo.Data;
using Weltezo.Data.DbProperties;
using Weltezo.Data.SqlCommand;
using Weltezo.Acw.Titan.Entities;
using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Data
{
	[DbObject("SetLists")]
	public class DbSetListInformation : DbTitanEntityInformation
	{
		public const string NodeName = "SetList";
        public const string TableName = "SetLists";

		public const string TrackListPropertyId = "TrackList";
		[DbField("TrackList", DbType = "blob", XmlSerializer = typeof(CustomXmlSerialiser))]
		private List<int> trackIds = new List<int>();

        public const string MacrosPropertyId = "Macros";

		[DbField("Macros", DbType = "blob", XmlSerializer=typeof(CustomXmlSerialiser))]
		List<int> macros = new List<int>();

		//Xml node name
		public override string XmlNodeName { get { return NodeName;  } }

		//Save properties
		protected override void SaveProperties(XmlWriter writer)
		{
			//Call Base
			base.SaveProperties(writer);
			// The track attribute is named TrackIds, not TrackList, and LoadProperties reads the
			// same name. An empty list writes an empty string.
			writer.WriteAttributeString("TrackIds", String.Join(",", TrackList));
			writer.WriteAttributeString(MacrosPropertyId, String.Join(",", Macros));
		}
		
		protected override void LoadProperties(XPathNavigator node, ILoadReporter loadReporter)
		{
			//Call base
			base.LoadProperties(node, loadReporter);

			//Load tracks
			XPathNavigator trackNode = node.SelectSingleNode("@TrackIds");
			if (trackNode != null)
			{
				// Parsed ids are appended to the existing list in place, without Update, so
				// loading records no change.
				TrackList.AddRange(this.ConvertIds(trackNode.Value));
			}

			//Load Macros
			XPathNavigator macros = node.SelectSingleNode("@Macros");
			if (macros != null)
			{
				Macros.AddRange(this.ConvertIds(macros.Value));
			}
		}

		/// <summary>
		/// Pieces that are not integers are dropped: 3,,x,5 yields [3, 5], and an empty string
		/// yields an empty list.
		/// </summary>
		private List<int> ConvertIds(string stringids)
		{
			string[] ids = stringids.Split(',');
			int macro = 0;
			List<int> newids = new List<int>();
			foreach (string id in ids)
			{
				if (int.TryParse(id, out macro))
				{
					newids.Add(macro);
				}
			}
			return newids;
		}


		/// <summary>
		/// A new list with the inserted tracks is recorded through Update, using the given
		/// transaction.
		/// </summary>
		public void InsertTracks(int trackIndex, IList<int> newTracks, Transaction transaction = null)
		{
			// The insert is made on a copy so that Update can receive the untouched old list. For
			// example, [1, 2, 3] with index 1 and [9] gives [1, 9, 2, 3]. InsertRange throws if
			// the index is negative or beyond the count.
			List<int> newTrackIds = new List<int>(trackIds);
			newTrackIds.InsertRange(trackIndex, newTracks);
			Update(TrackListPropertyId, trackIds, newTrackIds, transaction);
			trackIds = newTrackIds;
		}

        //Convert to info object
		protected override AcwTitanEntityInformation CreateInfoObject() { return new AcwSetListInformation(); }

		//Track List
		public List<int> TrackList
		{
			get { return trackIds; }
			set
			{
				Update(TrackListPropertyId, trackIds, value, null);
				trackIds = value;
			}
		}

		public void SetTrackList(InsertCommand insert, List<int> trackIds)
		{
			this.trackIds = trackIds;
			Insert(insert, TrackListPropertyId, TrackList);
		}

		//Macro list
		public List<int> Macros
		{
			get { return macros; }
			set
			{
				Update(MacrosPropertyId, macros, value, null);
				macros = value;
			}
		}

		public void SetDefaultMacros(InsertCommand insert, List<int> defaultMacros)
		{
			macros = defaultMacros;
			Insert(insert, MacrosPropertyId, Macros);
		}

		//Transfer properties
		protected override void TransferProperties(AcwTitanEntityInformation info)
		{
			//Call Base
			base.TransferProperties(info);

			//Cast
			AcwSetListInformation setlist = (AcwSetListInformation)info;

			//Assign track list
			setlist.TrackList = CloneValue(this.TrackList, TrackListPropertyId);
			
			//Assign Macros
			setlist.Macros = CloneValue(this.Macros, MacrosPropertyId);
		}
	}
}
