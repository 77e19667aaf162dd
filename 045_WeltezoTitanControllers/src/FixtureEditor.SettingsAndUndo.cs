using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Xml;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.General.ExceptionHandling;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Titan.Controllers.Editor.Programmer.Fan;
using Weltezo.Titan.Controllers.Editor.Selection;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Undo;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// EditorItem
    /// </summary>
    public partial class FixtureEditor : ProgrammerEditorItem, IUndoController, IDistributedMenuProperties
    {
        #region Menu Properties

        /// <summary>
        /// Gets or sets a value representing the Fixture Editor's rotateZ property.
        /// </summary>
        /// <value>
        /// The rotateZ property.
        /// </value>
        public double RotateZ
        {
            get { return this.rotateZProperty.Value; }
            set { this.rotateZProperty.Value = value; }
        }

        #endregion Menu Properties

        #region IUserSettingsLoadSave Members

        /// <summary>
        /// Gets the name of the user setting's XML node.
        /// </summary>
        public string XmlNodeName
        {
            get { return "fixtureEditor"; }
        }

        /// <summary>
        /// Saves the users settings.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public void SaveUserSettings(XmlWriter writer)
        {
        }

        /// <summary>
        /// Loads the old user settings.
        /// </summary>
        /// <param name="node">The node.</param>
        public void LoadOldUserSettings(XmlNode node)
        {
            // Settings are read from a "fixtureEditor" child node. If it is missing, the fan
            // values keep their current state, but the property-change events below still fire.
            XmlNode fixtureEditor = node.SelectSingleNode(this.XmlNodeName);

            if (fixtureEditor != null)
                {
                    // Curve Id
                    XmlNode curveXml = fixtureEditor.SelectSingleNode("fan/@curve");
                    if (curveXml != null)
                        {
                            // An unknown curve id is ignored, so the currently selected curve
                            // stays in place.
                            FanCurveDefinition curveDef = this.AvailableCurveDefinitions.Find(item => item.Id == curveXml.Value);
                            if (curveDef != null)
                                {
                                    this.SelectedFanCurve = curveDef;
                                }
                        }

                    // Group Options
                    XmlNode groupsXml = fixtureEditor.SelectSingleNode("fan/@groups");
                    if (groupsXml != null)
                        {
                            // Enum.Parse is case-sensitive. It throws ArgumentException for a name
                            // that is not in FanGroupOptions, and it also accepts numeric strings.
                            this.GroupOptions = (FanGroupOptions)Enum.Parse(typeof(FanGroupOptions), groupsXml.Value);
                        }

                    // Segment Count
                    XmlNode segmentsXml = fixtureEditor.SelectSingleNode("fan/@segments");
                    if (segmentsXml != null)
                        {
                            // Int32.Parse throws FormatException on non-numeric text and
                            // OverflowException outside the Int32 range. The count is not
                            // range-checked here.
                            this.SegmentCount = Int32.Parse(segmentsXml.Value);
                        }
                }

            // These fire whether or not any settings were found, so bound menus always re-read the
            // bank and group.
            this.Provider.FirePropertyChangedEvents("Programmer.Editor.Fixtures.SelectedAttributeBank");
            this.Provider.FirePropertyChangedEvents("Programmer.Editor.Fixtures.SelectedAttributeGroup");
        }

        #endregion IUserSettingsLoadSave Members

        #region IMenusProvider Members

        /// <summary>
        /// Gets the action provider of this editor.
        /// </summary>
        /// <returns>
        /// The action provider.
        /// </returns>
        public ActionProvider GetActionProvider()
        {
            return this.Provider;
        }

        #endregion IMenusProvider Members

        /// <summary>
        /// Reset and clear the programmer
        /// </summary>
        public override void Reset()
        {
            // After a reset, Intensity is the selected bank and no further attributes are flagged.
            SelectAttributeBank(AttributeBankNames.Intensity, null, false);
            this.RefreshProperties();
            this.MoreAttributesExist = false;

            // Fanning is made inactive through the disabled-mode curve. The selected curve is
            // reset separately, so choosing a curve and activating it remain distinct.
            this.ActiveFanCurve = this.disabledFanModeFanCurve;
            // Assumes at least one curve definition exists. Indexing an empty list throws.
            this.SelectedFanCurve = this.AvailableCurveDefinitions[0];
            // The cached fan order depends on the curve, so it must be rebuilt after the curve
            // changes.
            this.InvalidateCachedFanOrder();

            // No stashed attribute bank survives a reset.
            this.stashedAttributeBanks.Clear();
        }

        /// <summary>
        /// Perform any functions required after the show load has been completed
        /// Do not close the show at this point
        /// </summary>
        public override void InitialiseShow()
        {
            base.InitialiseShow();

            // Clears every record type and any flash state before the editor-in-use state is
            // recomputed for the loaded show.
            Clear(AcwRecordMask.All, false, false, false, 0f);
            ClearFlash();
            this.UpdateEditorInUse();
            this.Provider.FirePropertyChangedEvents("Programmer.Editor.Fixtures.SelectedAttributeBank");
            this.Provider.FirePropertyChangedEvents("Programmer.Editor.Fixtures.SelectedAttributeGroup");
        }

        public IProgrammer TitanProgrammers
        {
            get
            {
                return this.Programmers.TitanProgrammers;
            }
        }

        public IFixtures TitanFixtures
        {
            get
            {
                return this.Fixtures.TitanFixtures;
            }
        }

        /// <summary>
        /// Gets the cue library from the model
        /// </summary>
        public ICueLibrary CueLibrary
        {
            get
            {
                return this.Playbacks.TitanCueLibrary;
            }
        }

        /// <summary>
        /// Only changes to the playback of the current programmer update the editor. Exceptions are
        /// logged rather than thrown back into the event source.
        /// </summary>
        private void OnPlaybackChanged(object sender, PlaybackEventArgs e)
        {
            try
            {
                if (this.Programmers != null)
                {
                    if (e.PlaybackId == this.Programmers.CurrentProgrammerIds.PlaybackId)
                    {
                        UpdateEditorInUse();
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionManager.LogException(exception);
            }
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><b>true</b> to release both managed and unmanaged resources; <b>false</b> to release only unmanaged resources.</param>
        public override void Dispose(bool disposing)
        {
            // Repeated calls do nothing. A call with disposing false neither clears state nor
            // reaches the base class.
            if (!this.disposed && disposing)
                {
                    try
                        {
                            this.ContextAttribute = null;
                            this.disposed = true;
                        }
                    finally
                        {
                            // Base disposal runs even if clearing ContextAttribute throws.
                            base.Dispose(true);
                        }
                }
        }

        #region IUndoController Members

        /// <summary>
        /// The restore type is ignored. Every restore point captures the selected bank and the
        /// per-bank attribute choices.
        /// </summary>
        public IUndoData CreateRestorePoint(AcwRestoreType type)
        {
            return new FixtureEditorUndoData(this);
        }

        public void Undo(IUndoData restorePointData)
        {
            // Data from another controller is skipped, but attribute groups and the bank are still
            // refreshed.
            FixtureEditorUndoData fixtureEditorRestoreData = restorePointData as FixtureEditorUndoData;

            if (fixtureEditorRestoreData != null)
                {
                    fixtureEditorRestoreData.Restore(this);
                }

            this.RefreshAttributeGroups();
            this.UpdateAttributeBank();
        }

        /// <summary>
        /// Redo applies the stored snapshot exactly as Undo does. The snapshot holds the state to
        /// move to.
        /// </summary>
        public void Redo(IUndoData restorePointData)
        {
            ((IUndoController)this).Undo(restorePointData);
        }

        #endregion IUndoController Members

        #region FixtureEditorUndoData

        /// <summary>
        /// Class used to store a fixture editors context which can be restored later.
        /// </summary>
        private class FixtureEditorUndoData : IUndoData
        {

            /// <summary>
            /// Only the selected bank and the selected attribute per bank are restored. Values and
            /// fan settings are not part of the snapshot.
            /// </summary>
            AttributeBankNames SelectedAttributeBank { get; set; }

            Dictionary<AttributeBankNames, string> SelectedAttributeWithinGroup { get; set; }

            /// <summary>
            /// Initializes a new instance of the <see cref="FixtureEditorUndoData"/> class.
            /// </summary>
            /// <param name="fixtureEditor">
            /// The fixture editor.
            /// </param>
            public FixtureEditorUndoData(FixtureEditor fixtureEditor)
            {
                this.SelectedAttributeBank = fixtureEditor.SelectedAttributeBank;
                // Copied so that later changes to the editor's map do not alter this snapshot.
                this.SelectedAttributeWithinGroup = new Dictionary<AttributeBankNames, string>(fixtureEditor.SelectedAttributeWithinGroup);
            }

            /// <summary>
            /// Restores the saved undo data to the context's data.
            /// </summary>
            /// <param name="fixtureEditor">
            /// The fixture editor.
            /// </param>
            public void Restore(FixtureEditor fixtureEditor)
            {
                fixtureEditor.SelectedAttributeBank = this.SelectedAttributeBank;

                fixtureEditor.SelectedAttributeWithinGroup = this.SelectedAttributeWithinGroup;
            }
        }
        #endregion FixtureEditorUndoData

        #region Delegate Declarations

        public delegate void FixtureControlLimitHandler(
            List<int> fixtures,
            int control,
            float value,
            bool upper);

        /// <summary>
        /// Delegate for handling the double call
        /// </summary>
        public delegate void WheelMoveHandler(int index, float value, double timeDelta);

        /// <summary>
        /// Handles multiple calls to set values with strings.
        /// </summary>
        public delegate void AttribStringStringHandler(AttributeBankNames groupValue, string stringValue1, string stringValue2);

        /// <summary>
        /// Handles multiple calls to test items.
        /// </summary>
        private delegate bool TestIntHandler(int index);

        /// <summary>
        /// Method handler for setting fixture controls
        /// </summary>
        public delegate void ControlValueSetHandler(
            IFixtureAttribute control,
            int functionId,
            float value,
            bool programmer);

        /// <summary>
        /// Method handler for setting fixture controls (using control ID, not IFixAttribute object)
        /// </summary>
        public delegate void ControlIdValueSetHandler(
            int controlId,
            int functionId,
            float value,
            bool programmer);

        /// <summary>
        /// Increment the overall 0 - 100% attributes (used by wheels!)
        /// </summary>
        private delegate void IncrementAttributeHandler(
            float value,
            double timeDelta,
            bool shiftEnabled);

        /// <summary>
        /// Increment the overall 0 - 100% attributes by ID (used by wheels!)
        /// </summary>
        private delegate void IncrementAttributeIdHandler(
            int controlId,
            float value,
            double timeDelta,
            bool shiftEnabled);

        /// <summary>
        /// Get menu items for matched attributes
        /// </summary>
        public delegate List<MenuItem> MenuItemsBolleanHandler(bool boolValue);

        /// <summary>
        /// Register for attribute bank changes
        /// </summary>
        private delegate void AttributeListHandler(
            List<IFixtureAttribute> attributes);

        /// <summary>
        /// Handle changes to Boolean attributes in a show file
        /// </summary>
        public delegate void FixtureControlPropertyHandler(
            List<int> fixtures,
            int control,
            bool value);
        #endregion Delegate Declarations
    }

    /// <summary>
    /// Base for programmer editors that share one fixture selection editor. The selection editor is
    /// fixed at construction.
    /// </summary>
    public abstract class ProgrammerEditorItem : EditorItem
    {
        private readonly ContextFixtureSelectionEditor selection;

        public ProgrammerEditorItem(FixtureController fixtures, ContextFixtureSelectionEditor selection)
               : base(fixtures)
        {
            this.selection = selection;
        }

        public ContextFixtureSelectionEditor Selection
        {
            get
            {
                return this.selection;
            }
        }
    }
}
