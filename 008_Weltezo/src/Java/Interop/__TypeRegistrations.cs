/*
 * Tells the Java interop type manager how to turn Java class names in one package into managed
 * types. RegisterPackages hands over the package prefix together with its lookup callback. The
 * callback builds its "javaName:managedName" table on first use, keeps it in a static field, and
 * resolves each name through Lookup.
 */
using System;

namespace Java.Interop
{
	internal class __TypeRegistrations
	{
		private static string[] package_com_weltezo_androidlib_mappings;

		public static void RegisterPackages()
		{
			// The prefix array and the converter array are paired by position, so both must keep
			// the same length and order.
			string[] array = new string[1] { "com/weltezo/androidlib" };
			TypeManager.RegisterPackages(array, new Converter<string, Type>[1] { lookup_com_weltezo_androidlib_package });
		}

		private static Type Lookup(string[] mappings, string javaType)
		{
			string text = TypeManager.LookupTypeMapping(mappings, javaType);
			// A Java name with no entry in the table gives null rather than an exception.
			if (text == null)
			{
				return null;
			}
			return Type.GetType(text);
		}

		private static Type lookup_com_weltezo_androidlib_package(string klass)
		{
			// The table is built on the first lookup, and every later call reuses the same array.
			if (package_com_weltezo_androidlib_mappings == null)
			{
				package_com_weltezo_androidlib_mappings = new string[8]
				{
					"com/weltezo/androidlib/ColorPickerDialog:Weltezo.AndroidLib.ColorPickerDialog",
					"com/weltezo/androidlib/ColorPickerDialog$ColorPickerView:Weltezo.AndroidLib.ColorPickerDialog/ColorPickerView",
					"com/weltezo/androidlib/MultiDirectionSlidingDrawer:Weltezo.AndroidLib.MultiDirectionSlidingDrawer",
					"com/weltezo/androidlib/MultiDirectionSlidingDrawer$DrawerToggler:Weltezo.AndroidLib.MultiDirectionSlidingDrawer/DrawerToggler",
					"com/weltezo/androidlib/MultiDirectionSlidingDrawer$SlidingHandler:Weltezo.AndroidLib.MultiDirectionSlidingDrawer/SlidingHandler",
					"com/weltezo/androidlib/StrokeWidthDialog:Weltezo.AndroidLib.StrokeWidthDialog",
					"com/weltezo/androidlib/TouchPaintActivity:Weltezo.AndroidLib.TouchPaintActivity",
					"com/weltezo/androidlib/TouchPaintView:Weltezo.AndroidLib.TouchPaintView"
				};
			}
			return Lookup(package_com_weltezo_androidlib_mappings, klass);
		}
	}
}
