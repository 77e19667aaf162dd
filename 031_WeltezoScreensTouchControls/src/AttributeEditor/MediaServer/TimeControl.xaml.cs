/*
 * Code-behind for a timecode editor. Buttons tagged H, M, S or F step the view model's timecode or
 * frame count by one. An edit button opens property editing, play-mode buttons set the play mode,
 * and preview mouse events set UserDrag for the length of each press. Every handler assumes
 * ViewModel is set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Menus;
using Weltezo.Titan.Controllers;

namespace Weltezo.Screens.Touch.Controls.AttributeEditor.MediaServer;

/// <summary>
/// Interaction logic for TimeControl.xaml
/// </summary>
public partial class TimeControl
{
	public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel", typeof(TimeControlViewModel), typeof(TimeControl), new UIPropertyMetadata(null));

	public TimeControlViewModel ViewModel
	{
		get { return (TimeControlViewModel)GetValue(ViewModelProperty); }
		set { SetValue(ViewModelProperty, value); }
	}

	public TimeControl()
	{
		InitializeComponent();
	}

	/// <summary>
	/// Changes a copy of Timecode and assigns it back whole, so the setter runs. InEditMenu is
	/// cleared during the change and restored afterwards, even when the tag matches no case. Upper
	/// guards: hours 255, minutes and seconds 60, frames 255.
	/// </summary>
	protected void IncrementButton_Click(object sender, RoutedEventArgs args)
	{
		if (sender is not Button button)
		{
			return;
		}

		var tag = button.Tag as string;
		if (!string.IsNullOrEmpty(tag))
		{
			var inMenu = ViewModel.InEditMenu;
			ViewModel.InEditMenu = false;
			var previousTimecode = new TimecodeTime(ViewModel.Timecode);
			switch (tag)
			{
				case "H" when previousTimecode.Hours < 255:
					previousTimecode.Hours += 1;
					ViewModel.Timecode = previousTimecode;
					break;
				case "M" when previousTimecode.Minutes < 60:
					previousTimecode.Minutes += 1;
					ViewModel.Timecode = previousTimecode;
					break;
				case "S" when previousTimecode.Seconds < 60:
					previousTimecode.Seconds += 1;
					ViewModel.Timecode = previousTimecode;
					break;
				case "F":
					if (ViewModel.Frames < 255)
					{
						{ ViewModel.Frames += 1; }
					}
					break;
			}
			ViewModel.InEditMenu = inMenu;
		}
	}

	/// <summary>
	/// The H guard checks hours alone, while M and S accept a decrement when their own unit or any
	/// larger one is non-zero. For example, at 01:00:00, M is allowed even though Minutes is 0.
	/// </summary>
	protected void DecrementButton_Click(object sender, RoutedEventArgs args)
	{
		if (sender is not Button button)
		{
			return;
		}

		var tag = button.Tag as string;
		if (!string.IsNullOrEmpty(tag))
		{
			var inMenu = ViewModel.InEditMenu;
			ViewModel.InEditMenu = false;
			var previousTimecode = new TimecodeTime(ViewModel.Timecode);
			switch (tag)
			{
				case "H" when previousTimecode.Hours > 0:
					previousTimecode.Hours -= 1;
					ViewModel.Timecode = previousTimecode;
					break;
				case "M" when previousTimecode.Hours > 0 || previousTimecode.Minutes > 0:
					previousTimecode.Minutes -= 1;
					ViewModel.Timecode = previousTimecode;
					break;
				case "S" when previousTimecode.Hours > 0 || previousTimecode.Minutes > 0 || previousTimecode.Seconds > 0:
					previousTimecode.Seconds -= 1;
					ViewModel.Timecode = previousTimecode;
					break;
				case "F":
					if (ViewModel.Frames > 0)
					{
						{ ViewModel.Frames -= 1; }
					}
					break;
			}
			ViewModel.InEditMenu = inMenu;
		}
	}

	private void EditButton_Click(object sender, RoutedEventArgs e)
	{
		if (sender is not Button button)
		{
			return;
		}
		// Skipped while the edit menu is open, so a second edit is not started on top of it.
		if(ViewModel.InEditMenu != true)
		{
			ViewModel.EditAttributeProperty(button.Tag as string);
		}
	}

	private void PlayModeButton_Click(object sender, RoutedEventArgs e)
	{
		if (sender is not Button button)
		{
			return;
		}
		// The tag must hold a MediaServerPlayMode value; any other tag is ignored.
		if (button.Tag is MediaServerPlayMode playMode)
		{
			ViewModel.PlayMode = playMode;
		}
	}

	/// <summary>
	/// Preview events tunnel down before child buttons handle the press, so UserDrag is true for
	/// the whole press, clicks included.
	/// </summary>
	protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
	{
		ViewModel.UserDrag = true;
		base.OnPreviewMouseDown(e);
	}

	protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
	{
		ViewModel.UserDrag = false;
		base.OnPreviewMouseUp(e);
	}
}
