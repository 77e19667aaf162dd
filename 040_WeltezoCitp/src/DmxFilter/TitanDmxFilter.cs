/*
 * Turns raw DMX levels into fixture control values on the Titan session. Both setters find the
 * controls that own channels in an address range through GetControlsInDmxBlock. That method reads
 * a cache mapping each DMX address to its control and refills it from the session on a miss. Each
 * control's value is built from its channel bytes, most significant first, stored as its live
 * level and sent as the current value for a single fixture. Cache entries are removed only by
 * ClearCache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.General.ExceptionHandling;

namespace Weltezo.Citp.DmxFilter
{
  /// <summary>
  /// Binds a fixture control to its fixture and base address; one instance is shared by every DMX
  /// address of that control, so hash sets of slots drop duplicates by reference.
  /// </summary>
  public class ControlSlot
  {
    public int FixtureId { get; set; }

    public DmxAssignment FixtureAddress { get; set; }

    public FixtureControlInformation Control { get; set; }
  }

  public class TitanDmxFilter
  {
    TitanSessionManager acw;

    private Dictionary<DmxAssignment, ControlSlot> fixtureControlCache = new Dictionary<DmxAssignment, ControlSlot>();

    public TitanDmxFilter(TitanSessionManager session)
    {
      acw = session;
    }

    public void ClearCache()
    {
      fixtureControlCache.Clear();
    }

    public void SetDmxBlock(AcwProgrammerIdPair programmerId, AcwClientId panelId, DmxAssignment startAddress, byte[] data)
    {
      // Returning early on empty data also keeps the end address below from falling before the
      // start.
      if (data.Length == 0)
        return;

      HashSet<ControlSlot> controls = GetControlsInDmxBlock(startAddress, startAddress + (data.Length - 1));
      foreach (var slot in controls)
      {
        int value = 0;
        uint shift = 0;
        // Offsets are read last to first, so the last listed channel is the lowest byte. E.g.
        // offsets 0,1 on a fixture at the block start with data 0x12, 0x34 give 0x34 + (0x12 << 8)
        // = 0x1234.
        foreach (int offset in slot.Control.ChannelOffsets.AsEnumerable().Reverse())
        {
          int index = offset + slot.FixtureAddress.AbsoluteAddress() - startAddress.AbsoluteAddress();
          if (index >= 0 && index < data.Length)
            value = value + (data[index] << (int)shift);
          else
            value = value + (slot.Control.LiveLevel.DmxValue & (0xff << (int)shift));
          shift = shift + 8;

        }
        slot.Control.LiveLevel.DmxValue = value;

        ControlValue fixtureControlValue = new ControlValue(value);
        acw.Fixtures.SetFixtureControlCurrentValue(programmerId, new List<int> { slot.FixtureId }, slot.Control.Id, fixtureControlValue, true, panelId);
      }
    }

    public void SetDmxFromList(AcwProgrammerIdPair programmerId, AcwClientId panelId, Dictionary<DmxAssignment, byte> levels)
    {
      if (levels.Count <= 0)
        return;

      // The scan covers every address from the lowest to the highest key, so gaps between listed
      // addresses are looked up too.
      DmxAssignment startAddress = levels.Keys.Min();
      DmxAssignment endAddress = levels.Keys.Max();
      HashSet<ControlSlot> controls = GetControlsInDmxBlock(startAddress, endAddress);
      foreach (var slot in controls)
      {
        int value = 0;
        uint shift = 0;
        bool dirty = false;
        foreach (int offset in slot.Control.ChannelOffsets.AsEnumerable().Reverse())
        {
          DmxAssignment dmx = new DmxAssignment(slot.FixtureAddress.AbsoluteAddress() + offset);
          
          if (levels.TryGetValue(dmx, out byte level))
          {
            value = value + (level << (int) shift);
            dirty = true;
          }
          shift = shift + 8;
        }

        // Controls with none of their channels in the list are skipped; a missing channel of a
        // listed control contributes 0 rather than its live byte.
        if (dirty)
        {
          slot.Control.LiveLevel.DmxValue = value;

          ControlValue fixtureControlValue = new ControlValue(value);
          acw.Fixtures.SetFixtureControlCurrentValue(programmerId, new List<int> { slot.FixtureId },
            slot.Control.Id, fixtureControlValue, true, panelId);
        }
      }
    }

    private HashSet<ControlSlot> GetControlsInDmxBlock(DmxAssignment startAddress, DmxAssignment endAddress)
    {
      HashSet<ControlSlot> controls = new HashSet<ControlSlot>();
      bool rescanned = false;
      // Addresses with no patched control never enter the cache, so every later call over such an
      // address triggers the rescan again.
      for (DmxAssignment i = startAddress; i <= endAddress; i++)
      {
        ControlSlot slot;
        if (!fixtureControlCache.TryGetValue(i, out slot))
        {
          // On the first miss, the whole range is rescanned once. Addresses that still belong to
          // no patched control are skipped.
          if (!rescanned)
          {
            UpdateControlsInDmxBlock(startAddress, endAddress);
            rescanned = true;
          }
          if (!fixtureControlCache.TryGetValue(i, out slot))
            continue;
        }
        
        controls.Add(slot);
      }
      return controls;
    }

    private void UpdateControlsInDmxBlock(DmxAssignment startAddress, DmxAssignment endAddress)
    {
      // Every control of each fixture found is cached, including channels outside the requested
      // range, overwriting existing entries.
      foreach (int fixtureId in acw.Fixtures.DmxRangeUsage(startAddress, endAddress, true))
      {
        //get master fixture address - FixtureControlInformation contains addresses relative to this base address.
        DmxAssignment fixtureAddress = acw.Fixtures.GetFixtureDmxAddress(fixtureId);

        foreach (FixtureControlInformation control in acw.Fixtures.GetFixtureControls(fixtureId, AcwRecordMask.All))
        {
          ControlSlot slot=new ControlSlot() { FixtureId = fixtureId, FixtureAddress = fixtureAddress, Control = control };

          foreach (int offset in control.ChannelOffsets)
          {
            DmxAssignment da = new DmxAssignment(fixtureAddress.AbsoluteAddress() + offset);
            fixtureControlCache[da] = slot;
          }
        }
      }
    }


  }
}
