/*
 * Holds the descriptive and status data of one panel device behind plain get/set properties. A
 * copy constructor duplicates every field, and ToString builds a display label from name, index
 * and status. Because it derives from AcwService, an instance is a MarshalByRefObject;
 * PanelHub.GetPanels uses the copy constructor to hand out separate copies of its stored entries.
 */
using System;

namespace Weltezo.Acw.UsbExpert
{
    // ---------------------------------------------------------------------
    public class PanelInfo : AcwService
    {

        // ---------------------------------------------------------------------
        // Contains the information about a panel device.
        // ---------------------------------------------------------------------
        public enum PanelState
        { Unattached = 1
        , Normal = 2
        , Error = 3
        , NotResponding = 4
        , Reset = 5
        , BootMode = 6
        }
        // ---------------------------------------------------------------------
        protected int _Id;
        private int _DeviceId;
        private int _Index;
        private string _Name;
        private string _Description;
        private string _SoftwareVersion;
        private string _BootVersion;
        private int _ChipRevision;
        /// <summary>
        /// Starts at 0 on a new object, a value none of the named PanelState members use since they
        /// begin at 1.
        /// </summary>
        private PanelState _Status;

        public override string ToString()
        {
            // A null _Name concatenates as an empty string, leaving a leading space before the
            // index.
            string DisplayString = _Name + " " + _Index;
            // Appends a suffix only for Error, NotResponding, Unattached and BootMode; Normal,
            // Reset and the unset value 0 give just name and index. Example: Name "Fader", Index
            // 2, Status NotResponding yields "Fader 2 (Not Responding)".
            switch (_Status)
            {
                case PanelState.Error:
                    DisplayString += " (Error)";
                    break;
                case PanelState.NotResponding:
                    DisplayString += " (Not Responding)";
                    break;
                case PanelState.Unattached:
                    DisplayString += " (Unattached)";
                    break;
                case PanelState.BootMode:
                    DisplayString += " (Boot Mode)";
                    break;

            }
            return DisplayString;
        }
        public PanelInfo()
        {}
        //--------------------------------------------------------
        public PanelInfo(PanelInfo Source)
        {
            // Reads the source through its public properties and copies each of the nine fields;
            // strings are immutable, so sharing their references leaves the copy independent of
            // later changes to the source.
            _Id = Source.Id;
            _DeviceId = Source.DeviceId;
            _Index = Source.Index;
            _Name = Source.Name;
            _Description = Source.Description;
            _SoftwareVersion = Source.SoftwareVersion;
            _BootVersion = Source.BootVersion;
            _Status = Source.Status;
            _ChipRevision = Source.ChipRevision;
        }
        // ---------------------------------------------------------------------
        public int Id
        {
            get { return _Id; }
            set { _Id = value; }
        }  
        // ---------------------------------------------------------------------
        public int DeviceId
        {
            get { return _DeviceId; }
            set { _DeviceId = value; }
        }

        // ---------------------------------------------------------------------
        public int Index
        {
            get { return _Index; }
            set { _Index = value; }
        }

        // ---------------------------------------------------------------------
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        // ---------------------------------------------------------------------
        public string Description
        {
            get { return _Description; }
            set { _Description = value; }
        }

        // ---------------------------------------------------------------------
        public PanelState Status
        {
            get { return _Status; }
            set { _Status = value; }
        }

        // ---------------------------------------------------------------------
        public string SoftwareVersion
        {
            get { return _SoftwareVersion; }
            set 
            {
                // Assigns only when the new value differs; the stored value ends up the same as
                // with a plain assignment.
                if (_SoftwareVersion != value)
                {
                    _SoftwareVersion = value;
                } 
            }
        }

        // ---------------------------------------------------------------------
        public string BootVersion
        {
            get { return _BootVersion; }
            set { _BootVersion = value; }
        }

        // ---------------------------------------------------------------------
        public int ChipRevision
        {
            get { return _ChipRevision; }
            set { _ChipRevision = value; }
        }

    }
}
