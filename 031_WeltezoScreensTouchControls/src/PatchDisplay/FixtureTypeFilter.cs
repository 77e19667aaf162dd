namespace Weltezo.Screens.Touch.Controls.PatchDisplay
{
    using Weltezo.Acw.Titan;
    using Weltezo.Screens.Touch.ViewModels;
    using Weltezo.Titan.Controllers;

    /// <summary>
    /// The patch screen's fixture type filter (cf. FixtureTypeFilter for handle views): with a
    /// type id set, fixture and RDM rows of another make or model are hidden; id 0 hides none.
    /// Any other row is hidden.
    /// </summary>
    public class FixtureTypeFilter : IPatchViewFilter
    {
        private readonly FixtureController fixtures;
        private int fixtureTypeId;
        private AcwFixtureModelInformation fixtureModel;

        public FixtureTypeFilter(FixtureController fixtures)
        {
            this.fixtures = fixtures;
        }

        /// <summary>
        /// Changing the id drops the looked-up model, so the next check looks up the new type.
        /// </summary>
        public int FixtureTypeId
        {
            get { return fixtureTypeId; }
            set
            {
                if (value != fixtureTypeId)
                {
                    fixtureTypeId = value;
                    fixtureModel = null;
                }
            }
        }

        public bool IsFiltered(HandleViewModel model)
        {
            string manufacturer;
            string modelName;
            if (model is FixturePatchViewModel fixtureModelRow && fixtureModelRow.Fixture != null)
            {
                manufacturer = fixtureModelRow.Fixture.Manufacturer;
                modelName = fixtureModelRow.Fixture.Model;
            }
            else if (model is RdmFixtureViewModel rdmRow)
            {
                manufacturer = rdmRow.Manufacturer;
                modelName = rdmRow.Model;
            }
            else
            {
                return true;
            }

            if (fixtureTypeId == 0)
            {
                return false;
            }

            if (fixtureModel == null)
            {
                fixtureModel = fixtures?.GetFixtureModel(fixtureTypeId);
            }

            return fixtureModel != null && (fixtureModel.Manufacturer != manufacturer || fixtureModel.Model != modelName);
        }
    }
}
