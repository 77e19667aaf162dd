using System;
using System.Diagnostics;

using Android.App;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Graphics;
using Android.Graphics.Drawables;

using Weltezo.AndroidLib;
using Weltezo.Titan.Controllers;
using Weltezo.General.ExceptionHandling;

using Java.Lang;
using Java.IO;

namespace AndroidRemote
{
	#region QuickSketch activity

	[Activity(Label = "QuickSketch Activity")]
	public class QuickSketchActivity : Activity, ColorPickerDialog.IOnColorChangedListener, StrokeWidthDialog.IOnWidthChangedListener
	{
		#region Public members

		//Output filename path to Titan intent
		public const string DrawingPathIntentId = "com.weltezo.androidlib.drawingPath";
		#endregion 

		#region Local members

		private const string BundleStrokeWidthId = "strokeWidth";
		private const string BundlePenColourId = "penColour";
		/// <summary>
		/// These keys must match between OnSaveInstanceState and the restore in OnCreate, or state
		/// is silently lost on recreation.
		/// </summary>
		private const string BundleDrawingId = "drawing";

		//TouchPaintView for displaying the drawing
		private TouchPaintView touchPaintView;
		#endregion 

		#region Activity Life cycle overrides

		/// <summary>
		/// On loading of the activity
		/// </summary>
		/// <param name="savedInstanceState">Saved instance state.</param>
		protected override void OnCreate(Bundle savedInstanceState)
		{
			//Set no window title
			RequestWindowFeature (WindowFeatures.NoTitle);

			//Call the superclass
			base.OnCreate (savedInstanceState);

			//Create outer frame layout
			FrameLayout frameLayout = new FrameLayout(this);

			//Create a TouchPaintView
			touchPaintView = new TouchPaintView(this);
			// The paint view is added first so the overlay added later is drawn above it and
			// receives touches on the buttons first.
			frameLayout.AddView (touchPaintView);

			//Create overlay layout
			LinearLayout overlayLayout = new LinearLayout(this);

			//Set width and height params
			ViewGroup.LayoutParams layoutParams = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 60, Resources.DisplayMetrics));
			// The overlay is 60 dp tall, converted to pixels for this screen; at density 2.0 that
			// gives 120 pixels.
			overlayLayout.LayoutParameters = layoutParams;


			//Get drawable resource for button background
			StateListDrawable buttonDrawable = new StateListDrawable ();
			// The pressed state must be added before the empty state set, because the first
			// matching state wins and an empty set matches everything.
			buttonDrawable.AddState(new int[]{Android.Resource.Attribute.StatePressed}, Resources.GetDrawable(Resource.Drawable.buttonbackground_pressed));
			buttonDrawable.AddState(new int[0], Resources.GetDrawable(Resource.Drawable.buttonbackground));

			{
				//Create colour button
				Button colourButton = new Button(this);
				colourButton.Text = "Colour";
				// One drawable instance is shared by all four buttons, so its state follows
				// whichever button last changed it.
				colourButton.SetBackgroundDrawable(buttonDrawable);
				colourButton.SetTextColor(global::Android.Graphics.Color.Rgb(250, 250, 250));
				// The activity is passed to the dialogs as the listener, so ColorChanged and
				// WidthChanged are called back when a choice is made.
				QuickSketchActivity activity = this;
				colourButton.Click += (sender, e) =>
				{
					try
					{
						//Pop up colour picker
						var dialog = new ColorPickerDialog(activity, activity, touchPaintView.PenColour);
						dialog.Show();
					}
					catch (System.Exception exception)
					{
						// Exceptions are logged rather than rethrown so a failure in a click
						// handler does not crash the activity.
						ExceptionManager.LogException(exception, TraceEventType.Critical);
					}
				};
				overlayLayout.AddView(colourButton);

				//Create stroke width button
				Button strokeButton = new Button(this);
				strokeButton.Text = "Stroke";
				strokeButton.SetBackgroundDrawable(buttonDrawable);
				strokeButton.SetTextColor(global::Android.Graphics.Color.Rgb(250, 250, 250));
				strokeButton.Click += (sender, e) =>
				{
					try
					{
						//Pop up stroke width dialog
						var dialog = new StrokeWidthDialog(activity, activity, touchPaintView.StrokeWidth);
						dialog.Show();
					}
					catch (System.Exception exception)
					{
						ExceptionManager.LogException(exception, TraceEventType.Critical);
					}
				};
				overlayLayout.AddView(strokeButton);

				//Create clear button
				Button clearButton = new Button(this);
				clearButton.Text = "Clear";
				clearButton.SetBackgroundDrawable(buttonDrawable);
				clearButton.SetTextColor(global::Android.Graphics.Color.Rgb(250, 250, 250));
				clearButton.Click += (sender, e) =>
				{
					try
					{
						//Clear the sketch
						touchPaintView.Clear();
					}
					catch (System.Exception exception)
					{
						ExceptionManager.LogException(exception, TraceEventType.Critical);
					}
				};
				overlayLayout.AddView(clearButton);

				//Create enter button to pass back to calling activity
				Button enterButton = new Button(this);
				enterButton.Text = "Enter";
				enterButton.SetBackgroundDrawable(buttonDrawable);
				enterButton.SetTextColor(global::Android.Graphics.Color.Rgb(250, 250, 250));
				enterButton.Click += (sender, e) =>
				{
					try
					{
						//Create the intent for returning
						Intent intent = new Intent();

						//Create a temp file
						File cache = activity.CacheDir;
						// CreateTempFile adds a unique part to the name, so repeated confirmations
						// never overwrite an earlier sketch in the cache directory.
						File temp = File.CreateTempFile("touchPaint", ".png", cache);

						//Write the drawing to the file
						using (var stream = new System.IO.FileStream(temp.AbsolutePath, System.IO.FileMode.Create))
						{
							var bitmap = touchPaintView.Sketch;
							// PNG is lossless, so the quality value of 90 has no effect on the
							// output.
							bitmap.Compress(Bitmap.CompressFormat.Png, 90, stream);
						}

						//Add the image path to the intent
						intent.PutExtra(QuickSketchActivity.DrawingPathIntentId, temp.AbsolutePath);

						//Set the result
						activity.SetResult(global::Android.App.Result.Ok, intent);
						// Finish runs only after the file is written and the result set; if
						// writing throws, the activity stays open and the caller gets no result.
						activity.Finish();
					}
					catch (System.Exception exception)
					{
						ExceptionManager.LogException(exception, TraceEventType.Critical);
					}
				};
				overlayLayout.AddView(enterButton);
			}

			//Add overlay layout to main layout
			frameLayout.AddView(overlayLayout);

			//Set the content view
			SetContentView(frameLayout);

			//Request the focus for the touchPaintView
			touchPaintView.RequestFocus ();

			//Restore from bundle
			if (savedInstanceState != null) {
				// The drawing is written to a cache file whose path is stored in the bundle, so a
				// missing entry or unreadable file gives null and the view keeps its blank sketch.
				var drawingPath = savedInstanceState.GetString (BundleDrawingId);
				if (drawingPath != null) {
					var options = new BitmapFactory.Options { InMutable = true };
					var drawing = BitmapFactory.DecodeFile (drawingPath, options);
					if (drawing != null) {
						touchPaintView.Sketch = drawing;
					}
				}
				// Width and colour are checked with ContainsKey because GetInt would return 0 for
				// a missing key, giving a zero-width stroke or a transparent pen.
				if (savedInstanceState.ContainsKey (BundleStrokeWidthId)) {
					touchPaintView.StrokeWidth = savedInstanceState.GetInt (BundleStrokeWidthId);
				}
				if (savedInstanceState.ContainsKey (BundlePenColourId)) {
					touchPaintView.PenColour = savedInstanceState.GetInt (BundlePenColourId);
				}

			}

		}
		/// <summary>
		/// On saving of the state
		/// </summary>
		/// <param name="outState">Out state.</param>
		protected override void OnSaveInstanceState (Bundle outState)
		{
			//Call the base class override
			base.OnSaveInstanceState (outState);

			//Put in the state
			var sketch = touchPaintView.Sketch;
			if (sketch != null) {
				try
				{
					File sketchFile = new File(CacheDir, "quickSketchState.png");
					using (var stream = new System.IO.FileStream(sketchFile.AbsolutePath, System.IO.FileMode.Create))
					{
						sketch.Compress(Bitmap.CompressFormat.Png, 90, stream);
					}
					outState.PutString(BundleDrawingId, sketchFile.AbsolutePath);
				}
				catch (System.Exception exception)
				{
					ExceptionManager.LogException(exception, TraceEventType.Critical);
				}
			}
			// Width and colour are saved as ints and read back with GetInt in OnCreate, so both
			// sides must keep the same type.
			outState.PutInt(BundleStrokeWidthId, touchPaintView.StrokeWidth);
			outState.PutInt(BundlePenColourId, touchPaintView.PenColour);
		}

		#endregion

		#region Colour Picker override

		/// <summary>
		/// Called when the colour has changed.
		/// </summary>
		/// <param name="colour">Colour.</param>
		public void ColorChanged (int colour)
		{
			touchPaintView.PenColour = colour;
		}
		#endregion
		#region Stroke Width changed override

		/// <summary>
		/// Called when the stroke width has changed.
		/// </summary>
		/// <param name="width">Width.</param>
		public void WidthChanged (int width)
		{
			touchPaintView.StrokeWidth = width;
		}
		#endregion
	}
	#endregion
}
