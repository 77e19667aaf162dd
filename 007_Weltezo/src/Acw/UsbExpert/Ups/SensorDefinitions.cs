using System;

namespace Weltezo.Acw.UsbExpert.Ups
{
  /// <summary>
  /// This enumerator defines the module power rails reported by the device.
  /// </summary>
  [Flags]
  public enum UPSRailStatus : ushort
  {
    /// <summary>
    /// None set.
    /// </summary>
    None                  = 0x0000,

    /// <summary>
    /// The 24V power supply is good.
    /// </summary>
    PSU24VPowerGood       = 0x0001,

    /// <summary>
    ///   0 on DC powered unit and 1 on AC or dual powered unit.
    /// </summary>
    ACInPowerGood         = 0x0002,

    /// <summary>
    /// The shell hub is powered.
    /// </summary>
    ShellHubPowerGood     = 0x0004,

    /// <summary>
    /// The LCD hub is powered.
    /// </summary>
    LcdHubPowerGood       = 0x0008,

    /// <summary>
    /// The ethernet switch is powered.
    /// </summary>
    EthernetSwitchPowerGood = 0x0010,

    /// <summary>
    /// Power supply to the motherboard is good.
    /// </summary>
    MotherboardPowerGood  = 0x0020,

    /// <summary>
    /// Status of the power button, 1 is pressed 0 is not pressed.
    /// </summary>
    OnOffButton           = 0x0040,      
  }


  /// <summary>
  /// This enumeration defines the supported internal models.
  /// </summary>
  public enum UPSModels : byte
  {
    /// <summary>
    ///  Internal firmare model is not defined.
    /// </summary>
    Unknown = 0x00,

    /// <summary>
    /// Uninterruptable DC ups.
    /// </summary>
    DC_UPS = 0xAA,

    /// <summary>
    /// Universal UPS 24VDC output.
    /// </summary>
    UPS24 = 0xAB,
  }

  /// <summary>
  /// The members have explicit values, so they can be reordered without their numbers changing.
  /// </summary>
  public enum UpsBatteryState
  {
    /// <summary>
    /// -1 sits below the values starting at zero, so it can mean no state without colliding with
    /// Reset.
    /// </summary>
    None = -1,
    Reset = 0,
    Fault = 1,
    NoLoad = 2,
    Charging = 3,
    Ok = 4,
    Low = 5,
    Critical = 6,
    OnBattery = 7,
    Warning = 8,
    Degraded = 9,
    Discharging = 10,
    Unknown = 11,
  }
}
