/*
 * View models for the destination side of a function exchange. A destination function keeps one
 * range model per incoming function mapping, and each range model turns its mapping into display
 * text. That text uses the display format of the parent function, so every range model depends on
 * its Parent being set.
 */
using Weltezo.Acw.Titan;
using Weltezo.General.WpfControlLibrary;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using System.Windows;

namespace Weltezo.Screens.Touch.Controls
{
    public class ExchangeDestinationFunctionViewModel
        : ExchangeFunctionViewModel
    {
        ObservableCollection<ExchangeFunctionRangeViewModel> ranges = new ObservableCollection<ExchangeFunctionRangeViewModel>();

        public ObservableCollection<ExchangeFunctionRangeViewModel> Ranges
        {
            get
            {
                return this.ranges;
            }
            set
            {
                if (this.ranges != value)
                {
                    this.ranges = value;
                    OnPropertyChanged("Ranges");
                }
            }
        }

        internal void AddIncomingMappings(IEnumerable<AcwFunctionMappingBase> functionMaps)
        {
            // SyncModels brings Ranges in line with functionMaps and runs this setter on each
            // model. Parent must be assigned before Info, because the Info setter formats at once
            // and dereferences Parent.
            this.Ranges.SyncModels<AcwFunctionMappingBase, ExchangeFunctionRangeViewModel>(functionMaps, (functionMap, model) =>
                {
                    model.Parent = this;
                    model.Info = functionMap;
                });
        }
    }

    public class ExchangeFunctionRangeViewModel
        : ViewModelBase
    {
        AcwFunctionMappingBase info = null;
        string rangeString;
        Point connectionPoint;

        public AcwFunctionMappingBase Info
        {
            get
            {
                return this.info;
            }
            set
            {
                // Assigning the same mapping again skips reformatting; a new mapping rebuilds
                // RangeDisplay, which raises its own change.
                if (this.info != value)
                {
                    this.info = value;
                    OnInfoUpdated();
                }
            }
        }

        public string RangeDisplay
        {
            get
            {
                return this.rangeString;
            }
            set
            {
                if (this.rangeString != value)
                {
                    this.rangeString = value;
                    OnPropertyChanged("RangeDisplay");
                }
            }
        }

        public Point ConnectionPoint
        {
            get
            {
                return this.connectionPoint;
            }
            set
            {
                if (this.connectionPoint != value)
                {
                    this.connectionPoint = value;
                    OnPropertyChanged("ConnectionPoint");
                }
            }
        }

        private void OnInfoUpdated()
        {
            if (this.Info != null)
            {
                string format = GetDisplayFormat(this.Parent.FunctionInfo);
                // A specific-range mapping shows one value after an at sign, a plain mapping shows
                // a min : max pair, and any other mapping type shows Fixed.
                if (this.Info is AcwSpecificRangeFunctionMapping specificMap)
                {
                    RangeDisplay = "@" + Titan.Controllers.CFormatString.SPrintfUltraLight(format, specificMap.DestRange);
                }
                else if (this.Info is AcwFunctionMapping functionMap)
                {
                    RangeDisplay = $"{Titan.Controllers.CFormatString.SPrintfUltraLight(format, functionMap.DestRangeMin)} : {Titan.Controllers.CFormatString.SPrintfUltraLight(format, functionMap.DestRangeMax)}";
                }
                else
                {
                    RangeDisplay = "Fixed";
                }
            }
            else
            {
                // A cleared mapping shows empty text rather than Fixed.
                RangeDisplay = string.Empty;
            }
        }

        internal static string GetDisplayFormat(FixtureControlFunctionInformation function)
        {
            var format = function.DisplayFormat;
            // The first replace cuts everything before the first conversion down to a single %; a
            // %% pair counts as literal text and is skipped over. The second replace drops the
            // digit from a %.Nf precision. For example, "Pan %.2f deg" becomes "%.2f deg" and then
            // "%.f deg".
            return Regex.Replace(Regex.Replace(format, "^([^%]|%%)*%", "%"), @"%\.[0-9]f", @"%.f");
        }

        public ExchangeDestinationFunctionViewModel Parent { get; set; }
    }
}
