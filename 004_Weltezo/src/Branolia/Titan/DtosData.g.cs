using System;
using System.Runtime.Serialization;
using System.Runtime.Versioning;
using System.Security.Permissions;
using System.ServiceModel;
using System.Xml.Serialization;

namespace Weltezo.Branolia.Titan {
    [System.Runtime.Serialization.DataContractAttribute()]
    public class BranoliaExchangeMappingValues : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private Weltezo.Branolia.Titan.BranoliaPaletteIdPair UsePaletteIdField;
        
        private BranoliaExchangeControlLevel SourceLevelField;

        private Weltezo.Branolia.Titan.BranoliaControlSource SourceField;
        
        private Weltezo.Branolia.Titan.BranoliaPlaybackType PlaybackTypeField;
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public Weltezo.Branolia.Titan.BranoliaPaletteIdPair UsePaletteId {
            get {
                return this.UsePaletteIdField;
            }
            set {
                this.UsePaletteIdField = value;
            }
        }

        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public Weltezo.Branolia.Titan.BranoliaControlSource Source {
            get {
                return this.SourceField;
            }
            set {
                this.SourceField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public Weltezo.Branolia.Titan.BranoliaPlaybackType PlaybackType {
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
        public BranoliaExchangeControlLevel SourceLevel {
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
    public class BranoliaSharedPaletteFixtureTypeInformation : object {
        
        private bool FixtureInProgrammerField;
        
        private bool HasControlInProgrammerField;
        
        private int DummyIdField;
        
        private int FixtureIdField;
        
        private Weltezo.Branolia.Titan.BranoliaRecordMask ControlMaskField;
        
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
        public Weltezo.Branolia.Titan.BranoliaRecordMask ControlMask {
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
