/*
 * Holds the gateway configuration that is serialized by data contract: a list of per-DMX-port
 * settings and a map of port bridges. Each port's settings keep a reference to an owning DmxPort
 * and forward RDM and output-mode changes to that port's USB DMX device, if one is attached. A
 * separate application settings class stores one user-scoped string, RdmId, behind a single shared
 * instance.
 */
namespace Weltezo.Acn.Gateway.Setting {
    using EndpointMode = global::Acn.Rdm.Packets.Net.EndpointMode;
    using Weltezo.Acw.UsbExpert;
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [DataContract()]
    public class GatewaySettings {
        /// <summary>
        /// Both collections start empty, but their setters accept any assignment, null included, so
        /// callers should not assume they are non-null.
        /// </summary>
        private List<DmxPortSettings> ports = new List<DmxPortSettings>();

        /// <summary>
        /// List of DMX Ports
        /// </summary>
        [DataMember()]
        public List<DmxPortSettings> Ports {
            get {
                return this.ports;
            }
            set {
                this.ports = value;
            }
        }

        /// <summary>
        /// Being a dictionary, it holds at most one bridge type per port id; assigning to an
        /// existing key replaces the earlier bridge.
        /// </summary>
        private Dictionary<int, int> bridges = new Dictionary<int, int>();
        /// <summary>
        /// List of Port bridges
        /// The dictionary key is portId the value is Bridge Type Id
        /// </summary>
        [DataMember()]
        public Dictionary<int, int> Bridges {
            get {
                return this.bridges;
            }
            set {
                this.bridges = value;
            }
        }
    }

    [DataContract()]
    public class DmxPortSettings {
        /// <summary>
        /// Not a data member, so it is not serialized; DataContractSerializer does not run
        /// constructors, so a deserialized instance has a null parent and its setters only store
        /// values.
        /// </summary>
        private DmxPort parent;
        private string label = string.Empty;

        public DmxPortSettings(DmxPort parent) {
            this.parent = parent;
        }

        /// <summary>
        /// Label of the port.
        /// </summary>
        [DataMember()]
        public string Label {
            get {
                return this.label;
            }
            set {
                this.label = value;
            }
        }

        /// <summary>
        /// Label of the port or when label is empty then it returns "Port [letter]"
        /// </summary>
        public string GetLabelOrDefault(int endpointId) {
            if (!string.IsNullOrEmpty(this.Label)) {
                return this.Label;
            }

            // Maps endpoint 1 to 'A' (64+1=65), so endpoint 1 gives "Port A" and endpoint 2 gives
            // "Port B"; Convert.ToChar throws OverflowException when 64+endpointId falls outside 0
            // to 65535.
            return string.Format("Port {0}", Convert.ToChar(64 + endpointId));
        }


        private int panelId;
        [DataMember()]
        public int PanelId {
            get {
                return this.panelId;
            }
            set {
                this.panelId = value;
            }
        }

        private int panelIndex;
        [DataMember()]
        public int PanelIndex {
            get {
                return this.panelIndex;
            }
            set {
                this.panelIndex = value;
            }
        }

        private int portId;
        [DataMember()]
        public int PortId {
            get {
                return this.portId;
            }
            set {
                this.portId = value;
            }
        }

        private int portCount;
        [DataMember()]
        public int PortCount {
            get {
                return this.portCount;
            }
            set {
                this.portCount = value;
            }
        }

        private bool rdmEnabled;
        /// <summary>
        /// Whether RDM is enabled
        /// </summary>
        [DataMember()]
        public bool RdmEnabled {
            get {
                return this.rdmEnabled;
            }
            set {
                // The device is called only on an actual change, so setting the same value twice
                // sends nothing; the field still updates when no device is attached.
                if (this.rdmEnabled != value) {
                    this.rdmEnabled = value;
                    if ((parent != null) && (parent.UsbDmx != null)) {
                        // Addresses the device by PanelId and PortId, so those should be set
                        // before RdmEnabled changes.
                        parent.UsbDmx.EnableRdm(this.PanelId, this.PortId, this.rdmEnabled);
                    }
                }
            }
        }

        private EndpointMode.EndpointModes mode;
        [DataMember()]
        public EndpointMode.EndpointModes Mode {
            get {
                return this.mode;
            }
            set {
                if (this.mode != value) {
                    this.mode = value;
                }

                // Runs on every assignment, even an unchanged one, so re-assigning Output sends
                // the TX pulse again.
                ApplyPortState();
            }
        }

        /// <summary>
        /// Applies the currently configured port state, pulsing TX on
        /// when the port is in output mode.
        /// </summary>
        public void ApplyPortState() {
            // Only Output mode acts here; any other mode, a missing parent or a missing device
            // leaves the hardware untouched.
            if ((parent != null) && (parent.UsbDmx != null) && (this.mode == EndpointMode.EndpointModes.Output)) {
                parent.UsbDmx.SetPortTxOnPulse(this.PanelId, this.PortId, 1.0f);
            }
        }
    }
}
namespace Weltezo.Acn.Gateway.Properties {
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "11.0.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        /// <summary>
        /// ApplicationSettingsBase.Synchronized wraps the one shared instance so its property
        /// access is serialized across threads.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string RdmId {
            get {
                // Defaults to an empty string; new values are kept per user and persist only after
                // Save is called on the instance.
                return ((string)(this["RdmId"]));
            }
            set {
                this["RdmId"] = value;
            }
        }
    }
}
