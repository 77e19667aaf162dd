/*
 * Extends the generic patch view model with pan and tilt settings, a freeze flag, cell and
 * extra-dimmer state, and a flag for modified controls. Whenever the base reports new fixture
 * info, OnInfoUpdated takes the pan and tilt entries from the control map. Their setters move an
 * Updated subscription, so later edits to either control re-run UpdateControls. UpdateControls
 * copies invert and offset into nullable properties, where null means the control is absent.
 * Disposal clears both controls to release their subscriptions.
 */
namespace Weltezo.Screens.Touch.Controls {
  using System;
  using System.Linq;
  using Weltezo.Screens.Touch.ViewModels;
  using Weltezo.Titan.Controllers.Info;
  using Weltezo.Titan.Controllers.Handles;
  using Weltezo.Acw;

  public class FixturePatchViewModel : FixtureGenericPatchViewModel {
    private FixtureControlStateInfo pan;
    private FixtureControlStateInfo tilt;
    private bool? panInvert = null;
    private float? panOffset = null;
    private bool? tiltInvert = null;
    private float? tiltOffset = null;
    private bool? panTiltSwapped = null;
    private bool frozen = false;
    private DmxAssignment dimmerAddress = null;
    private bool isCell = false;
    private bool hasModifiedControls = false;


    public FixturePatchViewModel() {
    }

    private FixtureControlStateInfo Pan {
      get { return pan; }
      set {
        // The old control is unsubscribed before the new one is subscribed, so each control has at
        // most one handler. Without this, a replaced control would keep calling back into this
        // model.
        if (pan != value) {
          if (pan != null) {
            pan.Updated -= control_Updated;
          }
          pan = value;
          if (pan != null) {
            pan.Updated += control_Updated;
          }

          // Refreshes the bound invert and offset values for the new control, or clears them when
          // the control is null.
          UpdateControls();
        }
      }
    }

    private FixtureControlStateInfo Tilt {
      get { return tilt; }
      set {
        if (tilt != value) {
          if (tilt != null) {
            tilt.Updated -= control_Updated;
          }
          tilt = value;
          if (tilt != null) {
            tilt.Updated += control_Updated;
          }
          UpdateControls();
        }
      }
    }


    private void control_Updated(object sender, EventArgs e) {
      UpdateControls();
    }


    public void Clear() {
      // Clears the handle held by the base, which drops the fixture link.
      Handle = null;
    }


    protected override void OnInfoUpdated() {
      base.OnInfoUpdated();

      var model = FixtureInfo?.FixtureInfo;
      if (model != null) {
        // All over an empty control map returns true, so a fixture with no controls shows as
        // frozen.
        Frozen = FixtureInfo.ControlMap.Values.All(c => c.ControlInfo.Frozen);

        FixtureControlStateInfo temp;
        // The control map is keyed by int, so the enum id is cast. A missing entry sets the
        // property to null, which also unsubscribes the previous control.
        if (FixtureInfo.ControlMap.TryGetValue((int)Acw.Titan.FixtureControlId.Pan, out temp)) {
          Pan = temp;
        }
        else {
          Pan = null;
        }
        if (FixtureInfo.ControlMap.TryGetValue((int)Acw.Titan.FixtureControlId.Tilt, out temp)) {
          Tilt = temp;
        }
        else {
          Tilt = null;
        }

        // The swap flag applies only when both axes are present. Otherwise it becomes null rather
        // than false.
        PanTiltSwapped = Pan != null && Tilt != null ? model.PanTiltSwapped : new bool?();
        // A positive SuperId marks the fixture as a cell. Zero or a negative value does not.
        IsCell = model.SuperId > 0;

        // The flag is reset first, then the loop stops at the first control with a curve, limit,
        // inversion, freeze or offset. Later controls are not checked once one matches.
        HasModifiedControls = false;
        foreach (var controlUnit in FixtureInfo.ControlMap.Values) {
          if (controlUnit.ControlInfo.HasCurve()) {
            HasModifiedControls = true;
            break;
          }

          if (controlUnit.ControlInfo.HasLimit()) {
            HasModifiedControls = true;
            break;
          }

          if (controlUnit.ControlInfo.Inverted) {
            HasModifiedControls = true;
            break;
          }

          if (controlUnit.ControlInfo.Frozen) {
            HasModifiedControls = true;
            break;
          }

          if (controlUnit.ControlInfo.HasOffset()) {
            HasModifiedControls = true;
            break;
          }

        }
      }
      else {
        // With no fixture info every value returns to its empty state. DimmerAddress is cleared
        // only here; the branch above leaves it unchanged.
        Frozen = false;
        Pan = null;
        Tilt = null;
        PanTiltSwapped = null;
        DimmerAddress = null;
        IsCell = false;
        HasModifiedControls = false;
      }
    }


    /// <summary>
    /// Reads the properties into locals and checks ControlInfo for null, so a missing control or
    /// missing info both give null values.
    /// </summary>
    private void UpdateControls() {
      var pan = Pan;
      if (pan != null && pan.ControlInfo != null) {
        PanInvert = pan.ControlInfo.Inverted;
        PanOffset = pan.ControlInfo.Offset;
      }
      else {
        PanInvert = null;
        PanOffset = null;
      }
      var tilt = Tilt;
      if (tilt != null && tilt.ControlInfo != null) {
        TiltInvert = tilt.ControlInfo.Inverted;
        TiltOffset = tilt.ControlInfo.Offset;
      }
      else {
        TiltInvert = null;
        TiltOffset = null;
      }
    }


    /// <summary>
    /// Empty means no fixture info is loaded, the same condition that sends OnInfoUpdated to its
    /// reset branch.
    /// </summary>
    public bool IsEmpty() {
      return FixtureInfo == null;
    }


    public Boolean? PanInvert {
      get { return panInvert; }
      set {
        if (panInvert != value) {
          panInvert = value;
          OnPropertyChanged(nameof(PanInvert));
        }
      }
    }


    public Single? PanOffset {
      get { return panOffset; }
      set {
        if (panOffset != value) {
          panOffset = value;
          OnPropertyChanged(nameof(PanOffset));
        }
      }
    }



    public Boolean? TiltInvert {
      get { return tiltInvert; }
      set {
        if (tiltInvert != value) {
          tiltInvert = value;
          OnPropertyChanged(nameof(TiltInvert));
        }
      }
    }


    public Single? TiltOffset {
      get { return tiltOffset; }
      set {
        if (tiltOffset != value) {
          tiltOffset = value;
          OnPropertyChanged(nameof(TiltOffset));
        }
      }
    }



    public Boolean? PanTiltSwapped {
      get { return panTiltSwapped; }
      set {
        if (panTiltSwapped != value) {
          panTiltSwapped = value;
          OnPropertyChanged(nameof(PanTiltSwapped));
        }
      }
    }
    public Boolean Frozen {
      get { return frozen; }
      set {
        if (frozen != value) {
          frozen = value;
          OnPropertyChanged(nameof(Frozen));
        }
      }
    }


    public DmxAssignment DimmerAddress {
      get { return dimmerAddress; }
      set {
        if (dimmerAddress != value) {
          dimmerAddress = value;
          OnPropertyChanged(nameof(DimmerAddress));
          // DmxAddress and IsExtraDimmer are both derived from dimmerAddress, so bindings to them
          // are notified as well.
          OnPropertyChanged(nameof(DmxAddress));
          OnPropertyChanged(nameof(IsExtraDimmer));
        }
      }
    }


    public override DmxAssignment DmxAddress {
      get {
        // A dimmer address, when set, overrides the base address on reads, while writes always go
        // to the base. For example, setting DmxAddress while a dimmer address exists leaves the
        // value read back unchanged.
        return IsExtraDimmer ? dimmerAddress : base.DmxAddress;
      }
      set {
        base.DmxAddress = value;
      }
    }


    public Boolean IsExtraDimmer {
      get {
        return dimmerAddress != null;
      }
    }

    
    public Boolean IsCell {
      get { return isCell; }
      set {
        if (isCell != value) {
          isCell = value;
          OnPropertyChanged(nameof(IsCell));
        }
      }
    }


    public Boolean HasModifiedControls {
      get { 
        return hasModifiedControls; 
      }
      set {
        if (hasModifiedControls != value) {
          // Unlike the other properties, this one raises no change notification.
          hasModifiedControls = value;
        }
      }
    }

    public void RefreshFixtureInfo() {
      // Raises a change for FixtureInfo without replacing it, so bindings read the same object
      // again.
      OnPropertyChanged(nameof(FixtureInfo));
    }

    protected override void OnDispose() {
      // Setting both to null unsubscribes from their Updated events before the base disposes.
      Pan = null;
      Tilt = null;
      base.OnDispose();
    }
  }
}
