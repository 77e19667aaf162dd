/*
 * COM interfaces and data for reading and changing panel options as strings through a service on a
 * named pipe. Options forwards GetOption and SetOption to ConnectedChannel, returning null or
 * doing nothing while disconnected. Change notices arrive through the WCF callback contract. They
 * are routed into the COM event-sink method and raised as the OptionChanged event, with a list of
 * OptionData values in one call.
 */
namespace Weltezo.Acw.UsbExpert.Option
{
    using Weltezo.Acw.UsbExpert;
    using Weltezo.Acw.UsbExpert.Option;
    using Weltezo.Acw.UsbExpert.Contracts;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using Microsoft.Win32;
    using System.ServiceModel;
    using System.Runtime.Serialization;

    /// <summary>
    /// One option and its value as text, plus panel and item ids from the base class.
    /// </summary>
    [DataContract]
    [ComVisible(true)]
    [Guid("C014D68B-599B-4921-B2EF-BA6012F3369A")]
    public class OptionData : UsbPanelItem
    {
        [DataMember]
        public PanelOptions Option { get; set; }
        [DataMember]
        public string Value { get; set; }
    }

    #region COM Interop Interface
    /// <summary>
    /// COM-facing contract implemented by Options; option values are passed as strings whatever
    /// their meaning.
    /// </summary>
    [ComVisible(true)]
    [Guid("39D6FAF3-E31B-4dd9-9D0F-B39D53DEAF48")]
    public interface IOptions
    {
        string GetOption(int panelId, int itemId, PanelRoles role, PanelOptions optionId);
        void SetOption(int panelId, int itemId, PanelRoles role, PanelOptions optionId, string value);
        event PanelItemsEventHandler<OptionData> OptionChanged;
    }
    #endregion

    #region COM Interop Event Sink
    /// <summary>
    /// Event-sink interface on IUnknown. PreserveSig keeps the method signature as declared instead
    /// of mapping it to an HRESULT return.
    /// </summary>
    [ComVisible(true)]
    [Guid("6B015BE8-79B9-40F5-B294-083497382E5D")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IOptionEvents
    {
        [PreserveSig]
        void OptionChanged(List<OptionData> data);
    }
    #endregion
    /// <summary>
    /// Description: COM Options Interface.
    /// </summary>
    #region COM Interop Class
    [ComVisible(true)]
    [Guid("47C1AD2C-9728-4049-8BE8-33735CB010A6")]
    [ClassInterface(ClassInterfaceType.None)]
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class Options : AcwSubscriberBase<IOptionsPublisher>, IOptions, IOptionEvents, IOptionEventsContract
    {
        public Options()
            : base(new EndpointAddress("net.pipe://localhost/UsbExpert/Options"))
        {
        }

        #region IOptions Members
        /// <summary>
        /// Returns null while disconnected, so callers cannot rely on getting a string back.
        /// </summary>
        public string GetOption(int panelId, int itemId, PanelRoles role, PanelOptions optionId)
        {
            if (ConnectedChannel != null)
                return ConnectedChannel.GetOption(panelId, itemId, role, optionId);
            return null;
        }

        public void SetOption(int panelId, int itemId, PanelRoles role, PanelOptions optionId, string value)
        {
            if (ConnectedChannel != null)
                ConnectedChannel.SetOption(panelId, itemId, role, optionId, value);
        }

        public event PanelItemsEventHandler<OptionData> OptionChanged;

        /// <summary>
        /// Raises OptionChanged on the callback thread; handlers are not marshalled to a UI thread.
        /// </summary>
        void IOptionEvents.OptionChanged(List<OptionData> data)
        {
            if (OptionChanged != null)
                OptionChanged(data);
        }

        // The service calls back through the WCF contract; the COM sink raises the event.
        void IOptionEventsContract.OptionChanged(List<OptionData> data)
        {
            ((IOptionEvents)this).OptionChanged(data);
        }


        #endregion
    }
    #endregion
}
