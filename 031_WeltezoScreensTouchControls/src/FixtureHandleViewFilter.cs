/*
 * Decides which fixture handles, and for the universe case which patch rows, a view hides; each
 * filter's IsFiltered returns true to hide, and the extension method inverts it for callers that
 * select what to keep. Every filter hides a null handle. The cells filter hides handles whose
 * fixture info has a nonzero SuperId. The two fixture-type filters compare manufacturer and model
 * against the model looked up for FixtureTypeId, one through the fixture controller and one
 * through the show importer. The universe filter compares DMX addresses against DmxLine.
 */
using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Screens.Touch.Controls
{
	public static class FixtureHandleViewFilterExtensions
	{
		public static bool IsNotFiltered(this IFixtureHandleViewFilter filter, FixtureHandle handle)
		{
			return !filter.IsFiltered(handle);
		}
	}

	public class FixtureHandleViewCellsFilter : IFixtureHandleViewFilter
	{
		public bool IsFiltered(FixtureHandle handle)
		{
			return (handle == null || handle.Info.FixtureInfo.SuperId != 0);
		}
	}

	internal class FixtureTypeFilter : IFixtureHandleViewFilter
	{

		private readonly FixtureController Fixtures;
		private int fixtureTypeId;
		private AcwFixtureModelInformation fixtureModel;

		public FixtureTypeFilter(FixtureController fixtures)
		{
			this.Fixtures = fixtures;
		}

		public int FixtureTypeId 
		{
			get { return this.fixtureTypeId; }
			set
			{
				// Clearing the model when the id changes makes the getter look the model up again
				// for the new id; setting the same id keeps it.
				if (value != this.fixtureTypeId)
				{
					this.fixtureTypeId = value;
					this.fixtureModel = null;
				}
			}
		}

		protected AcwFixtureModelInformation FixtureModel
		{
			get
			{
				// With id 0 no lookup happens and the field, still null, is returned, so
				// IsFiltered then passes every non-null handle.
				if (this.FixtureTypeId != 0 && this.fixtureModel == null)
				{
					return Fixtures.GetFixtureModel(this.FixtureTypeId);
				}

				return this.fixtureModel;
			}
		}

		public bool IsFiltered(FixtureHandle handle)
		{
			// A handle is shown only when no model is set, or when both its Manufacturer and its
			// Model equal the model's.
			return (handle == null || (this.FixtureModel != null &&
				(this.FixtureModel.Manufacturer != handle.Info.Manufacturer
				|| this.FixtureModel.Model != handle.Info.Model)));
		}
	}

	internal class ImportFixtureTypeFilter : IFixtureHandleViewFilter
	{

		private readonly ShowImportController ShowImporter;
		private int fixtureTypeId;
		private AcwFixtureModelInformation fixtureModel;

		public ImportFixtureTypeFilter(ShowImportController showImporter)
		{
			this.ShowImporter = showImporter;
		}

		public int FixtureTypeId 
		{
			get { return this.fixtureTypeId; }
			set
			{
				if (value != this.fixtureTypeId)
				{
					this.fixtureTypeId = value;
					this.fixtureModel = null;
				}
			}
		}

		protected AcwFixtureModelInformation FixtureModel
		{
			get
			{
				// Same lookup rule as FixtureTypeFilter, resolved through the show importer
				// instead of the fixture controller.
				if (this.FixtureTypeId != 0 && this.fixtureModel == null)
				{
					return ShowImporter.GetFixtureModel(this.FixtureTypeId);
				}

				return this.fixtureModel;
			}
		}

		public bool IsFiltered(FixtureHandle handle)
		{
			return (handle == null || (this.FixtureModel != null &&
				(this.FixtureModel.Manufacturer != handle.Info.Manufacturer
				|| this.FixtureModel.Model != handle.Info.Model)));
		}
	}

	internal class UniverseFilter : IFixtureHandleViewFilter, IPatchViewFilter
	{
		private int dmxLine;

		public int DmxLine
		{
			get { return this.dmxLine; }
			set
			{
				if (this.dmxLine != value)
				{
					this.dmxLine = value;
				}
			}
		}

		public bool IsFiltered(FixtureHandle handle)
		{
			return handle == null || IsFiltered(handle.Info.FixtureInfo.DmxAddress);
		}

		/// <summary>
		/// The patch view's rows, by the address the row shows (its own address for an RDM device),
		/// under the same rule.
		/// </summary>
		public bool IsFiltered(Weltezo.Screens.Touch.ViewModels.HandleViewModel model)
		{
			return IsFiltered(model is Weltezo.Screens.Touch.ViewModels.FixtureGenericPatchViewModel row ? row.DmxAddress : (model as RdmFixtureViewModel)?.DmxAddress);
		}

		private bool IsFiltered(Weltezo.Acw.DmxAssignment address)
		{
			// A row is shown when DmxLine is -1 and the address has a negative absolute address,
			// or when the absolute address is zero or more and its Universe equals DmxLine. For
			// example, DmxLine 2 shows an address in universe 2 and hides one in universe 3 or one
			// with a negative absolute address.
			return address == null
				|| (!(address.AbsoluteAddress() < 0 && this.DmxLine == -1)
					&& !(address.AbsoluteAddress() >= 0 && address.Universe == this.DmxLine));
		}
	}
}
