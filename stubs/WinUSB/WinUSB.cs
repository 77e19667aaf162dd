// Stand-in for the suite's WinUSB device layer (Weltezo.WinUSB, Weltezo.WinUSB.Framework), which is not in the
// repository. Written from 032 (MidiUSBDevice, MidiUSBManager): the device, pipe and manager types that USB
// device plug-ins derive from. DeviceManagement is a plain stand-in for Windows device notifications: it
// accepts the registration, and no device arrives or leaves on this machine.
using System;
using System.Collections.Generic;

namespace Weltezo.WinUSB
{
    public enum UsbStatusCodes
    {
        Success,
    }

    public enum USBD_PIPE_TYPE
    {
        UsbdPipeTypeBulk,
    }

    public enum USBD_PIPE_DIRECTION
    {
        OutOrIn,
    }

    /// <summary>Data read from a pipe: status, the bytes, how many of them count, and when they came.</summary>
    public delegate void NewDataHandler(IUsbPipe pipe, UsbStatusCodes status, byte[] data, uint length, TimeSpan timestamp);

    public class PipeStatusEventArgs : EventArgs
    {
    }

    public interface IUsbPipe
    {
        ushort EndpointId { get; }
        int PipeMaxPacketSize { get; }
        int PipeInterval { get; }
        USBD_PIPE_DIRECTION PipeDirection { get; }
        USBD_PIPE_TYPE PipeType { get; }
        uint BufferSize { get; set; }
        TimeSpan TransferTimeout { get; set; }
        event NewDataHandler NewData;
        event EventHandler<PipeStatusEventArgs> PipeStatusChanged;
        void AbortPipe();
        uint Read(byte[] buffer, uint offset, uint count);
        void ResetPipe();
        void StartTransfer();
        void StopTransfer();
        void Write(byte[] buffer, uint offset, uint count);
        bool IsBulkPipe();
        bool IsControlPipe();
        bool IsInterruptPipe();
        bool IsInUse();
        bool IsIsochronousPipe();
        bool IsPipeDirectionIn();
        bool IsPipeDirectionInOut();
        bool IsPipeDirectionOut();
    }

    /// <summary>One USB device interface and its pipes.</summary>
    public abstract class UsbDevice : IDisposable
    {
        public abstract ushort VendorId { get; }
        public abstract ushort ProductId { get; }
        public abstract ushort InterfaceNumber { get; }
        public abstract string Description { get; }
        public abstract int RevisionNumber { get; }
        public abstract IEnumerable<IUsbPipe> Pipes { get; }
        public abstract void Open();
        public abstract void Close();
        public abstract bool Reset();
        public abstract bool Suspend();

        public virtual void Dispose()
        {
            Close();
        }
    }
}

namespace Weltezo.WinUSB.Framework
{
    /// <summary>The system's name for an attached device interface.</summary>
    public struct UsbDevicePath
    {
    }

    public class DeviceChangeEventArgs : EventArgs
    {
        public DeviceChangeEventArgs(UsbDevicePath path, bool isAttach)
        {
            Path = path;
            IsAttach = isAttach;
        }

        public UsbDevicePath Path { get; }
        public bool IsAttach { get; }
        public UsbDevice UsbDevice { get; set; }
    }

    /// <summary>Finds the devices of some product IDs and reports them as they attach and detach.</summary>
    public abstract class UsbDeviceManager : IDisposable
    {
        public event EventHandler<DeviceChangeEventArgs> DeviceAttached;
        public event EventHandler<DeviceChangeEventArgs> DeviceDetached;
        public event UnhandledExceptionEventHandler UnhandledException;

        public abstract void Start(IEnumerable<int> listenPids);
        public abstract void Stop();
        public abstract void Dispose();

        protected void RaiseDeviceAttached(DeviceChangeEventArgs e) { DeviceAttached?.Invoke(this, e); }

        protected void RaiseDeviceDetached(DeviceChangeEventArgs e) { DeviceDetached?.Invoke(this, e); }

        protected void RaiseUnhandledException(Exception e) { UnhandledException?.Invoke(this, new UnhandledExceptionEventArgs(e, false)); }
    }

    /// <summary>
    /// Stand-in for Windows device-interface notifications (no device arrives or leaves here).
    /// </summary>
    public class DeviceManagement : IDisposable
    {
        public static event EventHandler<DeviceChangeEventArgs> DeviceAttached;
        public static event EventHandler<DeviceChangeEventArgs> DeviceRemoved;

        public bool RegisterForDeviceNotifications(Guid interfaceClass)
        {
            return interfaceClass != Guid.Empty;
        }

        public void Dispose()
        {
        }
    }
}
