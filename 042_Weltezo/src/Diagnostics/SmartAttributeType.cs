/*
 * Gives names to the id byte of a SMART attribute record, so a raw byte from drive data can be
 * cast straight to this type. A byte with no matching member still casts, and becomes a value with
 * no name.
 */
namespace Weltezo.Diagnostics
{
    /// <summary>
    /// The id byte of a SMART attribute record. 0 marks an empty record and 255 the end of the list.
    /// </summary>
    internal enum SmartAttributeType : byte
    {
        Nulll = 0x00,
        ReadErrorRate = 0x01,
        ThroughputPerformance = 0x02,
        SpinUpTime = 0x03,
        StartStopCount = 0x04,
        ReallocatedSectorsCount = 0x05,
        /// <summary>
        /// 0x06 has no member and reads as an unnamed value.
        /// </summary>
        SeekErrorRate = 0x07,
        SeekTimePerformance = 0x08,
        PowerOnHours = 0x09,
        SpinRetryCount = 0x0A,
        CalibrationRetryCount = 0x0B,
        PowerCycleCount = 0x0C,
        EndToEndError = 0xB8,
        ReportedUncorrectableErrors = 0xBB,
        CommandTimeout = 0xBC,
        HighFlyWrites = 0xBD,
        AirflowTemperature = 0xBE,
        GSenseErrorRate = 0xBF,
        PowerOffRetractCount = 0xC0,
        LoadCycleCount = 0xC1,
        Temperature = 0xC2,
        HardwareECCRecovered = 0xC3,
        ReallocationEventCount = 0xC4,
        CurrentPendingSectorCount = 0xC5,
        UncorrectableSectorCount = 0xC6,
        UltraDMACRCErrorCount = 0xC7,
        MultiZoneErrorRate = 0xC8,
        FreeFallProtection = 0xFE,
        Unknown = 0xFF
    }
}
