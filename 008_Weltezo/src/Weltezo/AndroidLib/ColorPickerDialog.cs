/*
 * Binds a managed Dialog subclass to its Java class through JNI. The public constructor builds the
 * Java object, and the class handle and constructor ID are kept in static fields so later
 * instances reuse them.
 */
using System;
using Android.App;
using Android.Content;
using Android.Runtime;

namespace Weltezo.AndroidLib
{
	/// <summary>
	/// Binds the managed type to the Java colour picker dialog, which calls its listener's
	/// colorChanged with the colour picked.
	/// </summary>
	[Register("com/weltezo/androidlib/ColorPickerDialog", DoNotGenerateAcw = true)]
	public class ColorPickerDialog : Dialog
	{
		[Register("com/weltezo/androidlib/ColorPickerDialog$OnColorChangedListener", "", "")]
		public interface IOnColorChangedListener : IJavaObject, IDisposable
		{
			[Register("colorChanged", "(I)V", "")]
			void ColorChanged(int p0);
		}

		internal static IntPtr java_class_handle;

		private static IntPtr id_ctor;

		/// <summary>
		/// java_class_handle is passed by ref, so the class lookup is kept in that field.
		/// </summary>
		internal static IntPtr class_ref => JNIEnv.FindClass("com/weltezo/androidlib/ColorPickerDialog", ref java_class_handle);

		protected override IntPtr ThresholdClass => class_ref;

		protected override Type ThresholdType => typeof(ColorPickerDialog);

		protected ColorPickerDialog(IntPtr javaReference, JniHandleOwnership transfer)
			: base(javaReference, transfer)
		{
		}

		[Register(".ctor", "(Landroid/content/Context;Lcom/weltezo/androidlib/ColorPickerDialog$OnColorChangedListener;I)V", "")]
		public unsafe ColorPickerDialog(Context p0, IOnColorChangedListener p1, int p2)
			: base(IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// Same creation as StrokeWidthDialog: a subclass makes its own Java type.
			if (Handle == IntPtr.Zero)
			{
				// This must match the Register signature on the constructor: Context, listener,
				// int, returning void.
				const string signature = "(Landroid/content/Context;Lcom/weltezo/androidlib/ColorPickerDialog$OnColorChangedListener;I)V";
				// Three JValue slots hold the arguments in signature order.
				JValue* ptr = stackalloc JValue[3];
				ptr[0] = new JValue(p0);
				ptr[1] = new JValue(p1);
				ptr[2] = new JValue(p2);
				// A managed subclass is created from its own type, so the Java object is of the
				// subclass's generated type and id_ctor is not used.
				if (GetType() != typeof(ColorPickerDialog))
				{
					SetHandle(JNIEnv.StartCreateInstance(GetType(), signature, ptr), JniHandleOwnership.TransferLocalRef);
					JNIEnv.FinishCreateInstance(Handle, signature, ptr);
					return;
				}
				if (id_ctor == IntPtr.Zero)
				{
					id_ctor = JNIEnv.GetMethodID(class_ref, "<init>", signature);
				}
				// StartCreateInstance allocates the object and FinishCreateInstance runs its
				// constructor; TransferLocalRef hands the local reference to this wrapper.
				SetHandle(JNIEnv.StartCreateInstance(class_ref, id_ctor, ptr), JniHandleOwnership.TransferLocalRef);
				JNIEnv.FinishCreateInstance(Handle, class_ref, id_ctor, ptr);
			}
		}
	}
}
