using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

using Weltezo.Acw.Ai;
using Weltezo.Acw.Titan.Media;

namespace Weltezo.Titan.Controllers.Media
{
	/// <summary>
	/// Helper class for managing or querying Media or Media folders.
	/// </summary>
	public static class MediaHelper
	{
		/// <summary>
		/// The different filesystem attributes that we should hide from the media folder lists.
		/// </summary>
		private const FileAttributes IgnoreableFolders = FileAttributes.Hidden | FileAttributes.System | FileAttributes.Temporary | FileAttributes.NotContentIndexed;

		/// <summary>
		/// The different filesystem attributes that we should hide from the media file lists.
		/// </summary>
		private const FileAttributes IgnoreableFiles = FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System | FileAttributes.Temporary | FileAttributes.NotContentIndexed;

		/// <summary>
		/// The set of all the specific image extension types.
		/// </summary>
		private static readonly HashSet<string> ImageTypes = new HashSet<string>
		{
			".art", ".bmp", ".cmx", ".cod", ".dib", ".gif", ".ico", ".ief", ".jfif", ".jpe", ".jpeg", ".jpg", 
			".kdc", ".mac", ".pbm", ".pct", ".pgm", ".pic", ".pict", ".png", ".pnm", ".pnt", ".pntg", ".pnz", 
			".ppm", ".qti", ".qtif", ".ras", ".rf", ".rgb", ".svg", ".tif", ".tiff", ".tga", ".wbmp", ".wdp", 
			".webp", ".xbm", ".xpm", ".xwd"
		};

		/// <summary>
		/// The set of all the specific video extension types.
		/// </summary>
		private static readonly HashSet<string> VideoTypes = new HashSet<string>
		{
			".3g2", ".3gp", ".3gp2", ".3gpp", ".asf", ".asr", ".asx", ".avi", ".axv", ".dif", ".divx", ".dv", 
			".flv", ".ivf", ".lsf", ".lsx", ".m1v", ".m2t", ".m2ts", ".m2v", ".m4v", ".mod", ".mov", ".movie", 
			".mp2", ".mp2v", ".mp4", ".mp4v", ".mpa", ".mpe", ".mpeg", ".mpg", ".mpv2", ".mqv", ".mts", ".nsc", 
			".ogv", ".qt", ".ts", ".tts", ".vbk", ".webm", ".wm", ".wmp", ".wmv", ".wmx", ".wvx"
		};

		/// <summary>
		/// Is this IMAGE extension type?
		/// </summary>
		/// <param name="file"></param>
		/// <returns></returns>
		public static bool IsImageFile(this FileInfo file)
		{
			return IsImageExtension(file.Extension);
		}


		/// <summary>
		/// Is this path for an IMAGE file?
		/// </summary>
		/// <param name="filePath"></param>
		/// <returns></returns>
		public static bool IsPathForImageFile(this string filePath)
		{
			return IsImageExtension(Path.GetExtension(filePath));;
		}


		/// <summary>
		/// Is this IMAGE extension type?
		/// </summary>
		/// <param name="ext"></param>
		/// <returns></returns>
		public static bool IsImageExtension(string ext)
		{
			// Path.GetExtension returns an empty string for a name without an extension, and null
			// for a null path. Both give false.
			if (string.IsNullOrEmpty(ext)) return false;

			// Accepts "png" or ".png". The set compares case-sensitively, so the extension is
			// lowercased first.
			if (!ext.StartsWith(".")) ext = "." + ext;

			return ImageTypes.Contains(ext.ToLower());
		}


		/// <summary>
		/// Is this VIDEO extension type?
		/// </summary>
		/// <param name="file"></param>
		/// <returns></returns>
		public static bool IsVideoFile(this FileInfo file)
		{
			return IsVideoExtension(file.Extension);
		}


		/// <summary>
		/// Is this path for a VIDEO file?
		/// </summary>
		/// <param name="filePath"></param>
		/// <returns></returns>
		public static bool IsPathForVideoFile(this string filePath)
		{
			return IsVideoExtension(Path.GetExtension(filePath));;
		}



		/// <summary>
		/// Is this VIDEO extension type?
		/// </summary>
		/// <param name="ext"></param>
		/// <returns></returns>
		private static bool IsVideoExtension(string ext)
		{
			if (string.IsNullOrEmpty(ext)) return false;

			if (!ext.StartsWith(".")) ext = "." + ext;

			return VideoTypes.Contains(ext.ToLower());
		}


		/// <summary>
		/// Is this MEDIA file extension type?
		/// </summary>
		/// <param name="file"></param>
		/// <returns></returns>
		public static bool IsMediaFile(this FileInfo file)
		{
			return IsMediaExtension(file.Extension);
		}


		/// <summary>
		/// Is this path for a MEDIA file?
		/// </summary>
		/// <param name="filePath"></param>
		/// <returns></returns>
		public static bool IsPathForMediaFile(this string filePath)
		{
			return IsMediaExtension(Path.GetExtension(filePath));;
		}



		/// <summary>
		/// Is this MEDIA extension type?
		/// </summary>
		/// <param name="ext"></param>
		/// <returns></returns>
		private static bool IsMediaExtension(string ext)
		{
			if (string.IsNullOrEmpty(ext)) return false;

			if (!ext.StartsWith(".")) ext = "." + ext;

			return ImageTypes.Contains(ext.ToLower()) || VideoTypes.Contains(ext.ToLower());
		}
		
		
		/// <summary>
		/// Returns the file size, in bytes, as an SI-formatted unit (e.g., "1.34MB" instead of "1400000")
		/// </summary>
		/// <param name="fileSizeBytes">The size of the file (in bytes) to be converted</param>
		/// <returns></returns>
		public static string GetFileSize(ulong fileSizeBytes)
		{
			return GetFileSize(fileSizeBytes, true);
		}

		/// <summary>
		/// Returns the file size, in bytes, as an SI-formatted unit (e.g., "1.34MB" instead of "1400000").
		/// The presence and size of units can be controlled with the second parameter.
		/// </summary>
		/// <param name="fileSizeBytes">The size of the file (in bytes) to be converted</param>
		/// <param name="units"><c>false</c> if units are not to be formatted and included in the result</param>
		/// <returns></returns (e.g., "1.34M" instead of "1400000").</returns>
		public static string GetFileSize(ulong fileSizeBytes, bool units)
		{
			int ignored;
			return GetFileSize(fileSizeBytes, units, out ignored);
		}

		/// <summary>
		/// Returns the file size, in bytes, as an SI-formatted unit (e.g., "1.34MB" instead of "1400000").
		/// The presence and size of units can be controlled with the second parameter.
		/// Also return the unit index the result is calculated in.
		/// </summary>
		/// <param name="fileSizeBytes">The size of the file (in bytes) to be converted</param>
		/// <param name="units"><c>false</c> if units are not to be formatted and included in the result</param>
		/// <returns></returns (e.g., "1.34M" instead of "1400000").</returns>
		public static string GetFileSize(ulong fileSizeBytes, bool units, out int sizeUnitIndex)
		{
			double dSize = fileSizeBytes;
			sizeUnitIndex = 0;
			// Divides by 1024 while the value is strictly greater, so exactly 1024 stays "1024
			// Bytes". For example, 1400000 becomes 1367.19 and then 1.34, giving "1.34 MB". Even
			// the largest ulong stops at index 6, which stays inside byteSizes.
			while (dSize > byteBase)
			{
				dSize /= byteBase;
				++sizeUnitIndex;
			}
			// "0.##" keeps at most two decimals and drops trailing zeros. Each unit string already
			// starts with a space.
			return string.Format("{0:0.##}{1}", dSize, units ? byteSizes[sizeUnitIndex] : string.Empty);
		}

		/// <summary>
		///  Returns the file size, in bytes, as an SI-formatted unit (e.g., "1.34MB" instead of "1400000").
		///  The presence and size of units can be controlled with the second parameter.
		///  Also force create the result in a particular unit index.
		/// </summary>
		/// <param name="fileSizeBytes">The size of the file (in bytes) to be converted</param>
		/// <param name="units"><c>false</c> if units are not to be formatted and included in the result</param>
		/// <param name="sizeUnitIndex">The size unit index we wish to create the result with</param>
		/// <returns>A string representing the memory size with an appropriate SI-unit</returns>
		public static string GetFileSize(ulong fileSizeBytes, bool units, int sizeUnitIndex)
		{
			// No rescaling happens here. 1536 at index 1 gives "1.5 KB", and 500 at index 2 gives
			// "0 MB". With units on, an index outside 0-8 throws IndexOutOfRangeException.
			double dSize = fileSizeBytes / Math.Pow(byteBase, sizeUnitIndex);
			return string.Format("{0:0.##}{1}", dSize, units ? byteSizes[sizeUnitIndex] : string.Empty);
		}


		/// <summary>
		/// The ordered list of size units
		/// </summary>
		private static readonly string[] byteSizes = new[] { " Bytes", " KB", " MB", " GB", " TB", " PB", " EB", " ZB", " YB" };


		/// <summary>
		/// The divisor used to convert to each subunit
		/// </summary>
		private const double byteBase = 1024.0;


		/// <summary>
		/// Scan the folder at the given path and return a new 
		/// <see cref="MediaFolderInformation"/> object what represents.
		/// </summary>
		/// <param name="path">The absolute path to the folder we wish to scan.</param>
		/// <returns>A new <see cref="MediaFolderInformation"/> object representing the targetted folder.</returns>
		public static MediaFolderInformation GetMediaFolderInfo(string path)
		{
			var dirInfo = new DirectoryInfo(path);

			if (dirInfo.Exists)
			{
				// Only existing folders are scanned; a missing one gives null. Both lists are
				// deferred: the padding width is fixed here, but the folder is read again each
				// time Folders or Files is iterated. Read-only files are left out; read-only
				// folders are kept.
				return new MediaFolderInformation(path)
				{
					// Don't include system or other hidden folders
					Folders = dirInfo.EnumerateDirectories()
						.Where(d => (d.Attributes & IgnoreableFolders) == 0)
						.OrderByAlphaNumeric(d => d.Name),
					// Don't include system or other hidden files
					// Only include media files
					Files = dirInfo.EnumerateFiles()
						.Where(f => (f.Attributes & IgnoreableFiles) == 0 && f.IsMediaFile())
						.OrderByAlphaNumeric(f => f.Name)
				};
			}

			return null;
		}


		/// <summary>
		/// Order a list alphanumerically.
		/// E.g., Files, Files2, Files10 instead of Files10, File2, Files
		/// </summary>
		/// <typeparam name="T">The type of objects in the list</typeparam>
		/// <param name="source">The list of objects</param>
		/// <param name="selector">A function that returns a representative string, given one of the objects</param>
		public static IOrderedEnumerable<T> OrderByAlphaNumeric<T>(this IEnumerable<T> source, Func<T, string> selector)
		{
			// Finds the longest run of digits across all names, so every number can be padded to
			// the same width. With no digits, or no items, Max yields null and the width becomes
			// 0, which leaves names unchanged. The source is iterated twice: once here and once
			// when sorted.
			var maxNumberLength = source.SelectMany(i => Regex.Matches(selector(i), @"\d+").Cast<Match>().Select(m => (int?)m.Value.Length)).Max().GetValueOrDefault();
			// Pads each digit run with zeros so a plain string sort orders numbers by value. With
			// width 2, "Files2" sorts as "Files02", before "Files10". Runs such as "7" and "007"
			// pad to the same key, so they tie.
			return source.OrderBy(i => Regex.Replace(selector(i), @"\d+", m => m.Value.PadLeft(maxNumberLength, '0')));
		}



		/// <summary>
		/// Shortcut for quickly determining if an item is either Surface or ModularLED output.
		/// </summary>
		/// <param name="item">The item to be queried</param>
		/// <returns>true if the item is of either the Surface or ModularLED types.</returns>
		public static bool IsSurface(this TitanSurfaceItemType item)
		{
			switch (item)
			{
				case TitanSurfaceItemType.Screen:
				case TitanSurfaceItemType.Projector:
				case TitanSurfaceItemType.ModularLED:
					return true;

				default:
					return false;
			}
		}


		/// <summary>
		/// Convert this <see cref="TitanSurfaceItemType"/> (InputLists) into a <see cref="TitanSurfaceType"/>
		/// </summary>
		/// <param name="itemType">The item to convert</param>
		/// <returns>The converted <see cref="TitanSurfaceType"/> value</returns>
		public static TitanSurfaceType ToTitanSurfaceType(this TitanSurfaceItemType itemType)
		{
			switch (itemType)
			{
				case TitanSurfaceItemType.Screen:
					return TitanSurfaceType.Screen;

				case TitanSurfaceItemType.Projector:
					return TitanSurfaceType.Projector;

				case TitanSurfaceItemType.ModularLED:
					return TitanSurfaceType.ModularLED;

				default:
					// Item types other than the three listed give -1 cast to TitanSurfaceType
					// rather than throwing.
					return (TitanSurfaceType)(-1);
			}
		}


		/// <summary>
		/// Convert from a <see cref="TitanSurfaceType"/> to a <see cref="TitanSurfaceItemType"/> (InputLists)
		/// </summary>
		/// <param name="surfaceType">The type to convert</param>
		/// <returns>The converted <see cref="TitanSurfaceItemType"/> value</returns>
		public static TitanSurfaceItemType ToTitanSurfaceItemType(this TitanSurfaceType surfaceType)
		{
			switch (surfaceType)
			{
				case TitanSurfaceType.Screen:
					return TitanSurfaceItemType.Screen;

				case TitanSurfaceType.Projector:
					return TitanSurfaceItemType.Projector;

				case TitanSurfaceType.ModularLED:
					return TitanSurfaceItemType.ModularLED;

				default:
					// The three mapped types convert back and forth unchanged. Screen pairs with
					// Surface.
					return TitanSurfaceItemType.None;
			}
		}


		/// <summary>
		/// Given this <see cref="Size"/> representation, return the matching enum value for the default
		/// resolution value.
		/// </summary>
		/// <param name="size">The size value to convert</param>
		/// <returns>The default resolution enum value that matches the given size or <see cref="TitanSurfaceDefaultResolutions.None"/> if no 
		/// default or transposed default value could be found that matches.</returns>
		public static TitanSurfaceDefaultResolutions GetDefaultSurfaceResolution(this Size size)
		{
			const int test1Width = 640;
			const int test1Height = 480;
			// Portrait sizes match too, so 1080x1920 maps to Resolution1920x1080. Converting back
			// with GetSizeOfDefaultResolution gives 1920x1080, so orientation is lost.
			if ((size.Width == test1Width && size.Height == test1Height) || (size.Height == test1Width && size.Width == test1Height))
			{
				return TitanSurfaceDefaultResolutions.Resolution640x480;
			}

			const int test2Width = 1280;
			const int test2Height = 720;
			if ((size.Width == test2Width && size.Height == test2Height) || (size.Height == test2Width && size.Width == test2Height))
			{
				return TitanSurfaceDefaultResolutions.Resolution1280x720;
			}

			const int test3Width = 1280;
			const int test3Height = 960;
			if ((size.Width == test3Width && size.Height == test3Height) || (size.Height == test3Width && size.Width == test3Height))
			{
				return TitanSurfaceDefaultResolutions.Resolution1280x960;
			}
			
			const int test4Width = 1920;
			const int test4Height = 1080;
			if ((size.Width == test4Width && size.Height == test4Height) || (size.Height == test4Width && size.Width == test4Height))
			{
				return TitanSurfaceDefaultResolutions.Resolution1920x1080;
			}
			
			const int test5Width = 2048;
			const int test5Height = 1152;
			if ((size.Width == test5Width && size.Height == test5Height) || (size.Height == test5Width && size.Width == test5Height))
			{
				return TitanSurfaceDefaultResolutions.Resolution2048x1152;
			}
			
			const int test6Width = 3840;
			const int test6Height = 2160;
			if ((size.Width == test6Width && size.Height == test6Height) || (size.Height == test6Width && size.Width == test6Height))
			{
				return TitanSurfaceDefaultResolutions.Resolution3840x2160;
			}
			
			const int test7Width = 4096;
			const int test7Height = 2304;
			if ((size.Width == test7Width && size.Height == test7Height) || (size.Height == test7Width && size.Width == test7Height))
			{
				return TitanSurfaceDefaultResolutions.Resolution4096x2304;
			}
			
			const int test8Width = 7680;
			const int test8Height = 4320;
			if ((size.Width == test8Width && size.Height == test8Height) || (size.Height == test8Width && size.Width == test8Height))
			{
				return TitanSurfaceDefaultResolutions.Resolution7680x4320;
			}

			// Only exact matches count. A size that is off by one pixel gives None.
			return TitanSurfaceDefaultResolutions.None;
		}


		/// <summary>
		/// Given a <see cref="TitanSurfaceDefaultResolutions"/> enum value, 
		/// return the <see cref="Size"/> representation of the value.
		/// </summary>
		/// <param name="resolution">The resolution enum value to convert.</param>
		/// <returns>
		/// The converted <see cref="Size"/> for the enum value. If the given value
		/// is <see cref="TitanSurfaceDefaultResolutions.None"/>, the returned size will
		/// forced to (0, 0).
		/// </returns>
		public static Size GetSizeOfDefaultResolution(this TitanSurfaceDefaultResolutions resolution)
		{
			switch (resolution)
			{
				case TitanSurfaceDefaultResolutions.Resolution640x480:
					return new Size(640, 480);

				case TitanSurfaceDefaultResolutions.Resolution1280x720:
					return new Size(1280, 720);

				case TitanSurfaceDefaultResolutions.Resolution1280x960:
					return new Size(1280, 960);

				case TitanSurfaceDefaultResolutions.Resolution1920x1080:
					return new Size(1920, 1080);

				case TitanSurfaceDefaultResolutions.Resolution2048x1152:
					return new Size(2048, 1152);

				case TitanSurfaceDefaultResolutions.Resolution3840x2160:
					return new Size(3840, 2160);

				case TitanSurfaceDefaultResolutions.Resolution4096x2304:
					return new Size(4096, 2304);

				case TitanSurfaceDefaultResolutions.Resolution7680x4320:
					return new Size(7680, 4320);

				default:
					// None and any other value give an empty size.
					return new Size(0, 0);
			}
		}


		/// <summary>
		/// Convert the ID value to an ARGB color as an unsigned int.
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public static uint IdToARGB(this int id)
		{
			// Convert the ID to unsigned
			uint numId = (uint)id;

			// These shift, add and xor steps scatter the id's bits, so neighbouring ids get
			// unrelated colours. They depend on uint arithmetic wrapping in an unchecked context.
			// A negative id is used by its bit pattern.
			numId += (numId << 12) + 0x7ed55d16;
			numId = (numId ^ 0xc761c23c) ^ (numId >> 19);
			numId = (numId + 0x165667b1) + (numId << 5);
			numId = (numId + 0xd3a2646c) ^ (numId << 9);
			numId = (numId + 0xfd7046c5) + (numId << 3);
			numId = (numId ^ 0xb55a4f09) ^ (numId >> 16);

			// Seperate the id into RGB bytes
			byte r = (byte)numId;
			// Green and blue are taken from bits 10-17 and 20-27 of the hash, so the three
			// channels do not overlap.
			byte g = (byte)(numId >> 10);
			byte b = (byte)(numId >> 20);
			byte targetSum = 175;

			// Check if the sum is OK, if not, push to full strength the dominant color
			uint sum = (((uint)r << 1) + r + ((uint)g * 4) + b) >> 3;	// Converted calculation of r * 0.3 + g * 0.59 + 0.11 * b
			// (3r + 4g + b) / 8 approximates brightness, in the range 0-255. Colours darker than
			// 175 get their strongest channel raised to 255, with the others scaled by the same
			// ratio. For example, r=100, g=50, b=20 gives 65, which becomes r=255, g=127, b=51.
			if (sum < targetSum)
			{
				// When no channel is strictly largest, the else branch scales against blue.
				if (r > g && r > b)
				{
					g = (byte)(255.0 * (g / (double)r));
					b = (byte)(255.0 * (b / (double)r));
					r = (byte)255;
				}
				else if (g > r && g > b)
				{
					r = (byte)(255.0 * (r / (double)g));
					b = (byte)(255.0 * (b / (double)g));
					g = (byte)255;
				}
				else
				{
					r = (byte)(255.0 * (r / (double)b));
					g = (byte)(255.0 * (g / (double)b));
					b = (byte)255;
				}
			}

			// Packed as 0xAARRGGBB, always with full alpha.
			return 0xff000000u | ((uint)r << 16) | ((uint)g <<8) | b;
		}
	}
}
