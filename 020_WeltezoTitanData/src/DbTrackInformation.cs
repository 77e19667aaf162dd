/*
 * Maps a track to the Tracks table: workspace id, page, parked flag, a list of macro ids and a
 * list of note strings, with both lists stored as blobs. In XML the macro ids become a
 * comma-separated MacroIds attribute and the notes a single Note child element joined with
 * newlines, which LoadProperties splits back apart. The list helpers first copy the live list and
 * then change it in place. They then call Update with the copy as the old value and the live list
 * as the new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using Weltezo.Data;
using Weltezo.Data.DbProperties;
using Weltezo.Data.SqlCommand;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Entities;

namespace Weltezo.Titan.Data
{
	[DbObject("Tracks")]
	public class DbTrackInformation : DbTitanEntityInformation
	{
		public const string NodeName = "Track";
        public const string TableName = "Tracks";

        public const string WorkspaceIdPropertyId = "WorkspaceId";
		[DbField("WorkspaceId")]
		int workspaceId = 0;

		public const string PagePropertyId = "Page";
		[DbField("Page")]
		int page = 0;
		
		public const string MacroIdsPropertyId = "MacroIds";
		[DbField("MacroIds", DbType = "blob", XmlSerializer = typeof(CustomXmlSerialiser))]
		List<int> macroIds = new List<int>();

		public const string ParkedPropertyId = "Parked";
		[DbField("Parked")]
		bool parked = false;

		public const string NotesPropertyId = "Notes";
		[DbField("Notes", DbType = "blob", XmlSerializer = typeof(CustomXmlSerialiser))]
		List<string> notes = new List<string>();


		//Xml node name
		public override string XmlNodeName { get { return NodeName; } }

		//Save properties
		protected override void SaveProperties(XmlWriter writer)
		{
			//Call Base
			base.SaveProperties(writer);
			// Written after the base properties and before the Note element, so all attributes
			// come before the child element as XmlWriter requires.
			writer.WriteAttributeString(MacroIdsPropertyId, String.Join(",", MacroIds));

			writer.WriteStartElement("Note");
			writer.WriteString(String.Join("\n", Notes));
			writer.WriteEndElement();
		}

		protected override void LoadProperties(XPathNavigator node, ILoadReporter loadReporter)
		{
			//Call base
			base.LoadProperties(node, loadReporter);

			//Load macros
			string[] ids = node.SelectSingleNode("@MacroIds").Value.Split(',');
			int macroId = 0;
			foreach (string id in ids)
			{
				// Non-integer pieces are skipped: 4,,7 appends 4 and 7 to whatever MacroIds
				// already holds, without calling Update.
				if (int.TryParse(id, out macroId))
				{
					MacroIds.Add(macroId);
				}
			}

            // The newline-joined text is split back into separate notes; empty text means no notes.
            string noteText = node.SelectSingleNode("Note").Value;
            if (noteText.Length > 0)
            {
                notes.AddRange(noteText.Split('\n'));
            }

		}

		public void AddNote(string Note, Transaction transaction = null)
		{
			// The copy is taken before Add so that Update sees the previous notes; the new value
			// is the same live list object.
			List<string> previousvalue = new List<string>(Notes);
			Notes.Add(Note);
			Update(NotesPropertyId, previousvalue, Notes, transaction);

		}

        public void RemoveNote(Transaction transaction = null)
        {
            // Clears every note, not a single one, and records the whole previous list as the old
            // value.
            List<string> previousvalue = new List<string>(Notes);
            Notes.Clear();
            Update(NotesPropertyId, previousvalue, Notes, transaction);
        }

		public void AddMacros(List<int> macroId, Transaction transaction = null)
		{
			IList<int> previousIds = new List<int>(MacroIds);
			// Ids are appended as given, so duplicates of existing ids are kept.
			MacroIds.AddRange(macroId);
			Update(MacroIdsPropertyId, previousIds, MacroIds, transaction);
		}

		public void RemoveMacros(List<int> macroIds, Transaction transaction = null)
		{
			// List.Remove drops only the first match for each id and ignores ids that are absent:
			// removing [2, 9] from [1, 2, 2] leaves [1, 2].
			IList<int> previousIds = new List<int>(MacroIds);			
			foreach (int id in macroIds)
			{
				MacroIds.Remove(id);
			}
			
			Update(MacroIdsPropertyId, previousIds, MacroIds, transaction);
		}

		//Convert to info object
		protected override AcwTitanEntityInformation CreateInfoObject() { return new AcwTrackInformation(); }

		//Workspace Id
		public int WorkspaceId
		{
			get { return workspaceId; }
			set
			{
				// Property setters record changes with a null transaction. The Set overloads
				// taking an InsertCommand instead set the field first and then add it to an
				// insert.
				Update(WorkspaceIdPropertyId, workspaceId, value, null);
				workspaceId = value;
			}
		}

		public void SetWorkspaceId(InsertCommand insert, int workspaceId)
		{
			this.workspaceId = workspaceId;
			Insert(insert, WorkspaceIdPropertyId, WorkspaceId);
		}

		//Page
		public int Page
		{
			get { return page; }
			set
			{
				Update(PagePropertyId, page, value, null);
				page = value;
			}
		}

		public void SetPage(InsertCommand insert, int page)
		{
			this.page = page;
			Insert(insert, PagePropertyId, Page);
		}

		//Macro Ids
		public List<int> MacroIds
		{
			get { return macroIds; }
			set
			{
				Update(MacroIdsPropertyId, macroIds, value, null);
				macroIds = value;
			}
		}

		public void SetMacroIds(InsertCommand insert, List<int> macroIds)
		{
			this.macroIds = macroIds;
			Insert(insert, MacroIdsPropertyId, MacroIds);
		}

		//Parked
		public bool Parked
		{
			get { return parked; }
			set
			{
				Update(ParkedPropertyId, parked, value, null);
				parked = value;
			}
		}

		public void SetParked(InsertCommand insert, bool parked)
		{
			this.parked = parked;
			Insert(insert, ParkedPropertyId, Parked);
		}

		//Notes
		public List<string> Notes
		{
			get { return notes;}
			set
			{
				Update(NotesPropertyId, notes, value, null);
				notes = value;
			}
		}

		public void SetNotes(InsertCommand insert, List<string> notes)
		{
			this.notes = notes;
			Insert(insert, NotesPropertyId, Notes);
		}

		//Transfer properties
		protected override void TransferProperties(AcwTitanEntityInformation info)
		{
			//Call Base
			base.TransferProperties(info);

			//Cast
			AcwTrackInformation track = (AcwTrackInformation)info;

			//Assign properties
			track.WorkspaceId = CloneValue(WorkspaceId, WorkspaceIdPropertyId);
			track.Page = CloneValue(Page, PagePropertyId);
			track.MacroIds = CloneValue(MacroIds, MacroIdsPropertyId);
			track.Parked = CloneValue(Parked, ParkedPropertyId);
			track.Notes = CloneValue(Notes, NotesPropertyId);
		}

	}
}
