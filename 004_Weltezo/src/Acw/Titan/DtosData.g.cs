using System;
using System.Runtime.Serialization;
using System.Runtime.Versioning;
using System.Security.Permissions;
using System.ServiceModel;
using System.Xml.Serialization;

namespace Weltezo.Acw.Titan {
    [System.Runtime.Serialization.DataContractAttribute()]
    public class AcwExchangeMappingValues : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private Weltezo.Acw.Titan.AcwPaletteIdPair UsePaletteIdField;
        
        private AcwExchangeControlLevel SourceLevelField;

        private Weltezo.Acw.Titan.AcwControlSource SourceField;
        
        private Weltezo.Acw.Titan.AcwPlaybackType PlaybackTypeField;
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public Weltezo.Acw.Titan.AcwPaletteIdPair UsePaletteId {
            get {
                return this.UsePaletteIdField;
            }
            set {
                this.UsePaletteIdField = value;
            }
        }

        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public Weltezo.Acw.Titan.AcwControlSource Source {
            get {
                return this.SourceField;
            }
            set {
                this.SourceField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public Weltezo.Acw.Titan.AcwPlaybackType PlaybackType {
            get {
                return this.PlaybackTypeField;
            }
            set {
                this.PlaybackTypeField = value;
            }
        }
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public AcwExchangeControlLevel SourceLevel {
            get {
                return this.SourceLevelField;
            }
            set {
                this.SourceLevelField = value;
            }
        }
        
        public int ControlId {
            get {
                return this.SourceLevel.ControlId;
            }
        }
    }

    [System.Runtime.Serialization.DataContractAttribute()]
    public class AcwSharedPaletteFixtureTypeInformation : object {
        
        private bool FixtureInProgrammerField;
        
        private bool HasControlInProgrammerField;
        
        private int DummyIdField;
        
        private int FixtureIdField;
        
        private Weltezo.Acw.Titan.AcwRecordMask ControlMaskField;
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int DummyId {
            get {
                return this.DummyIdField;
            }
            set {
                if ((this.DummyIdField.Equals(value) != true)) {
                    this.DummyIdField = value;
                }
            }
        }

        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int FixtureId {
            get {
                return this.FixtureIdField;
            }
            set {
                if ((this.FixtureIdField.Equals(value) != true)) {
                    this.FixtureIdField = value;
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public bool HasControlInProgrammer {
            get {
                return this.HasControlInProgrammerField;
            }
            set {
                if ((this.HasControlInProgrammerField.Equals(value) != true)) {
                    this.HasControlInProgrammerField = value;
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public bool FixtureInProgrammer {
            get {
                return this.FixtureInProgrammerField;
            }
            set {
                if ((this.FixtureInProgrammerField.Equals(value) != true)) {
                    this.FixtureInProgrammerField = value;
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public Weltezo.Acw.Titan.AcwRecordMask ControlMask {
            get {
                return this.ControlMaskField;
            }
            set {
                if ((this.ControlMaskField.Equals(value) != true)) {
                    this.ControlMaskField = value;
                }
            }
        }
    }

    [System.Runtime.Serialization.DataContractAttribute()]
    public class DfeSinkInformation : object {
    }
}
