/*
 * Indexes screen layout areas by id in four multi-maps (layouts, rows, columns, regions) and
 * resolves which one applies to a screen given by group and index. Adding an area walks its pages'
 * contents and any sets, so nested rows, columns and regions are indexed too. Lookups scan the
 * entries for an id, preferring an exact group and index match, then a group-wide one (index -1),
 * then an ungrouped default with that id. When nothing matches, they retry across every entry of
 * that kind. One variant also collects the references met on the way to a definition.
 */
using System.Collections.Generic;

using System.Xml.XPath;

using Wintellect.PowerCollections;

using Weltezo.General.Utilities;

namespace Weltezo.Screens.Layout
{
	public class LayoutLibrary
	{
		/// <summary>
		/// Duplicate values are allowed, and one id may map to several areas.
		/// </summary>
		private MultiDictionary<string, ScreenLayoutArea> layouts = new MultiDictionary<string, ScreenLayoutArea>(true);
		private MultiDictionary<string, ScreenLayoutArea> rows = new MultiDictionary<string, ScreenLayoutArea>(true);
		private MultiDictionary<string, ScreenLayoutArea> columns = new MultiDictionary<string, ScreenLayoutArea>(true);
		private MultiDictionary<string, ScreenLayoutArea> regions = new MultiDictionary<string, ScreenLayoutArea>(true);

		public ICollection<ScreenLayoutArea> Layouts
		{
			get
			{
				return layouts.Values;
			}
		}

		public ICollection<ScreenLayoutArea> Rows
		{
			get
			{
				return rows.Values;
			}
		}

		public ICollection<ScreenLayoutArea> Columns
		{
			get
			{
				return columns.Values;
			}
		}

		public ICollection<ScreenLayoutArea> Regions
		{
			get
			{
				return regions.Values;
			}
		}

		/// <summary>
		/// Builds a new list on each call, in the order layouts, rows, columns, regions.
		/// </summary>
		public ICollection<ScreenLayoutArea> Areas
		{
			get
			{
				List<ScreenLayoutArea> buildList = new List<ScreenLayoutArea>();

				buildList.AddRange(Layouts);
				buildList.AddRange(Rows);
				buildList.AddRange(Columns);
				buildList.AddRange(Regions);

				return buildList;
			}
		}
		public void AddLayout(ScreenLayout layout)
		{
			AddArea(layout);
		}

		public void AddRegion(ScreenLayoutRegion region)
		{
			AddSection(region);
		}

		public void AddRow(ScreenLayoutRow row)
		{
			AddArea(row);
		}

		public void AddColumn(ScreenLayoutColumn column)
		{
			AddArea(column);
		}

		/// <summary>
		/// Files the area by kind, then indexes the content of every page, so one call covers the
		/// whole tree below it. Areas of any other kind are not filed themselves, but their
		/// contents still are.
		/// </summary>
		private void AddArea(ScreenLayoutArea area)
		{
			if (area is ScreenLayout)
			{
				layouts.Add(area.Id, area as ScreenLayout);
			}
			else if (area is ScreenLayoutColumn)
			{
				columns.Add(area.Id, area as ScreenLayoutColumn);
			}
			else if (area is ScreenLayoutRow)
			{
				rows.Add(area.Id, area as ScreenLayoutRow);
			}

			foreach (ScreenLayoutSection section in area.GetAllContents())
			{
				AddSection(section);
			}
		}

		private void AddSection(ScreenLayoutSection section)
		{
			// Sets are checked first and only contribute their areas. Regions are tested before
			// the general area case so they land in the region map, since AddArea would not file
			// them.
			if (section is ScreenLayoutSet)
			{
				foreach (ScreenLayoutArea a in (section as ScreenLayoutSet).Areas)
				{
					AddArea(a);
				}
			}
			else if (section is ScreenLayoutRegion)
			{
				regions.Add(section.Id, section as ScreenLayoutRegion);
			}
			else if (section is ScreenLayoutArea)
			{
				AddArea(section as ScreenLayoutArea);
			}
		}

		#region Lookups

		public ScreenLayout FindLayout(string id, string screenGroup, int screenIndex, bool skipDefinitions, bool skipReferences)
		{
			return FindSection(id, screenGroup, screenIndex, skipDefinitions, skipReferences, layouts) as ScreenLayout;
		}

		/// <summary>
		/// Picks the map that matches the reference's kind and searches it by the reference's id;
		/// any other kind yields null.
		/// </summary>
		public ScreenLayoutSection FindSection(ScreenLayoutSection reference, string screenGroup, int screenIndex, bool skipDefinitions, bool skipReferences)
		{
			if (reference is ScreenLayout)
			{
				return FindSection(reference.Id, screenGroup, screenIndex, skipDefinitions, skipReferences, layouts);
			}
			else if (reference is ScreenLayoutRow)
			{
				return FindSection(reference.Id, screenGroup, screenIndex, skipDefinitions, skipReferences, rows);
			}
			else if (reference is ScreenLayoutColumn)
			{
				return FindSection(reference.Id, screenGroup, screenIndex, skipDefinitions, skipReferences, columns);
			}
			else if (reference is ScreenLayoutRegion)
			{
				return FindSection(reference.Id, screenGroup, screenIndex, skipDefinitions, skipReferences, regions);
			}

			return null;
		}

		/// <summary>
		/// Candidates are the entries under id when the map has it, otherwise every entry.
		/// skipReferences keeps only definitions and skipDefinitions only non-definitions. An exact
		/// group and index match returns at once; otherwise the last group match with index -1
		/// wins, then the last ungrouped, index -1 section whose Id equals id.
		/// </summary>
		private ScreenLayoutSection FindSection(string id, string screenGroup, int screenIndex, 
			bool skipDefinitions, bool skipReferences,
			MultiDictionary<string, ScreenLayoutArea> dictionary)
		{
			ICollection<ScreenLayoutArea> areas;

			if(id != null && dictionary.ContainsKey(id))
			{
				areas = dictionary[id];
			}
			else
			{
				areas = dictionary.Values;
			}

			ScreenLayoutSection foundViaGroup = null;
			ScreenLayoutSection foundDefault = null;

			foreach (ScreenLayoutSection section in areas)
			{
				if (section.Visible)
				{
					if(!skipReferences || section.Definition)
					{
						if(!skipDefinitions || !section.Definition)
						{
							// With skipReferences set, a section carrying its own id must match id
							// to count for the group; without it, any section counts.
							if(!section.HasUserId || id == section.Id || !skipReferences)
							{
								if(section.ScreenGroup == screenGroup)
								{
									if(section.ScreenIndex == screenIndex)
									{
										return section;
									}

									if (section.ScreenIndex == -1)
									{
										foundViaGroup = section;
									}
								}
							}

							if(id == section.Id && section.ScreenGroup == null && section.ScreenIndex == -1)
							{
								foundDefault = section;
							}
						}
					}
				}
			}

			// For group "main" and index 2, a section ("main", 2) returns immediately, ("main",
			// -1) is kept as a fallback, and (null, -1) with the same id is used only if neither
			// exists.
			if (foundViaGroup != null)
			{
				return foundViaGroup;
			}
			else if (foundDefault != null)
			{
				return foundDefault;
			}

			// Nothing fitted under this id, so retry once with id null over every entry. In that
			// pass the default case needs a null Id, and the recursion stops because id is then
			// null.
			if(id != null)
			{
				return FindSection(null, screenGroup, screenIndex, skipDefinitions, skipReferences, dictionary);
			}

			return null;
		}

		public ScreenLayoutSection FindReferencesAndDefinition(ScreenLayoutSection reference, string screenGroup, int screenIndex, Stack<ScreenLayoutSection> references)
		{
			if (reference is ScreenLayout)
			{
				return FindReferencesAndDefinition(reference.Id, screenGroup, screenIndex, references, layouts);
			}
			else if (reference is ScreenLayoutRow)
			{
				return FindReferencesAndDefinition(reference.Id, screenGroup, screenIndex, references, rows);
			}
			else if (reference is ScreenLayoutColumn)
			{
				return FindReferencesAndDefinition(reference.Id, screenGroup, screenIndex, references, columns);
			}
			else if (reference is ScreenLayoutRegion)
			{
				return FindReferencesAndDefinition(reference.Id, screenGroup, screenIndex, references, regions);
			}

			return null;
		}

		/// <summary>
		/// Scans like FindSection but without the skip flags. A definition that names its own id is
		/// ignored for group matching unless that id matches. An exact match that is a definition
		/// returns at once; one that is a reference is pushed and the scan goes on. Afterwards the
		/// group-wide match, or else the ungrouped default, is returned if it is a definition or
		/// pushed if not, and then the whole map is retried with id null.
		/// </summary>
		private ScreenLayoutSection FindReferencesAndDefinition(string id, string screenGroup, int screenIndex, Stack<ScreenLayoutSection> references, MultiDictionary<string, ScreenLayoutArea> dictionary)
		{
			ICollection<ScreenLayoutArea> areas;

			if (id != null && dictionary.ContainsKey(id))
			{
				areas = dictionary[id];
			}
			else
			{
				areas = dictionary.Values;
			}

			ScreenLayoutSection foundViaGroup = null;
			ScreenLayoutSection foundNoId = null;

			foreach (ScreenLayoutSection section in areas)
			{
				if (section.Visible)
				{
					// If the current section has a userId only include it if it has a matching Id.
					if (!(section.HasUserId && id != section.Id && section.Definition))
					{
						if (section.ScreenGroup == screenGroup)
						{
							if (section.ScreenIndex == screenIndex)
							{
								if(section.Definition)
								{
									return section;
								}

								references.Push(section);
							}
							else if (section.ScreenIndex == -1)
							{
								foundViaGroup = section;
							}
						}
					}

					if (id == section.Id && section.ScreenGroup == null && section.ScreenIndex == -1)
					{
						foundNoId = section;
					}
				}
			}

			if (foundViaGroup != null)
			{
				if(foundViaGroup.Definition)
				{
					return foundViaGroup;
				}
				references.Push(foundViaGroup);
			}
			else if (foundNoId != null)
			{
				if (foundNoId.Definition)
				{
					return foundNoId;
				}
				references.Push(foundNoId);
			}

			if (id != null)
			{
				return FindReferencesAndDefinition(null, screenGroup, screenIndex, references, dictionary);
			}

			return null;
		}
		#endregion

	}
}
