/*
 * Binds a Java paint activity that implements both the color-picker listener and the stroke-width
 * listener. ColorChanged and WidthChanged forward to the Java methods, and their n_ counterparts
 * let calls made from Java reach managed overrides. ExtractBitmapResult is a static call that
 * obtains a Bitmap from a context and an intent. Method IDs and callback delegates are stored in
 * static fields on first use and reused afterwards.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;

namespace Weltezo.AndroidLib
{
	[Register("com/weltezo/androidlib/TouchPaintActivity", DoNotGenerateAcw = true)]
	public class TouchPaintActivity : Activity, ColorPickerDialog.IOnColorChangedListener, StrokeWidthDialog.IOnWidthChangedListener, IJavaObject, IDisposable
	{
		internal static IntPtr java_class_handle;

		/// <summary>
		/// Method ID of the no-argument Java constructor, looked up the first time the exact type
		/// is constructed.
		/// </summary>
		private static IntPtr id_ctor;

		private static Delegate cb_colorChanged_I;

		private static IntPtr id_colorChanged_I;

		private static IntPtr id_extractBitmapResult_Landroid_content_Context_Landroid_content_Intent_;

		private static Delegate cb_widthChanged_I;

		private static IntPtr id_widthChanged_I;

		internal static IntPtr class_ref => JNIEnv.FindClass("com/weltezo/androidlib/TouchPaintActivity", ref java_class_handle);

		protected override IntPtr ThresholdClass => class_ref;

		protected override Type ThresholdType => typeof(TouchPaintActivity);

		protected TouchPaintActivity(IntPtr javaReference, JniHandleOwnership transfer)
			: base(javaReference, transfer)
		{
		}

		[Register(".ctor", "()V", "")]
		public TouchPaintActivity()
			: base(IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// Skipped when a handle already exists, so no second Java object is made.
			if (!(Handle != IntPtr.Zero))
			{
				// A subclass is created through its own Java class and returns early; only the
				// exact type uses the cached constructor ID.
				if (GetType() != typeof(TouchPaintActivity))
				{
					SetHandle(JNIEnv.StartCreateInstance(GetType(), "()V"), JniHandleOwnership.TransferLocalRef);
					JNIEnv.FinishCreateInstance(base.Handle, "()V");
					return;
				}
				if (id_ctor == IntPtr.Zero)
				{
					id_ctor = JNIEnv.GetMethodID(class_ref, "<init>", "()V");
				}
				SetHandle(JNIEnv.StartCreateInstance(class_ref, id_ctor), JniHandleOwnership.TransferLocalRef);
				JNIEnv.FinishCreateInstance(base.Handle, class_ref, id_ctor);
			}
		}

		private static Delegate GetColorChanged_IHandler()
		{
			if (cb_colorChanged_I == null)
			{
				cb_colorChanged_I = JNINativeWrapper.CreateDelegate((Action<IntPtr, IntPtr, int>)n_ColorChanged_I);
			}
			return cb_colorChanged_I;
		}

		/// <summary>
		/// Called from Java with a borrowed handle, hence DoNotTransfer. GetObject finds the
		/// managed peer, and the virtual call reaches any managed override.
		/// </summary>
		private static void n_ColorChanged_I(IntPtr jnienv, IntPtr native__this, int p0)
		{
			GetObject<TouchPaintActivity>(jnienv, native__this, JniHandleOwnership.DoNotTransfer).ColorChanged(p0);
		}

		[Register("colorChanged", "(I)V", "GetColorChanged_IHandler")]
		public virtual unsafe void ColorChanged(int p0)
		{
			if (id_colorChanged_I == IntPtr.Zero)
			{
				id_colorChanged_I = JNIEnv.GetMethodID(class_ref, "colorChanged", "(I)V");
			}
			JValue* ptr = stackalloc JValue[1];
			ptr[0] = new JValue(p0);
			// For a subclass, a plain virtual call would land on the subclass's Java override.
			// That override calls back into managed code and would reach the override again. The
			// nonvirtual call instead targets this class's Java implementation.
			if (GetType() == ThresholdType)
			{
				JNIEnv.CallVoidMethod(base.Handle, id_colorChanged_I, ptr);
			}
			else
			{
				// In this branch the method ID is fetched on every call rather than cached.
				JNIEnv.CallNonvirtualVoidMethod(base.Handle, ThresholdClass, JNIEnv.GetMethodID(ThresholdClass, "colorChanged", "(I)V"), ptr);
			}
		}

		/// <summary>
		/// The Register attribute has no handler string because a static method cannot be
		/// overridden from managed code.
		/// </summary>
		[Register("extractBitmapResult", "(Landroid/content/Context;Landroid/content/Intent;)Landroid/graphics/Bitmap;", "")]
		public unsafe static Bitmap ExtractBitmapResult(Context p0, Intent p1)
		{
			if (id_extractBitmapResult_Landroid_content_Context_Landroid_content_Intent_ == IntPtr.Zero)
			{
				id_extractBitmapResult_Landroid_content_Context_Landroid_content_Intent_ = JNIEnv.GetStaticMethodID(class_ref, "extractBitmapResult", "(Landroid/content/Context;Landroid/content/Intent;)Landroid/graphics/Bitmap;");
			}
			JValue* ptr = stackalloc JValue[2];
			ptr[0] = new JValue(p0);
			ptr[1] = new JValue(p1);
			// TransferLocalRef hands the returned local reference to the Bitmap wrapper, which
			// then owns it and frees it.
			return GetObject<Bitmap>(JNIEnv.CallStaticObjectMethod(class_ref, id_extractBitmapResult_Landroid_content_Context_Landroid_content_Intent_, ptr), JniHandleOwnership.TransferLocalRef);
		}

		private static Delegate GetWidthChanged_IHandler()
		{
			if (cb_widthChanged_I == null)
			{
				cb_widthChanged_I = JNINativeWrapper.CreateDelegate((Action<IntPtr, IntPtr, int>)n_WidthChanged_I);
			}
			return cb_widthChanged_I;
		}

		/// <summary>
		/// Same pattern as n_ColorChanged_I, but for the width listener.
		/// </summary>
		private static void n_WidthChanged_I(IntPtr jnienv, IntPtr native__this, int p0)
		{
			GetObject<TouchPaintActivity>(jnienv, native__this, JniHandleOwnership.DoNotTransfer).WidthChanged(p0);
		}

		[Register("widthChanged", "(I)V", "GetWidthChanged_IHandler")]
		public virtual unsafe void WidthChanged(int p0)
		{
			if (id_widthChanged_I == IntPtr.Zero)
			{
				id_widthChanged_I = JNIEnv.GetMethodID(class_ref, "widthChanged", "(I)V");
			}
			JValue* ptr = stackalloc JValue[1];
			ptr[0] = new JValue(p0);
			// Same split between virtual and nonvirtual calls as in ColorChanged, for the same
			// reason.
			if (GetType() == ThresholdType)
			{
				JNIEnv.CallVoidMethod(base.Handle, id_widthChanged_I, ptr);
			}
			else
			{
				JNIEnv.CallNonvirtualVoidMethod(base.Handle, ThresholdClass, JNIEnv.GetMethodID(ThresholdClass, "widthChanged", "(I)V"), ptr);
			}
		}
	}
}
