/*
 * Extends a fixture handle for import by tying it to a source show id and holding mapping state:
 * whether it is mapped and which user numbers it maps to. Neither setter raises
 * ImportMappingChanged; callers change the state and then call RaiseImportMappingChanged.
 */
using System;
using System.Collections.Generic;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Acw.Titan.Show;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
	public class ImportFixtureHandle : FixtureHandle, IImportHandle
	{
		private const string handleName = "ImportFixture";

		public new const string XmlNodeName = "importFixtureHandle";

		private bool isMapped;

		/// <summary>
		/// The setter stores the given list itself, so later changes to that list show through this
		/// property.
		/// </summary>
		private List<int> mappedUserNumbers;

		public override string HandleName => "ImportFixture";

		public override string VirtualXmlNodeName => "importFixtureHandle";

		public AcwShowId ShowId { get; set; }

		public bool IsMapped
		{
			get
			{
				return isMapped;
			}
			set
			{
				if (isMapped != value)
				{
					isMapped = value;
				}
			}
		}

		public List<int> MappedUserNumbers
		{
			get
			{
				return mappedUserNumbers;
			}
			set
			{
				mappedUserNumbers = value;
			}
		}

		public event EventHandler ImportMappingChanged;

		public void RaiseImportMappingChanged()
		{
			if (this.ImportMappingChanged != null)
			{
				// Handlers receive null event args.
				this.ImportMappingChanged(this, null);
			}
		}

		protected ImportFixtureHandle()
		{
		}

		public ImportFixtureHandle(string group, int page, int index, int fixtureId, AcwShowId showId)
			: base(group, page, index, fixtureId)
		{
			ShowId = showId;
		}

		/// <summary>
		/// Only ShowId is taken from the source; IsMapped starts false and MappedUserNumbers starts
		/// null.
		/// </summary>
		public ImportFixtureHandle(ImportFixtureHandle handle)
			: base(handle)
		{
			ShowId = handle.ShowId;
		}

		public ImportFixtureHandle(AcwHandle handle, HandleController controller)
			: base(handle, controller)
		{
		}

		protected override string BuildHandlePath()
		{
			return $"{base.BuildHandlePath()}.{"ImportFixture"}";
		}
	}
}
