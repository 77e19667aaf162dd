/*
 * View model for one Titan network node, built on TitanNetDeviceViewModel. SyncData stores the
 * node information and refreshes the event log summary. OnInfoUpdated derives the DMX port layout
 * from the hardware type, and reads the slot count, surface count, NDI preview flag and claim
 * state from NodeInfo. Setting SlotCount re-syncs the ProcessingSlots collection, UpdateSlots
 * fills those slots with line information, and UpdatePhysicalOutputs keeps PhysicalPorts matched
 * to the physical output nodes. Most setters raise PropertyChanged only when the value actually
 * changes.
 */
using Weltezo.Acw.Titan;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Info;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Weltezo.Screens.Touch.Controls
{
    public class TitanNetNodeViewModel : TitanNetDeviceViewModel
    {
        /// <summary>
        /// Rebuilds the summary only when the first log id or the entry count changes. The summary
        /// is cleared when the node has an empty log list.
        /// </summary>
        internal void SyncData(AcwDfeNodeInformation info, EventLogController loggingController)
        {
            Info = info;
            if (info != null && info.LogEntries != null && loggingController != null)
            {
                // Takes a snapshot of the ids. The key joins the first id and the count as text,
                // so ids 17, 20 and 31 give "173". The Select is lazy, so GetLogEntry is called
                // only if SetEventLogSummary finds the key has changed.
                var ids = info.LogEntries.ToArray();
                if (ids.Length > 0)
                {
                    SetEventLogSummary(ids[0].ToString() + ids.Length.ToString(),
                        ids.Select(id => loggingController.GetLogEntry(id)));
                }
                else
                {
                    EventLogSummary = String.Empty;
                    // Clearing the key makes the next non-empty list rebuild the summary even if
                    // its key matches the one shown before.
                    currentDisplayLogKey = null;
                }
            }
            else
            {
                // With no info, entries or controller, the summary is emptied but the cached key
                // is kept.
                EventLogSummary = String.Empty;
            }
        }

        public AcwDfeNodeInformation NodeInfo 
        { 
            // Null when Info holds an object that is not an AcwDfeNodeInformation.
            get => Info as AcwDfeNodeInformation; 
            set => Info = value; 
        }

        protected override void OnInfoUpdated()
        {
            base.OnInfoUpdated();

            if (NodeInfo != null)
            {
                bool foundMatch = false;
                // The first recognised name in the hardware type list decides the layout and ends
                // the loop; names that match no case are skipped.
                foreach (var name in ActionParameter.SplitStringList(HardwareType, false))
                {
                    switch (name)
                    {
                        case "Titan Server":
                        case "Titan Processing Node":
                        case "Showsafe":
                            DmxPortsOrientation = Orientation.Vertical;
                            PortsWrap = 2;
                            PortsOrderReverse = true;
                            foundMatch = true;
                            break;
                        case "Titan Tiger Touch":
                            DmxPortsOrientation = Orientation.Horizontal;
                            PortsWrap = 2;
                            PortsOrderReverse = false;
                            foundMatch = true;
                            break;
                    }
                    if (foundMatch) break;
                }

                // With no recognised name, the ports are laid out horizontally, four per row, in
                // normal order.
                if (!foundMatch)
                {
                    DmxPortsOrientation = Orientation.Horizontal;
                    PortsWrap = 4;
                    PortsOrderReverse = false;
                }

                // A media engine counts its media outputs as slots and also reports surfaces and
                // NDI previews; other nodes leave SurfaceCount and AutoNDIPreviews at their
                // previous values.
                if (NodeInfo.ConsoleType == (int)AcwDeskType.TitanMediaEngine)
                {
                    SlotCount = NodeInfo.MediaOutputCount;
                    SurfaceCount = NodeInfo.SurfaceCount;
                    AutoNDIPreviews = NodeInfo.AutoNdiPreviews;
                }
                else
                {
                    // Setting SlotCount here also re-syncs ProcessingSlots through its setter when
                    // the count changes.
                    SlotCount = NodeInfo.ProcessingSlots;
                }
                IsClaimed = NodeInfo.IsClaimed;
            }
        }

        private Point connectionPoint;
        public Point ConnectionPoint
        {
            get => connectionPoint;

            set
            {
                if (connectionPoint != value)
                {
                    connectionPoint = value;
                    OnPropertyChanged(nameof(ConnectionPoint));
                }
            }
        }

        /// <summary>
        /// Starts at 0.5 until it is set.
        /// </summary>
        private double connectionOffset = 0.5;
        public double ConnectionOffset
        {
            get => connectionOffset;
            set
            {
                if (connectionOffset != value)
                {
                    connectionOffset = value;
                    OnPropertyChanged(nameof(ConnectionOffset));
                }
            }
        }

        private Orientation dmxPortsOrientation;
        public Orientation DmxPortsOrientation
        {
            get => dmxPortsOrientation;
            set
            {
                if (dmxPortsOrientation != value)
                {
                    dmxPortsOrientation = value;
                    OnPropertyChanged(nameof(DmxPortsOrientation));
                }
            }
        }

        private bool portOrderReverse;
        public bool PortsOrderReverse
        {
            get => portOrderReverse;
            set
            {
                if (portOrderReverse != value)
                {
                    portOrderReverse = value;
                    OnPropertyChanged(nameof(PortsOrderReverse));
                }
            }
        }

        private int numberOfPortsPerRow;
        public int PortsWrap
        {
            get => numberOfPortsPerRow;
            set
            {
                if (numberOfPortsPerRow != value)
                {
                    numberOfPortsPerRow = value;
                    OnPropertyChanged(nameof(PortsWrap));
                }
            }
        }

        private ObservableCollection<PhysicalDmxPortViewModel> physicalPorts = new ObservableCollection<PhysicalDmxPortViewModel>();
        public ObservableCollection<PhysicalDmxPortViewModel> PhysicalPorts
        {
            get { return physicalPorts; }
            set
            {
                if (physicalPorts != value)
                {
                    physicalPorts = value;
                    OnPropertyChanged(nameof(PhysicalPorts));
                }
            }
        }

        internal void UpdatePhysicalOutputs(IEnumerable<DmxNodeInformation> availableNodes)
        {
            // Keeps only physical output nodes, ordered by their PhysicalPort property value, so
            // the ports appear in port order.
            var outputs = availableNodes
                .Where(n => n.Type == DmxNodeTypes.PhyiscalOut)
                .OrderBy(n => n.GetPropertyById(DmxNodeProperties.PhysicalPort).Value)
                .ToList();

            // SyncModels pairs each output with a model in PhysicalPorts, and the callback
            // refreshes that model's label and line.
            PhysicalPorts.SyncModels(outputs, (nodeInfo, model) =>
            {
                var labelProp = nodeInfo.Properties
                    .Where(prop => prop.PropertyId == DmxNodeProperties.PhysicalLabel)
                    .FirstOrDefault();

                // The PhysicalLabel property takes precedence over the node name when it is
                // present.
                if (labelProp != null)
                {
                    model.Label = labelProp.Value.ToString();
                }
                else
                {
                    model.Label = nodeInfo.Name;
                }

                // Line is null for an output that is not connected, so a disconnected port shows
                // no DMX line.
                model.Line = nodeInfo.IsConnected() ? (int?)nodeInfo.DmxLine : null;
            });
        }

        private ObservableCollection<Dmx.ProcessSlotViewModel> processingSlots = new ObservableCollection<Dmx.ProcessSlotViewModel>();
        public ObservableCollection<Dmx.ProcessSlotViewModel> ProcessingSlots
        {
            get { return processingSlots; }
            set
            {
                if (processingSlots != value)
                {
                    processingSlots = value;
                    OnPropertyChanged(nameof(ProcessingSlots));
                }
            }
        }

        private int slotCount;
        public int SlotCount
        {
            get => slotCount;
            set
            {
                if (slotCount != value)
                {
                    slotCount = value;
                    // Enumerable.Repeat yields the same object value times, and only the length
                    // matters because the callback reads nothing. A negative value makes Repeat
                    // throw ArgumentOutOfRangeException after the field has already been changed.
                    ProcessingSlots.SyncModels(Enumerable.Repeat(new object(), value), (info, model) =>
                    {
                        // Nothing to do but we need the sync to work.
                    });
                    OnPropertyChanged(nameof(SlotCount));
                }
            }
        }

        private int slotsUsed;
        public int SlotsUsed
        {
            get => slotsUsed;
            set
            {
                if (slotsUsed != value)
                {
                    slotsUsed = value;
                    OnPropertyChanged(nameof(SlotsUsed));
                }
            }
        }

        /// <summary>
        /// Backs IsProcessLoadOk and starts true, before any UpdateSlots call.
        /// </summary>
        private bool utilisationError = true;
        public bool IsProcessLoadOk
        {
            get => utilisationError;
            set
            {
                if (utilisationError != value)
                {
                    utilisationError = value;
                    OnPropertyChanged(nameof(IsProcessLoadOk));
                }
            }
        }

        private float loadFactor;
        public float LoadFactor
        {
            get => loadFactor;
            set
            {
                if (loadFactor != value)
                {
                    loadFactor = value;
                    OnPropertyChanged(nameof(LoadFactor));
                }
            }
        }

        private int surfaceCount;
        public int SurfaceCount
        {
            get => surfaceCount;
            set
            {
                if (surfaceCount != value)
                {
                    surfaceCount = value;
                    OnPropertyChanged(nameof(SurfaceCount));
                }
            }
        }

        private bool autoNDIPreviews;
        public bool AutoNDIPreviews
        {
            get => autoNDIPreviews;
            protected set
            {
                if (autoNDIPreviews != value)
                {
                    autoNDIPreviews = value;
                    // A new reported value also resets the displayed value, and through it raises
                    // the toggle-enabled notification; no notification is raised for
                    // AutoNDIPreviews itself.
                    AutoNDIPreviewsDisplay = value;
                }
            }
        }

        private bool autoNDIPreviewsDisplay;
        public bool AutoNDIPreviewsDisplay
        {
            get => autoNDIPreviewsDisplay;
            set
            {
                if (autoNDIPreviewsDisplay != value)
                {
                    autoNDIPreviewsDisplay = value;
                    OnPropertyChanged(nameof(AutoNDIPreviewsDisplay));
                }
                // Raised on every set, even when the value is unchanged, so the toggle state is
                // read again whenever the display value is written.
                OnPropertyChanged(nameof(AutoNDIPreviewsToggleEnabled));
            }
        }

        public bool AutoNDIPreviewsToggleEnabled
        { 
            // Enabled only for a claimed node whose displayed value matches the reported one, and
            // disabled while the two differ.
            get => IsClaimed && AutoNDIPreviewsDisplay == AutoNDIPreviews;
        }

        private bool isClaimed;
        public bool IsClaimed
        {
            get => isClaimed;
            set
            {
                if (isClaimed != value)
                {
                    isClaimed = value;
                    OnPropertyChanged(nameof(IsClaimed));
                    OnPropertyChanged(nameof(AutoNDIPreviewsToggleEnabled));
                }
            }
        }

        internal void UpdateSlots(IEnumerable<AcwLineInformation> lineInfo)
        {
            // i counts every line, even lines beyond the slot collection; only lines that have a
            // slot set its info and add to totalUsage.
            int i = 0;
            var totalUsage = 0.0f;
            if (lineInfo != null)
            {
                foreach (var line in lineInfo)
                {
                    if (i < ProcessingSlots.Count)
                    {
                        ProcessingSlots[i].SetLineInfo(line);
                        totalUsage += line.Utilisation;
                    }
                    ++i;
                }
            }

            // Example: four slots and two lines with utilisation 0.5 and 0.25 give SlotsUsed 2,
            // IsProcessLoadOk true and LoadFactor 0.75 / 4 = 0.1875; six lines on four slots make
            // IsProcessLoadOk false.
            SlotsUsed = i;
            IsProcessLoadOk = SlotsUsed <= SlotCount;
            // Guards the division, so a node with no slots gets a load factor of zero rather than
            // infinity or NaN.
            if (SlotCount <= 0)
            {
                LoadFactor = 0.0f;
            }
            else
            {
                LoadFactor = totalUsage / SlotCount;
            }

            // Slots past the last line are cleared so they do not keep stale line data.
            while (i < ProcessingSlots.Count)
                ProcessingSlots[i++].ClearLine();
        }

        private string currentDisplayLogKey;
        private string eventLogSummary;
        public void SetEventLogSummary(string logKey, IEnumerable<EventLogEntryStateInfo> logEntries)
        {
            // An unchanged key skips the rebuild entirely, so logEntries is not enumerated.
            if (currentDisplayLogKey != logKey)
            {
                // Skips null entries and entries without a LogEntry, groups the rest by severity
                // in ascending order, and formats each group as its count then its severity, e.g.
                // "2 Warning, 1 Error" when Warning sorts before Error. A null logEntries throws
                // here.
                var distinctTypes = logEntries.Where(l => l != null && l.LogEntry != null).GroupBy(l => l.LogEntry.Severity)
                    .OrderBy(g => g.Key)
                    .Select(g =>
                    {
                        return $"{g.Count()} {g.Key}";
                    });

                // The key is stored only after the summary is built, so if enumerating the entries
                // throws, the next call tries again.
                EventLogSummary = string.Join(", ", distinctTypes.ToArray());
                currentDisplayLogKey = logKey;
            }
        }

        public string EventLogSummary
        {
            get => eventLogSummary;

            set
            {
                if (eventLogSummary != value)
                {
                    eventLogSummary = value;
                    OnPropertyChanged(nameof(EventLogSummary));
                }
            }
        }
    }
}
