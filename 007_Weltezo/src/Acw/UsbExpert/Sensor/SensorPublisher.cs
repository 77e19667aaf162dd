/*
 * COM interfaces and data for requesting sensor readings from a service over a named pipe and
 * receiving levels back as events. Sensors forwards ReadSensorLevel to ConnectedChannel and
 * returns nothing. Readings reach this class only through the WCF callback, which is routed into
 * the COM sink method and raised as NewSensorLevel.
 */
namespace Weltezo.Acw.UsbExpert.Sensor
{
    using Weltezo.Acw.UsbExpert;
    using Weltezo.Acw.UsbExpert.Sensor;
    using Weltezo.Acw.UsbExpert.Contracts;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using System.ServiceModel;
    using System.Runtime.Serialization;

    /// <summary>
    /// One sensor reading: its type, a numeric level and a byte array of arguments, with panel and
    /// item ids from the base class.
    /// </summary>
    [DataContract]
    public class SensorLevel : UsbPanelItem
    {
        [DataMember]
        public SensorType SensorType { get; set; }
        [DataMember]
        public double Level { get; set; }
        [DataMember]
        public byte[] Arguments { get; set; }
    }

    #region COM Interop Interface
    [ComVisible(true)]
    [Guid("83804BC3-0B19-45b1-9E13-4EA7C0BCD2DB")]
    public interface ISensors
	{
        /// <summary>
        /// Takes the sensors to read as panel items; nothing is returned.
        /// </summary>
        void ReadSensorLevel(List<UsbPanelItem> sensors);
        event PanelItemsEventHandler<SensorLevel> NewSensorLevel;
    }
    #endregion

    #region COM Interop Event Sink
    [ComVisible(true)]
    [Guid("019FE06D-2EB7-443D-BE84-A14827E9BE34")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISensorEvents
    {
        [PreserveSig]
        void NewSensorLevel(List<SensorLevel> data);
    }
    #endregion

    /// <summary>
    /// Description: COM Sensors Interface.
    /// </summary>
    #region COM Interop Class
    [ComVisible(true)]
    [Guid("019FE06D-2EB7-443D-BE84-A14827E9BE34")]
    [ClassInterface(ClassInterfaceType.None)]
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class Sensors : AcwSubscriberBase<ISensorPublisher>, ISensors, ISensorEvents, ISensorEventsContract
    {
        public Sensors()
            : base(new EndpointAddress("net.pipe://localhost/UsbExpert/Sensors"))
        {
        }

        #region ISensors Members

        /// <summary>
        /// Dropped silently when no channel is connected.
        /// </summary>
        public void ReadSensorLevel(List<UsbPanelItem> sensors)
        {
            if (ConnectedChannel != null)
                ConnectedChannel.ReadSensorLevel(sensors);
        }

        #endregion

        #region ISensorEvents Members

        public event PanelItemsEventHandler<SensorLevel> NewSensorLevel;

        /// <summary>
        /// Raises the event with the whole batch in one call, on the callback thread.
        /// </summary>
        void ISensorEvents.NewSensorLevel(List<SensorLevel> data)
        {
            if (NewSensorLevel != null)
                NewSensorLevel(data);
        }

        // The service calls back through the WCF contract; the COM sink raises the event.
        void ISensorEventsContract.NewSensorLevel(List<SensorLevel> data)
        {
            ((ISensorEvents)this).NewSensorLevel(data);
        }
        #endregion
    }
    #endregion
}
