using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Weltezo.Acw.UsbExpert.Ups {
    /// <summary>
    /// Has no parameterless constructor; the DataContractSerializer builds objects without running
    /// a constructor, so field initializers such as batteryStatus are skipped on deserialize.
    /// </summary>
    [DataContract]
    public class UpsBatteryInformation : UsbPanelItem {
        public UpsBatteryInformation( int panelId )
            : base( panelId, 0 ) { }

        /// <summary>
        /// Not a DataMember itself; it travels through Model_SerializeAsInt.
        /// </summary>
        public UPSModels Model { get; set; }

        [Browsable(false)]
        [DataMember(Name = "Model")]
        public int Model_SerializeAsInt {
            // Sent as an int but cut to a byte both ways, so only model values 0 to 255 survive
            // the round trip.
            get { return (byte)Model; }
            set { Model = (UPSModels)(byte)value; }
        }

        private UpsBatteryState batteryStatus = UpsBatteryState.None;

        /// <summary>
        /// The state of battery. Normal or discharging
        /// </summary>
        [DataMember]
        public UpsBatteryState BatteryStatus {
            get { return batteryStatus; }
            set { batteryStatus = value; }
        }


        private float batteryLevel;

        /// <summary>
        /// The level of battery charge between 0.0f and 1.0f.
        /// </summary>
        [DataMember]
        public float BatteryLevel {
            get { return batteryLevel; }
            set { batteryLevel = value; }
        }

        private int batteryTime;

        /// <summary>
        /// This Minutes format is deprecated.
        /// Support is provided in case running against later versions of the serializer.
        /// </summary>
        [Obsolete( "This has been replaced by TimeSpan version." )]
        [DataMember( Name = "BatteryTime" )]
        public int BatteryTimeAsMinutes {
            // Whole minutes; BatteryTime shares this field, so both always agree.
            get { return batteryTime; }
            set { batteryTime = value; }
        }

        /// <summary>
        /// The remaining time on battery in TimeSpan
        /// </summary>
        [DataMember( Name = "BatteryTimeV2" )]
        public TimeSpan BatteryTime {
            // Stored as minutes, so seconds are lost: 90 seconds is truncated to 1 minute, and
            // negative values truncate toward zero.
            get { return TimeSpan.FromMinutes( batteryTime ); }
            // A TimeSpan over about 2^31 minutes overflows the int cast.
            set { batteryTime = (int) value.TotalMinutes; }
        }


        private float dischargeRate;

        /// <summary>
        /// The battery drain rate between 0.0f (no power) and 1.0f (max power).
        /// </summary>
        [DataMember]
        public float DischargeRate {
            get { return dischargeRate; }
            set { dischargeRate = value; }
        }

        private float warningLevel;

        /// <summary>
        /// The warning level
        /// </summary>
        [DataMember]
        public float WarningLevel {
            get { return warningLevel; }
            set { warningLevel = value; }
        }

        private float criticalLevel;

        /// <summary>
        /// The critical level
        /// </summary>
        [DataMember]
        public float CriticalLevel {
            get { return criticalLevel; }
            set { criticalLevel = value; }
        }

        private float voltage;

        /// <summary>
        /// The battery voltage
        /// </summary>
        [DataMember]
        public float Voltage {
            get { return voltage; }
            set { voltage = value; }
        }

        private float current;

        /// <summary>
        /// The battery current
        /// </summary>
        [DataMember]
        public float Current {
            get { return current; }
            set { current = value; }
        }

        private float powerUsage;

        /// <summary>
        /// The battery power usage
        /// </summary>
        [DataMember]
        public float PowerUsage {
            get { return powerUsage; }
            set { powerUsage = value; }
        }

        private DateTime currentTime;

        /// <summary>
        /// The time now
        /// </summary>
        [DataMember]
        public DateTime CurrentTime {
            get { return currentTime; }
            set { currentTime = value; }
        }

        private DateTime powerOffTime;

        /// <summary>
        /// The time the unit was last powered off
        /// </summary>
        [DataMember]
        public DateTime PowerOffTime {
            get { return powerOffTime; }
            set { powerOffTime = value; }
        }

        private DateTime powerOnTime;

        /// <summary>
        /// The time the unit was last powered on
        /// </summary>
        [DataMember]
        public DateTime PowerOnTime {
            get { return powerOnTime; }
            set { powerOnTime = value; }
        }

        /// <summary>
        /// The expiration date of the battery or zero.
        /// </summary>
        [DataMember]
        public DateTime BatteryExpiryDate { get; set; }

        /// <summary>
        /// The battery capacity in watt hours
        /// </summary>
        [DataMember]
        public float BatteryCapacity { get; set; }

        /// <summary>
        /// The Ambient Temperature
        /// </summary>
        [DataMember]
        public float AmbientTemperature { get; set; }

        /// <summary>
        /// Battery One Temperature
        /// </summary>
        [DataMember]
        public float Battery1Temperature { get; set; }

        /// <summary>
        /// Battery Two Temperature
        /// </summary>
        [DataMember]
        public float Battery2Temperature { get; set; }

        /// <summary>
        /// The Stanby Voltage (VSb)
        /// </summary>
        [DataMember]
        public float VSb { get; set; }

        /// <summary>
        /// The 3.3 Volt Rail
        /// </summary>
        [DataMember]
        public float Rail3V3 { get; set; }

        /// <summary>
        /// 5.1 Volt Rail 1
        /// </summary>
        [DataMember]
        public float Rail5V1 { get; set; }

        /// <summary>
        /// 12.1 Volt Rail 1
        /// </summary>
        [DataMember]
        public float Rail12V1 { get; set; }

        /// <summary>
        /// 5.1 Volt Rail 2
        /// </summary>
        [DataMember]
        public float Rail5V2 { get; set; }

        /// <summary>
        /// 12.1V Rail 2
        /// </summary>
        [DataMember]
        public float Rail12V2 { get; set; }

        /// <summary>
        /// The PSU Voltage
        /// </summary>
        [DataMember]
        public float PSUVoltage { get; set; }

        /// <summary>
        /// The PSU Current
        /// </summary>
        [DataMember]
        public float PSUCurrent { get; set; }

        /// <summary>
        /// The PSU Power
        /// </summary>
        [DataMember]
        public float PSUPower { get; set; }

        /// <summary>
        /// The PSU Temperture
        /// </summary>
        [DataMember]
        public float PSUTemperature { get; set; }

        /// <summary>
        /// The rail status
        /// </summary>
        public UPSRailStatus RailStatus { get; set; }

        [Browsable(false)]
        [DataMember(Name = "RailStatus")]
        public int RailStatus_SerializeAsInt {
            // Cut to 16 bits both ways, so flags above bit 15 are lost.
            get { return (UInt16)RailStatus; }
            set { RailStatus = (UPSRailStatus)(UInt16)value; }
        }

        /// <summary>
        /// The current fan1 rpm value
        /// </summary>
        [DataMember]
        public int Fan1RPM { get; set; }

        /// <summary>
        /// The current fan2 rpm value
        /// </summary>
        [DataMember]
        public int Fan2RPM { get; set; }
    }
}
