/*
 * Part of PatchView that builds the attribute-behaviour columns of the curves grid, refreshes the
 * behaviour cells, and declares nested enums, delegates, comparers and a handle/address struct
 * used elsewhere in the class. Column building gathers the controls of every filtered fixture and
 * removes the attribute columns it added before. It then creates one column per control id,
 * grouped in mask-entry order, and appends them after the grid's own columns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.RDM;
using Weltezo.General.Utilities;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus.Providers;
using Weltezo.Personality;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Wpf;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using DataGrid = System.Windows.Controls.DataGrid;

namespace Weltezo.Screens.Touch.Controls
{
    public partial class PatchView : SkinableScreenControl, IPatchViewFilter
    {
        #region Curves

        /// <summary>
        /// The grid is found lazily inside the presenter once a template exists. If it is still not
        /// found, nothing is rebuilt.
        /// </summary>
        private void UpdateCurvesGridColumns()
        {
            if (Template != null && CurvesDataGrid == null)
            {
                CurvesDataGrid = CurvesPresenter.GetVisualChild<QuickerDataGrid>();
            }

            if (CurvesDataGrid != null)
            {
                var fixtureInfos = new List<IControlStateInfo>();

                foreach (var cellViewModel in FilteredFixtures)
                {
                    fixtureInfos.AddRange(cellViewModel.Fixture.Controls);
                }
                
                // Only columns this method added earlier, tracked in attributeColumns, are
                // removed; the grid's own columns stay.
                foreach (var extraColumn in attributeColumns)
                {
                    CurvesDataGrid.Columns.Remove(extraColumn);
                }

                attributeColumns.Clear();

                // The outer loop over mask entries fixes column order by group. Within a group,
                // controls are deduplicated by control id.
                foreach (var group in AcwRecordMaskExtensions.AllMaskEntries)
                {
                    foreach (var fixtureInfo in fixtureInfos.Distinct(item => item.ControlInfo.Id).Where(item => item.ControlInfo.Group == group))
                    {
                        var column = new CurvesDataGridTextColumn();
                        // Once the old attribute columns are removed, the first remaining column
                        // serves as the style template; with an empty grid the styles stay null.
                        var modelView = CurvesDataGrid.Columns.Count > 0 ? CurvesDataGrid.Columns[0] : null;
                        column.Header = fixtureInfo.ControlInfo.Name;
                        column.CellStyle = modelView?.CellStyle;
                        column.ControlId = fixtureInfo.ControlInfo.Id;

                        // Every column binds the same FixtureInfo and passes its control id as
                        // converter parameter, so the shared converter picks that control's
                        // behaviour.
                        column.Binding = new Binding("FixtureInfo") { Converter = behaviourCellConverter, ConverterParameter = fixtureInfo.ControlInfo.Id };
                        column.HeaderStyle = modelView?.HeaderStyle;

                        column.CellStyle = CurvesDataGrid.CellStyle;
                        column.ElementStyle = (modelView as DataGridTextColumn)?.ElementStyle;

                        SetDisplayColumn(column, Columns.AttributeBehaviour);
                        attributeColumns.Add(column);
                    }
                }

                // New columns are added only after all are built, so they land together at the end
                // in group order.
                foreach (var extraColumn in attributeColumns)
                {
                    CurvesDataGrid.Columns.Add(extraColumn);
                }
            }
        }

        #endregion

        /// <summary>
        /// Asks each filtered fixture row to refresh its info so the behaviour cells re-evaluate; a
        /// null list does nothing.
        /// </summary>
        protected void RefreshBehaviourCells()
        {
            if (FilteredFixtures != null)
            {
                foreach (var patchViewModel in FilteredFixtures)
                {
                    patchViewModel.RefreshFixtureInfo();
                }
            }
        }
        
        /// <summary>
        /// Identifies patch grid columns; None is 0, so it is the default value.
        /// </summary>
        public enum Columns
        {
            None = 0,
            UserNumber,
            Legend,
            DmxAddress,
            PanInvert,
            PanOffset,
            TiltInvert,
            TiltOffset,
            PanTiltSwapped,
            Frozen,
            OpenView,
            FixtureName,
            FixtureMode,
            Location,
            DmxMode,
            Capture,
            Notes,
            AttributeBehaviour,
            Required,
        }

        public delegate void FunctionMappingHandler(AcwFunctionMappingBase value);

        public delegate void UserMappingHandler(List<AcwUserMappingBase> mappings);

        public delegate void WheelMoveHandler(int index, float value, double timeDelta);

        private enum SelectionSource
        {
            Unknown,
            Touch,
            Handles,
            UsageBar,
            Cursor,
            ColumnChange,
            Recall,
            FixtureChange
        }

        /// <summary>
        /// This nested five-argument Action shadows the System Action of the same arity inside
        /// PatchView.
        /// </summary>
        private delegate void Action<in T1, in T2, in T3, in T4, in T5>(T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5);

        /// <summary>
        /// Two cells are equal when they hold the same column and the same item, compared with ==.
        /// The hash XORs both hashes, which is consistent with that rule.
        /// </summary>
        private class DataGridCellInfoComparer : IEqualityComparer<DataGridCellInfo>
        {
            public static DataGridCellInfoComparer Instance = new DataGridCellInfoComparer();

            public bool Equals(DataGridCellInfo x, DataGridCellInfo y)
            {
                return x.Column == y.Column && x.Item == y.Item;
            }

            public int GetHashCode(DataGridCellInfo obj)
            {
                return obj.Column.GetHashCode() ^ obj.Item.GetHashCode();
            }
        }

        /// <summary>
        /// Pairs a fixture handle with its DMX assignment and a flag for an extra dimmer.
        /// </summary>
        private struct HandleAddressPair
        {
            public FixtureHandle Handle;
            public DmxAssignment Address;
            public bool ExtraDimmer;

            public HandleAddressPair(FixtureHandle handle, DmxAssignment address, bool extraDimmer)
            {
                Handle = handle;
                Address = address;
                ExtraDimmer = extraDimmer;
            }
        }

        /// <summary>
        /// Orders controls by their smallest DMX offset. A null control sorts first, then a null
        /// offset list, then an empty one. For example, offsets {3, 1} against {2} compare 1 with 2
        /// and give -1.
        /// </summary>
        private class ControlDmxOffsetComparer : IComparer<AcwExchangeControlInformation>
        {
            public static int Compare(AcwExchangeControlInformation x, AcwExchangeControlInformation y)
            {
                if (x == null && y == null)
                {
                    return 0;
                }

                if (x == null)
                {
                    return -1;
                }

                if (y == null)
                {
                    return 1;
                }

                if (x.DmxOffset == null && y.DmxOffset == null)
                {
                    return 0;
                }

                if (x.DmxOffset == null)
                {
                    return -1;
                }

                if (y.DmxOffset == null)
                {
                    return 1;
                }

                if (x.DmxOffset.Count == 0 && y.DmxOffset.Count == 0)
                {
                    return 0;
                }

                if (x.DmxOffset.Count == 0)
                {
                    return -1;
                }

                if (y.DmxOffset.Count == 0)
                {
                    return 1;
                }

                var xMin = x.DmxOffset.Min();
                var yMin = y.DmxOffset.Min();

                return xMin.CompareTo(yMin);
            }

            #region Implementation of IComparer<in AcwExchangeControlInformation>

            /// <summary>
            /// The interface member forwards to the static Compare, so callers can use either form.
            /// </summary>
            int IComparer<AcwExchangeControlInformation>.Compare(AcwExchangeControlInformation x, AcwExchangeControlInformation y)
            {
                return Compare(x, y);
            }

            #endregion
        }
    }
}
