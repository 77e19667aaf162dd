using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Runtime.InteropServices;

namespace Weltezo.Acw.UsbExpert.Sensor
{
    /// <summary>
    /// This interface defines the communications path endpoints to the application and the
    /// service callback functions that are used to send information back to the service.
    /// </summary>
    [Guid("6EB113CA-07EF-4C1A-8E38-02A727C56BFF")]
    [ComVisible(true)]
    [ServiceContract(Name = "ISensorEvents")]
    public interface ISensorEventsContract
    {
        /// <summary>
        /// One-way call, so the service does not wait for the application and any exception raised
        /// while handling it is not returned to the sender.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void NewSensorLevel(List<SensorLevel> data);
    }

    /// <summary>
    /// This interface defines the communications path endpoints to the service and the
    /// application functions that are used to send information from the application to the 
    /// service functions.
    /// </summary>
    [ServiceContract(Name = "ISensors")]
    public interface ISensorsContract
    {
        /// <summary>
        /// One-way call: the caller gets no result here, and the readings come back later through
        /// ISensorEvents.NewSensorLevel.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void ReadSensorLevel(List<UsbPanelItem> sensors);
    }


    /// <summary>
    /// Members take implicit values from zero in declaration order, so inserting a member shifts
    /// the numbers of every member after it.
    /// </summary>
    public enum SensorType 
    {
        None,
        Light,
        Temperature,
        Speed,
        IO
    }
}
