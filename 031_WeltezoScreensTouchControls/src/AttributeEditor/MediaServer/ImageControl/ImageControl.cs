/*
 * Provides the image-control page of the attribute editor for media-server fixtures. It has four
 * parts: a module that offers the page only when a fixture has controls 896, 897 and 898, an
 * option that carries those three controls, a tick bar that draws a scaled grid around a centre,
 * and the view model behind the editor. MatchControls builds the option, CreateViewModel hands its
 * controls to a new ImageControlViewModel, and SetControls subscribes to their Updated events.
 * Control changes come in through SetValuesFromControls and are posted to the dispatcher captured
 * at construction. User edits to XPos, YPos and AspectMode go out through ControlSetter as a
 * function id plus a value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;
using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Menus;
using Weltezo.Titan.Controllers;

namespace Weltezo.Screens.Touch.Controls.AttributeEditor.MediaServer.ImageControl;

/// <summary>
/// Holds no state, so each call works only from its arguments.
/// </summary>
class ImageControlAttributeModule : IWpfAttributeModule
{
	public string Id
	{
		get { return "ImageControl"; }
	}

	public string Name
	{
		get { return "Image Control"; }
	}

	public string Version
	{
		get { return "1.0"; }
	}

	public string Description
	{
		get { return "The image control module provides a quad editor for fixtures with related controls"; }
	}



	/// <summary>
	/// Returns one option group only when all three controls are matched, otherwise an empty list,
	/// so a fixture missing any of them gets no image page. CoveredControls receives every matching
	/// control, duplicates included.
	/// </summary>
	public List<AttributeEditorOptionGroup> MatchControls(ICollection<FixtureControlStateInfo> controls, IEnumerable<FixtureControlStateInfo> ghostControls)
	{
		var aiControl = new ImageControlForAiEditorOption();
		var group = new AttributeEditorOptionGroup();
		aiControl.ModuleId = this.Id;
		aiControl.Label = "Image Control";
		aiControl.Wide = true;
		group.Options.Add(aiControl);
		group.Weight = 1;
		group.AttributeBank = AttributeBankNames.Special;

		var controlsFound = 0;
		// Only ids 896, 897 and 898 with exactly three functions count. A repeated id counts
		// once, and the later control replaces the earlier one.
		foreach (var control in controls)
		{
			switch (control.ControlId)
			{
				case 897:
					if (control.Functions.Count == 3)
					{
						if (aiControl.AspectRatio == null)
							controlsFound++;
						aiControl.AspectRatio = control;
						group.CoveredControls.Add(control);
					}
					break;
				case 898:
					if (control.Functions.Count == 3)
					{
						if (aiControl.AspectMode == null)
							controlsFound++;
						aiControl.AspectMode = control;
						group.CoveredControls.Add(control);
					}
					break;
				case 896:
					if (control.Functions.Count == 3)
					{
						if (aiControl.ImageSize == null)
							controlsFound++;
						aiControl.ImageSize = control;
						group.CoveredControls.Add(control);
					}
					break;
			}
		}

		var options = new List<AttributeEditorOptionGroup>();
		if (controlsFound == 3)
		{
			// This branch is reached only when controlsFound is 3, so a returned group always has
			// weight 3, not the 1 set above.
			group.Weight = controlsFound;
			options.Add(group);
			return options;
		}
		return new List<AttributeEditorOptionGroup>();
	}

	public AttributeControlViewModel CreateViewModel(IAttributeEditorOption module, IControlManipulation setter, ContextExecutor executor)
	{
		// Any other option type yields null, so this module only builds view models for options
		// made by its own MatchControls.
		if (module is not ImageControlForAiEditorOption timecodeModule)
			return null;

		var viewModel = new ImageControlViewModel
		{
			ControlSetter = setter,
			ContextExecutor = executor,
		};
		// The order of this list doesn't matter, because SetControls sorts the controls by
		// ControlId. ControlSetter must already be set (the initializer does it) because
		// SetControls hands it to the size slider.
		viewModel.SetControls(new List<FixtureControlStateInfo> { timecodeModule.AspectRatio, timecodeModule.AspectMode, timecodeModule.ImageSize });
		return viewModel;
	}


	public void SetMaximized(IAttributeEditorOption option, bool maximize)
	{

	}
}

/// <summary>
/// Carries the matched controls from MatchControls to CreateViewModel; a property stays null until
/// a matching control is found.
/// </summary>
public class ImageControlForAiEditorOption : AttributeEditorOption
{
	private FixtureControlStateInfo aspectRatio;
	private FixtureControlStateInfo aspectMode;
	private FixtureControlStateInfo imageSize;

	public FixtureControlStateInfo AspectRatio
	{
		get { return aspectRatio; }
		set { aspectRatio = value; }
	}

	public FixtureControlStateInfo AspectMode
	{
		get { return aspectMode; }
		set { aspectMode = value; }
	}

	public FixtureControlStateInfo ImageSize
	{
		get { return imageSize; }
		set { imageSize = value; }
	}
}

public class ImageControlTickBar : TickBar
{

	public static readonly DependencyProperty TextColourProperty = DependencyProperty.Register("TextColour", typeof(Brush), typeof(ImageControlTickBar), new UIPropertyMetadata(null));
	public static readonly DependencyProperty MajorTickLengthProperty = DependencyProperty.Register("MajorTickLength", typeof(double), typeof(ImageControlTickBar), new UIPropertyMetadata((double)30));
	public static readonly DependencyProperty MinorTickLengthProperty = DependencyProperty.Register("MinorTickLength", typeof(double), typeof(ImageControlTickBar), new UIPropertyMetadata((double)15));
	public static readonly DependencyProperty MinimumCentreOffsetProperty = DependencyProperty.Register("MinimumCentreOffset", typeof(double), typeof(ImageControlTickBar), new UIPropertyMetadata((double)30));

	/// <summary>
	/// Candidate tick steps, tried smallest first; the first step whose spacing fits a label on
	/// both axes is used.
	/// </summary>
	private int[] valueIntervals = new int[] { 1, 2, 5, 10, 20, 50, 100, 200, 500, 1000, 2000, 5000 };
	private Typeface NormalTickTypeFace = new Typeface(new FontFamily("Tahoma"), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
	private Typeface SpecialTickTypeFace = new Typeface(new FontFamily("Tahoma"), FontStyles.Normal, FontWeights.Bold, FontStretches.Normal);

	public Brush TextColour
	{
		get { return (Brush)GetValue(TextColourProperty); }
		set { SetValue(TextColourProperty, value); }
	}

	public double MajorTickLength
	{
		get { return (double)GetValue(MajorTickLengthProperty); }
		set { SetValue(MajorTickLengthProperty, value); }
	}

	public double MinorTickLength
	{
		get { return (double)GetValue(MinorTickLengthProperty); }
		set { SetValue(MinorTickLengthProperty, value); }
	}

	public double MinimumCentreOffset
	{
		get { return (double)GetValue(MinimumCentreOffsetProperty); }
		set { SetValue(MinimumCentreOffsetProperty, value); }
	}

	/// <summary>
	/// Draws the centre cross and the drag box, then picks a tick step and mirrors ticks and labels
	/// outward from the drag box on all four sides, every fifth tick being major and labelled.
	/// </summary>
	protected override void OnRender(DrawingContext dc)
	{
		Pen fillPen = new Pen(Fill, 0.6);
		Pen textPen = new Pen(TextColour, 0.6);

		var centreX = RenderSize.Width / 2.0;
		var centreY = RenderSize.Height / 2.0;

		// Draw the centre cross
		dc.DrawLine(fillPen, new Point(0, centreY), new Point(RenderSize.Width, centreY));
		dc.DrawLine(fillPen, new Point(centreX, 0), new Point(centreX, RenderSize.Height));

		// Draw the minimal drag box
		dc.DrawRectangle(null, fillPen, new Rect(new Point(centreX + MinimumCentreOffset, centreY + MinimumCentreOffset), new Point(centreX - MinimumCentreOffset, centreY - MinimumCentreOffset)));

		// Example: Minimum 0 and Maximum 100 give 100, and Minimum 0 and Maximum 200 give 50.
		var pixelsPerPercent = 100 / (Maximum - Minimum) * 100;
		// Pixels per scale step between the drag box edge and the control edge. For example, width
		// 400 and offset 30 give (200 - 30) / 100 = 1.7.
		var differenceX = (centreX - MinimumCentreOffset) / pixelsPerPercent;
		var differenceY = (centreY - MinimumCentreOffset) / pixelsPerPercent;

		// Measures a sample label at font size 8, e.g. "100", so the tick spacing can be compared
		// with text size.
		var testFormat = new FormattedText(((int)(pixelsPerPercent + Minimum)).ToString(), System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, NormalTickTypeFace, 8, TextColour, VisualTreeHelper.GetDpi(this).PixelsPerDip);
		var optimalInterval = -1;
		// Example: a label 16 wide needs step * 1.7 >= 4, so steps 1 (1.7) and 2 (3.4) fail and 5
		// (8.5) is chosen if the vertical test also passes. If no step passes, optimalInterval
		// stays -1 and only the cross and drag box are drawn.
		for (int i = 0; i < valueIntervals.Length; i++)
		{
			if (valueIntervals[i] * differenceX >= testFormat.Width / 4 && valueIntervals[i] * differenceY >= testFormat.Height / 4)
			{
				optimalInterval = valueIntervals[i];
				break;
			}
		}

		if (optimalInterval > 0)
		{
			Rect renderArea = new Rect(base.RenderSize);
			// Clips one pixel inside the control so ticks and labels near the border don't paint
			// over it.
			renderArea.Inflate(-1, -1);

			var clipArea = new RectangleGeometry(renderArea);
			dc.PushClip(clipArea);

			// Major offset
			var majorHeight = MajorTickLength / 2;
			// Minor offset
			var minorHeight = MinorTickLength / 2;
			// count numbers ticks from 1, so ticks 5, 10, 15 and so on are the major, labelled
			// ones.
			var count = 1;
			for (double i = optimalInterval; i < pixelsPerPercent; i += optimalInterval)
			{
				// Positive vertical values go up (pixelY subtracts) because screen Y grows
				// downward.
				var pixelX = centreX + MinimumCentreOffset + (i * differenceX);
				var pixelNX = centreX - MinimumCentreOffset - (i * differenceX);
				var pixelY = centreY - MinimumCentreOffset - (i * differenceY);
				var pixelNY = centreY + MinimumCentreOffset + (i * differenceY);
				// Special case for 100
				if (i == 100)
				{
					if (count % 5 == 0)
					{
						var t = i.ToString();
						// Along the horizontal axis
						RenderText(t, pixelNX, majorHeight, Orientation.Horizontal, centreY, SpecialTickTypeFace, dc);
						RenderText(t, pixelX, majorHeight, Orientation.Horizontal, centreY, SpecialTickTypeFace, dc);
						// Along the vertical axis
						RenderText(t, pixelY, minorHeight, Orientation.Vertical, centreX, SpecialTickTypeFace, dc);
						RenderText(t, pixelNY, minorHeight, Orientation.Vertical, centreX, SpecialTickTypeFace, dc);

					}
				}
				else
				{
					if (count % 5 == 0)
					{
						// Along the horizontal axis
						RenderTick(pixelX, majorHeight, Orientation.Horizontal, centreY, fillPen, dc);
						RenderTick(pixelNX, majorHeight, Orientation.Horizontal, centreY, fillPen, dc);
						// Along the vertical axis
						RenderTick(pixelY, majorHeight, Orientation.Vertical, centreX, fillPen, dc);
						RenderTick(pixelNY, majorHeight, Orientation.Vertical, centreX, fillPen, dc);

						var t = i.ToString();
						RenderText(t, pixelNX, majorHeight, Orientation.Horizontal, centreY, NormalTickTypeFace, dc);
						RenderText(t, pixelX, majorHeight, Orientation.Horizontal, centreY, NormalTickTypeFace, dc);
						RenderText(t, pixelY, minorHeight, Orientation.Vertical, centreX, NormalTickTypeFace, dc);
						RenderText(t, pixelNY, minorHeight, Orientation.Vertical, centreX, NormalTickTypeFace, dc);
					}
					else
					{
						// Along the horizontal axis
						RenderTick(pixelX, minorHeight, Orientation.Horizontal, centreY, fillPen, dc);
						RenderTick(pixelNX, minorHeight, Orientation.Horizontal, centreY, fillPen, dc);
						// Along the vertical axis
						RenderTick(pixelY, minorHeight, Orientation.Vertical, centreX, fillPen, dc);
						RenderTick(pixelNY, minorHeight, Orientation.Vertical, centreX, fillPen, dc);
					}
				}
				count++;
			}

			// Outlines the value-100 position on all four sides with the text pen; it is drawn
			// before the clip is popped, so it is clipped too.
			dc.DrawRectangle(null, textPen, new Rect(new Point(centreX + MinimumCentreOffset + (100 * differenceX), centreY - MinimumCentreOffset - (100 * differenceY)), new Point(centreX - MinimumCentreOffset - (100 * differenceX), centreY + MinimumCentreOffset + (100 * differenceY))));

			// Pops the clip pushed above; the push and pop sit in the same branch, so they stay
			// balanced.
			dc.Pop();
		}
	}

	/// <summary>
	/// Places a size-8 label by its top-left corner. On the horizontal axis it sits just right of
	/// the tick and above its end; on the vertical axis it sits right of the axis by the offset and
	/// just below the tick.
	/// </summary>
	private void RenderText(string text, double pixel, double offset, Orientation axisOrientation, double axisLevel, Typeface typeFace, DrawingContext dc)
	{
		Point p;
		if (axisOrientation == Orientation.Horizontal)
		{
			p = new Point(pixel + 2, axisLevel - offset - 2);
		}
		else
		{
			p = new Point(axisLevel + offset + 2, pixel + 1);
		}

		FormattedText txt = new FormattedText(text, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeFace, 8, TextColour, VisualTreeHelper.GetDpi(this).PixelsPerDip);
		dc.DrawText(txt, p);
	}

	/// <summary>
	/// Draws a tick across the axis, 2 * offset long and centred on axisLevel.
	/// </summary>
	private void RenderTick(double pixel, double offset, Orientation axisOrientation, double axisLevel, Pen tickPen, DrawingContext dc)
	{
		Point p1, p2;
		if (axisOrientation == Orientation.Horizontal)
		{
			p1 = new Point(pixel, axisLevel + offset);
			p2 = new Point(pixel, axisLevel - offset);
		}
		else
		{
			p1 = new Point(axisLevel + offset, pixel);
			p2 = new Point(axisLevel - offset, pixel);
		}

		dc.DrawLine(tickPen, p1, p2);
	}
}


/// <summary>
/// Mirrors the three controls into XPos, YPos, AspectMode and the size slider, and writes user
/// changes back through ControlSetter.
/// </summary>
public class ImageControlViewModel : AttributeControlViewModel
{
	protected override Type UserControlType
	{
		get { return typeof(ImageControl); }
	}

	protected override DependencyProperty UserControlBindingProperty
	{
		get { return ImageControl.ViewModelProperty; }
	}

	/// <summary>
	/// Static, so every instance of this view model shares one template.
	/// </summary>
	private static DataTemplate template;

	protected override DataTemplate Template
	{
		get { return template; }
		set { template = value; }
	}

	/// <summary>
	/// SetXandY and SetAspectMode post to this dispatcher, so their updates run on the thread that
	/// created the view model.
	/// </summary>
	private Dispatcher Dispatcher { get; set; }

	private FixtureControlStateInfo aspectRatioControl;

	/// <summary>
	/// The setter moves the Updated subscription from the old control to the new one; assigning
	/// null only unsubscribes, which OnDispose relies on.
	/// </summary>
	public FixtureControlStateInfo AspectRatioControl
	{
		get { return aspectRatioControl; }
		set
		{
			if (aspectRatioControl != value)
			{
				if (aspectRatioControl != null)
					aspectRatioControl.Updated -= ControlsUpdated;
				aspectRatioControl = value;
				if (aspectRatioControl != null)
					aspectRatioControl.Updated += ControlsUpdated;
			}
		}
	}

	private FixtureControlStateInfo aspectModeControl;

	public FixtureControlStateInfo AspectModeControl
	{
		get { return aspectModeControl; }
		set
		{
			if (aspectModeControl != value)
			{
				if (aspectModeControl != null)
					aspectModeControl.Updated -= ControlsUpdated;
				aspectModeControl = value;
				if (aspectModeControl != null)
					aspectModeControl.Updated += ControlsUpdated;
			}
		}
	}

	private FixtureControlStateInfo imageSizeControl;

	public FixtureControlStateInfo ImageSizeControl
	{
		get { return imageSizeControl; }
		set
		{
			if (imageSizeControl != value)
			{
				if (imageSizeControl != null)
					imageSizeControl.Updated -= ControlsUpdated;
				imageSizeControl = value;
				if (imageSizeControl != null)
					imageSizeControl.Updated += ControlsUpdated;
			}
		}
	}

	public bool BladeMode
	{
		get
		{
			return false;
		}
	}

	public ImageControlViewModel()
	{
		Dispatcher = Dispatcher.CurrentDispatcher;
	}

	/// <summary>
	/// While UserDrag is set, incoming control updates are ignored, so they don't move values the
	/// user is dragging.
	/// </summary>
	private void ControlsUpdated(object sender, EventArgs e)
	{
		if (!UserDrag)
		{
			SetValuesFromControls();
		}
	}

	/// <summary>
	/// Inverse of ApplyRatioValues and ApplyModeValue: reads the programmer levels back into
	/// position and mode. Function ids other than 1, 2 and 3 leave the position unchanged.
	/// </summary>
	private void SetValuesFromControls()
	{
		if (AspectRatioControl != null)
		{
			int functionId = AspectRatioControl.ControlInfo.ProgrammerLevel.FunctionId;
			float value = AspectRatioControl.ControlInfo.ProgrammerLevel.RangeValue.ScaledValue;
			if (functionId == 2)
			{
				// Original Ratio
				SetXandY(0, 0);
			}
			else if (functionId == 1)
			{
				SetXandY(0, value);
			}
			else if (functionId == 3)
			{
				// Example: function 3 with ScaledValue 0.75 gives XPos 0.25, which matches what
				// ApplyRatioValues sends for XPos 0.25.
				SetXandY(1 - value, 0);
			}
		}

		if (AspectModeControl != null)
		{
			int functionId = AspectModeControl.ControlInfo.ProgrammerLevel.FunctionId;
			MediaServerAspectMode aspectMode = MediaServerAspectMode.None;
			// Unknown function ids map to None, which ApplyModeValue never writes back.
			switch (functionId)
			{
				case 1:
					aspectMode = MediaServerAspectMode.Letterbox;
					break;
				case 2:
					aspectMode = MediaServerAspectMode.Crop;
					break;
				case 3:
					aspectMode = MediaServerAspectMode.Stretch;
					break;
				default:
					aspectMode = MediaServerAspectMode.None;
					break;
			}
			SetAspectMode(aspectMode);
		}
	}

	/// <summary>
	/// Assigns the backing fields rather than the properties, so values read from the controls
	/// raise PropertyChanged without calling ApplyRatioValues and echoing back. The comparison runs
	/// now, but the assignment runs later on the dispatcher.
	/// </summary>
	protected void SetXandY(float x, float y)
	{
		if (XPos != x)
		{
			Dispatcher.BeginInvoke(DispatcherPriority.Normal, new SendOrPostCallback(state =>
			{
				xValue = x;
				OnPropertyChanged("XPos");
			}), x);
		}
		if (YPos != y)
		{
			Dispatcher.BeginInvoke(DispatcherPriority.Normal, new SendOrPostCallback(state =>
			{
				yValue = y;
				OnPropertyChanged("YPos");
			}), y);
		}
	}

	/// <summary>
	/// Same pattern as SetXandY: it sets the field on the dispatcher, so ApplyModeValue isn't
	/// called for values coming from the control.
	/// </summary>
	protected void SetAspectMode(MediaServerAspectMode aspectModeValue)
	{
		if (AspectMode != aspectModeValue)
		{
			Dispatcher.BeginInvoke(DispatcherPriority.Normal, new SendOrPostCallback(state =>
			{
				aspectMode = aspectModeValue;
				OnPropertyChanged("AspectMode");
			}), aspectModeValue);
		}
	}

	private float xValue;

	public float XPos
	{
		get { return xValue; }
		set
		{
			// Only a real change zeroes Y and writes to the controller. For example, XPos 0.25
			// sets YPos to 0, and ApplyRatioValues then sends function 3 with 0.75.
			if (xValue != value)
			{
				{
					xValue = value;
					// Move the other value out of the way
					yValue = 0;
					OnPropertyChanged("YPos");
					OnPropertyChanged("XPos");
					ApplyRatioValues();
				}
			}
		}
	}

	private float yValue;

	/// <summary>
	/// With one axis always zero, ApplyRatioValues can tell which function to send. Setting either
	/// value to 0 leaves both at zero and selects function 2.
	/// </summary>
	public float YPos
	{
		get { return yValue; }
		set
		{
			if (yValue != value)
			{
				yValue = value;
				// Move the other value out of the way
				xValue = 0;
				OnPropertyChanged("XPos");
				OnPropertyChanged("YPos");
				ApplyRatioValues();
			}
		}
	}

	private MediaServerAspectMode aspectMode = MediaServerAspectMode.None;

	public MediaServerAspectMode AspectMode
	{
		get { return aspectMode; }
		set
		{
			if (aspectMode != value)
			{
				aspectMode = value;
				OnPropertyChanged("AspectMode");
				ApplyModeValue();
			}
		}
	}


	private ImageZoomSliderViewModel sizeSlider = new ImageZoomSliderViewModel();
	public ImageZoomSliderViewModel SizeSlider
	{
		get { return sizeSlider; }
		set
		{
			if (sizeSlider != value)
			{
				sizeSlider = value;
				OnPropertyChanged("SizeSlider");
			}
		}
	}

	/// <summary>
	/// If Y is larger, sends function 1 with YPos. If X is larger, sends function 3 with 1 - XPos.
	/// If they are equal (normally both zero), sends function 2 with value 1. Requires
	/// AspectRatioControl to be set.
	/// </summary>
	private void ApplyRatioValues()
	{
		if (YPos > XPos && YPos > 0)
		{
			ControlSetter.SetControlValueById(AspectRatioControl.ControlInfo.Id, 1, YPos);
		}
		else if (XPos > YPos && XPos > 0)
		{
			ControlSetter.SetControlValueById(AspectRatioControl.ControlInfo.Id, 3, 1 - XPos);
		}
		else
		{
			ControlSetter.SetControlValueById(AspectRatioControl.ControlInfo.Id, 2, 1);
		}
	}

	/// <summary>
	/// None returns without writing; any other mode writes its function id with value 1.
	/// </summary>
	private void ApplyModeValue()
	{
		int function;
		switch (AspectMode)
		{
			case MediaServerAspectMode.Letterbox:
				function = 1;
				break;
			case MediaServerAspectMode.Crop:
				function = 2;
				break;
			case MediaServerAspectMode.Stretch:
				function = 3;
				break;
			default:
				return;
		}
		ControlSetter.SetControlValueById(AspectModeControl.ControlId, function, 1);
	}

	/// <summary>
	/// Only "ImageSize" opens the attribute editor, on the size slider's value property; any other
	/// id does nothing. The finish action passed along is empty.
	/// </summary>
	public void EditAttributeProperty(string propertyId)
	{
		MenuProperty progSource;
		switch (propertyId)
		{
			case "ImageSize":
				progSource = SizeSlider.valueProperty;
				break;
			default:
				return;
		}
		ContextExecutor.BeginFireEvent("AttributeWindow.StartEditAttribute", new ActionParameter("SourceProperty", progSource), new ActionParameter("FinishAction", new Action(() =>
		{

		})));

	}



	/// <summary>
	/// Assigns each control by ControlId, skipping nulls and other ids, then reads the current
	/// values once so the view starts in sync.
	/// </summary>
	public void SetControls(IEnumerable<FixtureControlStateInfo> controls)
	{
		foreach (var control in controls)
		{
			if (control != null)
			{
				switch (control.ControlId)
				{
					case 897:
						AspectRatioControl = control;
						break;
					case 898:
						AspectModeControl = control;
						break;
					case 896:
						ImageSizeControl = control;
						// The slider is made visible only when control 896 is present, and it
						// reuses this view model's ControlSetter.
						SizeSlider.ControlSetter = ControlSetter;
						SizeSlider.Control = control;
						SizeSlider.Visible = true;
						break;
				}
			}
		}
		SetValuesFromControls();
	}

	/// <summary>
	/// Asks the controller to locate whichever controls are assigned; no call is made when none
	/// are.
	/// </summary>
	public void LocateControls()
	{
		var controls = new List<int>();
		if (AspectRatioControl != null)
		{
			controls.Add(AspectRatioControl.ControlId);
		}
		if (AspectModeControl != null)
		{
			controls.Add(AspectModeControl.ControlId);
		}
		if (ImageSizeControl != null)
		{
			controls.Add(ImageSizeControl.ControlId);
		}
		if (controls.Any())
		{
			ControlSetter.LocateControls(controls);
		}
	}

	/// <summary>
	/// Setting the controls to null unsubscribes from their Updated events, so they stop calling
	/// into this view model after disposal.
	/// </summary>
	protected override void OnDispose()
	{
		AspectRatioControl = null;
		AspectModeControl = null;
		ImageSizeControl = null;
		SizeSlider.Dispose();

		base.OnDispose();
	}
}
