/*
 * Tracks MIDI ports as MidiUSBDevice objects and reports their arrival and removal through the
 * UsbDeviceManager events. Start registers for device notifications under the driver GUID, routes
 * both attach and remove notifications to one handler, and runs a first scan. Each notification
 * queues a full rescan on a worker queue. The rescan compares the current port names with the
 * device list under a lock, then raises detach events before attach events once the lock is
 * released. Stop disposes the manager, unhooking the handlers and disposing every tracked device.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Weltezo.General.Utilities;
using Weltezo.WinUSB;
using Weltezo.WinUSB.Framework;
using Sanford.Multimedia.Midi;

namespace Weltezo.MidiUSB
{
    public class MidiUSBManager : UsbDeviceManager
    {
        /// <summary>
        /// Guid.Empty means no driver was given, and Start then throws.
        /// </summary>
        private Guid driverGuid = Guid.Empty;
        private DeviceManagement usbDeviceManager = new DeviceManagement();
        private List<MidiUSBDevice> devices = new List<MidiUSBDevice>();
        private InvokeQueue deviceChangedWorker = new InvokeQueue();

        public MidiUSBManager(Guid driverId)
        {
            driverGuid = driverId;
            // Exceptions thrown inside queued rescans come back through the manager's own
            // unhandled-exception event.
            deviceChangedWorker.UnhandledException += DeviceChangedWorker_UnhandledException;
        }

        private void DeviceChangedWorker_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            RaiseUnhandledException((Exception)e.ExceptionObject);
        }

        private MidiUSBDevice CreateMidiDevice(string midiDeviceName, int midiIndex)
        {
            return new MidiUSBDevice(midiDeviceName, midiIndex);
        }

        #region UsbDeviceManager Members

        public override void Start(IEnumerable<int> listenPids)
        {
            if (driverGuid == Guid.Empty)
                throw new InvalidOperationException("The specified drive GUID is empty.");

            // If registration returns false, no handlers are hooked and no scan runs, and no error
            // is raised.
            if (usbDeviceManager.RegisterForDeviceNotifications(driverGuid))
            {
                DeviceManagement.DeviceAttached += new EventHandler<DeviceChangeEventArgs>(DeviceChangeEventHandler);
                DeviceManagement.DeviceRemoved += new EventHandler<DeviceChangeEventArgs>(DeviceChangeEventHandler);

                UpdateAttachedDevices();
            }
        }

        private void UpdateAttachedDevices()
        {
            Thread.Sleep(100);

            var events = new List<DeviceChangeEventArgs>();

            lock (devices)
            {
                HashSet<string> midiDevicesToCreate = new HashSet<string>();

                // Starts by assuming every tracked device is gone; each name that is still present
                // takes its matching devices off this list.
                var midiDevicesToRemove = new List<MidiUSBDevice>(devices);
                try
                {
                    // Collects every input port name, plus output names only where the technology
                    // is MOD_MIDIPORT; the set merges a name seen on both sides into one device.
                    var attachedDeviceNames = new HashSet<string>();
                    for (int i = 0; i < InputDevice.DeviceCount; i++)
                    {
                        MidiInCaps inCaps = InputDevice.GetDeviceCapabilities(i);
                        attachedDeviceNames.Add(inCaps.name);
                    }

                    for (int i = 0; i < OutputDevice.DeviceCount; i++)
                    {
                        MidiOutCaps outCaps = OutputDevice.GetDeviceCapabilities(i);
                        if (outCaps.technology == MidiUSBDefinitions.MOD_MIDIPORT)
                            attachedDeviceNames.Add(outCaps.name);
                    }

                    foreach (var deviceName in attachedDeviceNames)
                    {
                        // Matches on Description, which returns the device's MidiDeviceId, that
                        // is, the port name it was built with.
                        var deviceForName = from item in devices where item.Description == deviceName select item;
                        if (!deviceForName.Any())
                            midiDevicesToCreate.Add(deviceName);
                        foreach (var found in deviceForName)
                        {
                            midiDevicesToRemove.Remove(found);
                        }
                    }
                }
                catch (OutputDeviceException)
                {
                }

                foreach (var deviceToRemove in midiDevicesToRemove)
                {
                    devices.Remove(deviceToRemove);
                    // The event carries the removed device object and leaves the path at its
                    // default value.
                    events.Add(new DeviceChangeEventArgs(default(UsbDevicePath), isAttach: false) { UsbDevice = deviceToRemove });
                }

                foreach (var missingDeviceName in midiDevicesToCreate)
                {
                    // The next index is one past the highest in use, so gaps are not filled: with
                    // indices 0 and 2 the new device gets 3, and an empty list gives 0. Each
                    // device added in this loop raises the maximum for the next one.
                    var nextMidiIndex = devices.Count == 0 ? 0 : devices.Max(midiDevice => midiDevice.MidiIndex) + 1;
                    MidiUSBDevice newDevice = new MidiUSBDevice(missingDeviceName, nextMidiIndex);
                    devices.Add(newDevice);
                    events.Add(new DeviceChangeEventArgs(default(UsbDevicePath), isAttach: true) { UsbDevice = newDevice });
                }

            }
            // Events are raised after the lock is released, so handlers run without holding the
            // device list; every detach is raised before any attach.
            try
            {
                foreach (var item in events.Where(item => !item.IsAttach))
                {
                    RaiseDeviceDetached(item);
                }
                foreach (var item in events.Where(item => item.IsAttach))
                {
                    RaiseDeviceAttached(item);
                }
            }
            catch (Exception e)
            {
                // If a handler throws, the remaining events from this scan are not raised.
                RaiseUnhandledException(e);
            }
        }

        public override void Stop()
        {
            Dispose();
        }

        #endregion

        private void DeviceChangeEventHandler(object sender, DeviceChangeEventArgs e)
        {
            try
            {
                // Attach and removal notifications alike queue the same full rescan under the
                // fixed key 1, instead of acting on the device in the notification.
                deviceChangedWorker.UniqueInvoke(1, new Action(UpdateAttachedDevices));
            }
            catch (Exception ex)
            {
                RaiseUnhandledException(ex);
            }
        }

        public override void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The notification events are static, so the handlers are removed explicitly;
                // otherwise they would keep calling into this manager.
                DeviceManagement.DeviceAttached -= DeviceChangeEventHandler;
                DeviceManagement.DeviceRemoved -= DeviceChangeEventHandler;
                usbDeviceManager.Dispose();
                foreach (var device in devices)
                {
                    try
                    {
                        device.Dispose();
                    }
                    catch (Exception e)
                    {
                        // A failure to dispose one device is reported, and the loop goes on to
                        // dispose the rest.
                        RaiseUnhandledException(e);
                    }
                }
            }
        }
    }
}
