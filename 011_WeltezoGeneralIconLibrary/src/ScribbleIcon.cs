using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using System.Text.RegularExpressions;
using System.ComponentModel;
using System.Windows;

namespace Weltezo.General.IconLibrary
{
	/// <summary>
	/// A scribble is a series of strokes that can be simply represented as a thumbnail image but transformed into any
	/// desired resolution and set of dimensions.
	/// </summary>
	public class ScribbleIcon : INotifyPropertyChanged, IScribbleIcon
	{
		/// <summary>
		/// Provides an Xml helper and data model that can convert the strokes into xml. The xml is serialised to a file.
		/// </summary>
		protected static StrokeCollectionXmlHelper StrokesSerialiser = new StrokeCollectionXmlHelper();

		private string id;
		private string name;
		private List<string> tags = new List<string>();

		/// <summary>
		/// Letterbox is the default for new icons and also the fallback when a loaded file has a
		/// missing or unreadable scaling value.
		/// </summary>
		IconScalingMode scalingMode = IconScalingMode.Letterbox;

		/// <summary>
		/// The unique identifier for the icon. Used for persisting the icon to file.
		/// </summary>
		public string Id
		{
			get { return id; }
			private set
			{
				if (id != value)
				{
					id = value;
				}
			}
		}
		/// <summary>
		/// The name of the icon to be displayed in the icon library.
		/// </summary>
		public string Name
		{
			get { return name; }
			set
			{
				if (name != value)
				{
					name = value;
					OnPropertyChanged("Name");
				}
			}
		}
		/// <summary>
		/// Text labels used to associate the icon in the library.
		/// </summary>
		public List<string> Tags
		{
			get { return tags; }
			set
			{
				if (tags != value)
				{
					tags = value;
					OnPropertyChanged("Tags");
				}
			}
		}
		/// <summary>
		/// A helper method to search the icon details for a given text match.
		/// </summary>
		/// <param name="regex">The regular expression to match against this icon</param>
		/// <returns>true if matched; false otherwise.</returns>
		public bool Match(Regex regex)
		{
			// An icon with no name matches every pattern, so unnamed icons stay visible whatever
			// the search text.
			if (string.IsNullOrEmpty(Name))
			{
				return true;
			}
			else if (regex.Match(Name).Success)
			{
				return true;
			}
			else
			{
				return Tags.Any(b => regex.Match(b).Success);
			}
		}

		/// <summary>
		/// Optionally allow the loading and saving of this icon to be from/to a specific location.
		/// This is not published in the specification because it conflicts with the standard 'path' placeholder
		/// for other actions.
		/// </summary>
		public string DirectoryPath { get; set; }
		/// <summary>
		/// Internal method of getting the full path 
		/// </summary>
		internal string FilePath
		{
			// Requires DirectoryPath to be set. Each icon is one file named after its Id, for
			// example "<Id>.xml" in DirectoryPath.
			get { return System.IO.Path.Combine(DirectoryPath, String.Format("{0}.xml", Id)); }
		}

		/// <summary>
		/// Internal constructor for use by static factory method in Icons class only.
		/// </summary>
		internal ScribbleIcon(string directory)
		{
			this.DirectoryPath = directory;
			this.id = Guid.NewGuid().ToString();
		} 
		internal ScribbleIcon(string directory, string id)
		{
			this.DirectoryPath = directory;
			this.id = id;
			// Reads the file straight away, so constructing with a missing or malformed file
			// throws here.
			Load();
		} 
		internal ScribbleIcon(string directory, XmlNode node)
		{
			this.DirectoryPath = directory;
			Load(node);
		}
		/// <summary>
		/// Copy the provided ScribbleIcon
		/// </summary>
		/// <param name="source">the source icon to copy from</param>
		internal ScribbleIcon(ScribbleIcon source)
		{
			// The copy gets a new Id so that saving it writes a new file instead of overwriting
			// the source. Strokes and bitmap are the same instances as the source's. Tags are not
			// carried over.
			this.id = Guid.NewGuid().ToString();
			this.Name = source.Name;
			this.DirectoryPath = source.DirectoryPath;
			this.LoadedTime = source.LoadedTime;
			this.strokes = source.strokes;
			this.bitmapSource = source.bitmapSource;
			this.scalingMode = source.scalingMode;
		}
		/// <summary>
		/// Constructs a ScribbleIcon from the provided Xml node.
		/// </summary>
		/// <param name="node">The XmlNode to load from.</param>
		public ScribbleIcon(XmlNode node)
		{
			Load(node);
		}

		private StrokeCollection strokes;
		public StrokeCollection Strokes
		{
			get { return strokes; }
			set
			{
				// The caller's collection is copied, so later edits to it do not reach this icon.
				// The cached thumbnail is redrawn on next access.
				strokes = new StrokeCollection(value);
				rendered = false;
				highResolutionRendered = false;
			}
		}


		private BitmapSource bitmapSource;
		public BitmapSource BitmapSource
		{
			get { return bitmapSource; }
			set
			{
				if (bitmapSource != value)
				{
					// Frozen bitmaps are immutable and can be read from any thread.
					if (value != null && !value.IsFrozen)
						value.Freeze();

					bitmapSource = value;
				}
			}
		}

		/// <summary>
		/// Save the scribble to the file path
		/// </summary>
		internal void Save()
		{
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = false;
			using (XmlWriter writer = XmlWriter.Create(FilePath, settings))
			{
				writer.WriteStartDocument();
				Save(writer);
				writer.WriteEndDocument();
				writer.Close();
			}
		}
		/// <summary>
		/// Update the ScribbleIcon (reload), if the underlying file has been updated
		/// </summary>
		public void Update()
		{
			// use file update
			if (LoadedTime < File.GetLastWriteTime(FilePath))
			{
				Load();
			}
		}
		/// <summary>
		/// Load the scribble data from the associated XML file
		/// </summary>
		private void Load()
		{
			XmlDocument document = new XmlDocument();
			// With no resolver, the document cannot pull in external entities or DTDs.
			document.XmlResolver = null;
			document.Load(FilePath);
			// A file whose root is not scribbleIcon is read as a bare strokeCollection document.
			// Name, tags, scaling and bitmap then keep their current values.
			XmlNode node = document.SelectSingleNode(XmlNodeName);
			if (node != null)
			{
				Load(node);
			}
			else
			{
				// Assigns the field directly, so the Strokes setter's copy and reset are skipped.
				// OnLoaded clears the render flag instead.
				strokes = StrokesSerialiser.Load(FilePath);
				OnLoaded();
			}
		}

		protected virtual void OnLoaded()
		{
			// Local time, to match the local file time that Update compares it with.
			this.LoadedTime = DateTime.Now;
			this.rendered = false;
			this.highResolutionRendered = false;
		}

		protected DateTime LoadedTime { get; set; }

		/// <summary>
		/// Shortcut to the XmlNodeName that stores strokeCollections
		/// </summary>
		public static string XmlNodeName {  get { return "scribbleIcon"; } }
		/// <summary>
		/// Save the Scribble Icon to an XmlWriter at the appropriate state.
		/// </summary>
		/// <param name="writer">The XmlWriter to save the icon to.</param>
		public void Save(XmlWriter writer)
		{
			writer.WriteStartElement(XmlNodeName);

			writer.WriteAttributeString("id", this.Id);

			// When the name is empty it is not written. Loading such a file leaves Name unchanged.
			if (!string.IsNullOrEmpty(Name))
				writer.WriteAttributeString("name", Name);

			// Written as the enum name, which Load parses back.
			writer.WriteAttributeString("scaling", scalingMode.ToString());

			writer.WriteStartElement("tags");
			foreach (var tag in Tags)
			{
				writer.WriteElementString("tag", tag);
			}
			writer.WriteEndElement();

			// Both strokes and a bitmap may be written. Rendering uses the strokes whenever they
			// are present.
			if (Strokes != null)
			{
				StrokesSerialiser.Save(writer, this.Strokes);
			}

			if (BitmapSource != null)
				SaveBitmapSource(writer);

			writer.WriteEndElement();
		}

		private void SaveBitmapSource(XmlWriter writer)
		{
			byte[] array = ConvertBitmapSourceToByteArray(BitmapSource);
			writer.WriteStartElement("bitmap");
			writer.WriteBase64(array, 0, array.Length);
			writer.WriteEndElement();
		}

		private byte[] ConvertBitmapSourceToByteArray(BitmapSource imageSource)
		{
			BitmapSource scaledSource = imageSource;

			// Above 5,000,000 pixels the image is shrunk to fit 1920x1080, keeping its aspect
			// ratio. For example, 4000x3000 gives ratios of 0.48 and 0.36, so Letterbox takes 0.36
			// and the result is 1440x1080. A 2560x1440 image (3.7M pixels) is kept as is.
			if (imageSource.PixelWidth * imageSource.PixelHeight > 5000000) // Arbitrary pixel count of 5,000,000 or 5Mpix
			{
				// NOTE: this is arbitrary, but needs to be large as accepting 1920x1080 so no re-scale in this case
				ValueTuple<double, double> transform = GetTransformScale(new ValueTuple<double, double>(1920,1080), new ValueTuple<double, double>(imageSource.PixelWidth, imageSource.PixelHeight), IconScalingMode.Letterbox, false);
				scaledSource = ScaleBitmap(imageSource, transform);
			}

			MemoryStream memStream = new MemoryStream();
			PngBitmapEncoder encoder = new PngBitmapEncoder();
			BitmapFrame outputFrame = BitmapFrame.Create(scaledSource);
			encoder.Frames.Add(outputFrame);
			encoder.Save(memStream);
			return memStream.ToArray();
		}

		/// <summary>
		/// Uses this icon's own mode and allows enlargement.
		/// </summary>
		protected ValueTuple<double,double> GetTransformScale(ValueTuple<double,double> maximum, ValueTuple<double,double> current)
		{
			return GetTransformScale(maximum, current, scalingMode, true);
		}

		/// <summary>
		/// Returns x and y multipliers that map current onto maximum. Stretch uses both ratios as
		/// they are. Fill takes the larger ratio, so the result covers maximum and may overflow it.
		/// Letterbox takes the smaller ratio, so the result fits entirely inside. When allowZoomIn
		/// is false, an axis where maximum exceeds current uses a ratio of 1.
		/// </summary>
		protected ValueTuple<double,double> GetTransformScale(ValueTuple<double,double> maximum, ValueTuple<double,double> current, IconScalingMode scalingMode, bool allowZoomIn)
		{
			if (scalingMode == IconScalingMode.None)
				return new ValueTuple<double,double>(1.0, 1.0);

			// if zooming in not allowed, then if the maximum is larger than the current, use it
			double horzRatio = (!allowZoomIn && maximum.Item1 > current.Item1) ? 1 : maximum.Item1 / current.Item1;
			double vertRatio = (!allowZoomIn && maximum.Item2 > current.Item2) ? 1 : maximum.Item2 / current.Item2;
			if (scalingMode == IconScalingMode.Stretch)
			{
				return new ValueTuple<double, double>(horzRatio, vertRatio);
			}
			else if (scalingMode == IconScalingMode.Fill)
			{
				if (horzRatio < vertRatio)
					return new ValueTuple<double, double>(vertRatio, vertRatio);
				else
					return new ValueTuple<double, double>(horzRatio, horzRatio);
			}
			else if (scalingMode == IconScalingMode.Letterbox)
			{
				if (horzRatio < vertRatio)
					return new ValueTuple<double, double>(horzRatio, horzRatio);
				else
					return new ValueTuple<double, double>(vertRatio, vertRatio);
			}
			else
				throw new ArgumentException("Unknown IconScalingMode");
		}

		private static BitmapSource ScaleBitmap(BitmapSource source, ValueTuple<double,double> scale)
		{
			// Scales within 0.0001 of 1 return the source unchanged rather than wrapping it in a
			// transform.
			if (scale.Item1 > 0.9999 && scale.Item1 < 1.0001 && scale.Item2 > 0.9999 && scale.Item2 < 1.0001)
				return source;

			var scaleTransform = new TransformedBitmap();
			scaleTransform.BeginInit();
			scaleTransform.Source = source;
			var tg = new TransformGroup();
			tg.Children.Add(new ScaleTransform(scale.Item1,scale.Item2));
			scaleTransform.Transform = tg;
			scaleTransform.EndInit();
			return scaleTransform;

		}
		private void Load(XmlNode node)
		{
			if (node == null || node.Name != XmlNodeName)
				throw new ApplicationException("Failed to load unknown node");

			XmlNode attr = node.SelectSingleNode("@id");
			if (attr != null)
			{
				this.id = attr.Value;
			}
			else
				throw new ApplicationException("Failed to read Id for ScribbleIcon");

			attr = node.SelectSingleNode("@name");
			if (attr != null)
			{
				this.Name = attr.Value;
			}

			// The existing list is cleared and refilled in place, so no Tags change notification
			// is raised.
			Tags.Clear();
			foreach (XmlNode tag in node.SelectNodes("tags/tag"))
			{
				Tags.Add(tag.InnerText);
			}

			XmlAttribute scalingAttr = node.Attributes["scaling"];
			if (scalingAttr == null || !Enum.TryParse<IconScalingMode>(scalingAttr.Value, out scalingMode))
			{
				scalingMode = IconScalingMode.Letterbox;
			}

			// If there is no strokeCollection element, strokes are null and rendering falls back
			// to the bitmap.
			strokes = StrokesSerialiser.Load(node.SelectSingleNode("strokeCollection"));

			// Goes through the property so that the loaded bitmap is frozen.
			this.BitmapSource = LoadBitmapSource(node.SelectSingleNode("bitmap"));

			OnLoaded();
		}

		private BitmapSource LoadBitmapSource(XmlNode xmlNode)
		{
			if (xmlNode != null)
			{
				byte[] array = Convert.FromBase64String(xmlNode.InnerText);
				BitmapImage result = new BitmapImage();
				result.BeginInit();
				result.StreamSource = new MemoryStream(array);
				result.EndInit();
				return result;
			}
			return null;
		}

		private bool rendered = false;
		private ImageSource imageSource;
		private ImageSource imageSourceHighResolution;
		private bool highResolutionRendered = false;
		/// <summary>
		/// The rendered image for this scribble. Note that this is normal resolution regardless
		/// </summary>
		public ImageSource ImageSource
		{
			get
			{
				// The thumbnail is drawn once and cached. The Strokes setter and OnLoaded clear
				// the flag so it is redrawn.
				if (!rendered)
					Render();

				return imageSource;
			}
			protected set
			{
				if (imageSource != value)
				{
					imageSource = value;
					OnPropertyChanged("ImageSource");
				}
			}
		}
		/// <summary>
		///  Not the preferred representation, but required for RDP support.
		/// </summary>
		public ImageSource ImageSourceHighResolution
		{
			get
			{
				if (!highResolutionRendered)
					RenderHighResolution();

				return imageSourceHighResolution;
			}
			protected set
			{
				if (imageSourceHighResolution != value)
				{
					imageSourceHighResolution = value;
					OnPropertyChanged("ImageSourceHighResolution");
				}
			}
		}

		/// <summary>
		/// This is the ink canvas size that strokes are drawn in. Thumbnails are half of it,
		/// 217x104.
		/// </summary>
		private static Size nativeSize = new Size(434, 208);
		private static Rect inkCanvasDefaultViewBox = new Rect(new Point(), nativeSize);
		public static int IconWidth { get { return (int)nativeSize.Width; } }
		public static int IconHeight { get { return (int)nativeSize.Height; } }

		public IconScalingMode ScalingMode
		{
			get { return scalingMode; }
			set
			{
				if (scalingMode != value)
				{
					scalingMode = value;
					rendered = false;
					OnPropertyChanged("ScalingMode");
					OnPropertyChanged("ImageSource");
				}
			}
		}

		public void Render()
		{
			// The flag is set before drawing, so a failed render is not retried until the flag is
			// reset.
			rendered = true;

			var width  = IconWidth/2;
			var height = IconHeight / 2;

			RenderTargetBitmap bitmapSource = Render(width, height);

			ImageSource = bitmapSource;
		}

		public RenderTargetBitmap Render(int width, int height)
		{
			RenderTargetBitmap bitmapSource = null;

			if (Strokes != null)
			{
				// Example: a 300x100 target in Letterbox mode gives ratios of 0.691 and 0.481, so
				// both axes use 0.481. The bitmap is then min(300, 208.8) by min(100, 100), which
				// truncates to 208x100. The bitmap is never larger than the requested size.
				var consideredScale = GetTransformScale(new ValueTuple<double, double>(width, height), new ValueTuple<double, double>(inkCanvasDefaultViewBox.Width, inkCanvasDefaultViewBox.Height));

				var scaleWidth = consideredScale.Item1;
				var scaleHeight = consideredScale.Item2;

				bitmapSource = PrepareImageSource((int)Math.Min(width, inkCanvasDefaultViewBox.Width * scaleWidth), (int)Math.Min(height, inkCanvasDefaultViewBox.Height * scaleHeight));
				DrawingVisual drawingVisual = new DrawingVisual();
				using (DrawingContext drawingContext = drawingVisual.RenderOpen())
				{
					// The scale is pushed before the clip, so the clip is in canvas units, not
					// output pixels.
					drawingContext.PushTransform(new ScaleTransform(scaleWidth, scaleHeight));
					drawingContext.PushClip(new RectangleGeometry(inkCanvasDefaultViewBox));
					Strokes.Draw(drawingContext);
					// Two pops, matching the clip and the transform.
					drawingContext.Pop();
					drawingContext.Pop();
				}
				bitmapSource.Render(drawingVisual);
				if (!bitmapSource.IsFrozen)
					bitmapSource.Freeze();
			}
			else if (BitmapSource != null)
			{
				bitmapSource = PrepareImageSource(width, height);
				DrawingVisual drawingVisual = new DrawingVisual();
				using (DrawingContext drawingContext = drawingVisual.RenderOpen())
				{
					// Unlike strokes, a bitmap always fills the full requested size, and the
					// brush's Stretch applies the scaling mode.
					var imageBrush = new ImageBrush(BitmapSource) { Stretch = IconScalingToStretch(scalingMode) };

					drawingContext.DrawRectangle(imageBrush, null, new Rect(0, 0, width, height));
				}
				bitmapSource.Render(drawingVisual);
				if (!bitmapSource.IsFrozen)
					bitmapSource.Freeze();
			}

			return bitmapSource;
		}

		public void RenderToPng(int width, int height, Stream outputStream)
		{
			var imageSource = Render(width, height);

			PngBitmapEncoder encoder = new PngBitmapEncoder();
			encoder.Frames.Add(BitmapFrame.Create(imageSource));
			encoder.Save(outputStream);
		}

		public void RenderHighResolution()
		{
			highResolutionRendered = true;

			// Strokes take precedence over the bitmap, as in Render.
			if (Strokes != null)
			{
				var drawingGroup = new DrawingGroup();
				using (DrawingContext dc = drawingGroup.Open())
				{
					// The transparent rectangle makes the drawing's bounds the full 434x208 view
					// box, so the image keeps that size and offset even when the strokes do not
					// reach its edges.
					dc.DrawRectangle(Brushes.Transparent, null, inkCanvasDefaultViewBox);
					dc.PushClip(new RectangleGeometry(inkCanvasDefaultViewBox));
					Strokes.Draw(dc);
					dc.Pop();
				}

				ImageSourceHighResolution = new DrawingImage(drawingGroup);

				if (!imageSourceHighResolution.IsFrozen)
					imageSourceHighResolution.Freeze();
			}
			else if (BitmapSource != null)
			{ 
				// This is the same instance as BitmapSource, already frozen by its setter.
				ImageSourceHighResolution = BitmapSource;
				if (!imageSourceHighResolution.IsFrozen)
					imageSourceHighResolution.Freeze();

			}
		}

		private RenderTargetBitmap PrepareImageSource(int width, int height)
		{
			// At 96 DPI, one pixel equals one device-independent unit.
			return new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Default);
		}

		#region Property Change Notifications

		/// <summary>
		/// Event handler for when a property is changed on a ScribbleIcon
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Event invoker for PropertyChanged
		/// </summary>
		/// <param name="propertyName">The property that was changed.</param>
		protected void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion

		// support using the native semantics if required
		public Stretch ScalingModeAsStretch
		{
			get { return IconScalingToStretch(scalingMode); }
		}

		/// <summary>
		/// Letterbox maps to Uniform, Fill to UniformToFill, and Stretch to Fill.
		/// </summary>
		private static Stretch IconScalingToStretch(IconScalingMode mode)
		{
			switch (mode)
			{
				case IconScalingMode.None:
					return Stretch.None;
				case IconScalingMode.Letterbox:
					return Stretch.Uniform;
				case IconScalingMode.Fill:
					return Stretch.UniformToFill;
				case IconScalingMode.Stretch:
					return Stretch.Fill;
				default:
					throw new ArgumentException("Invalid IconScalingMode");
			}
		}
	}
}
