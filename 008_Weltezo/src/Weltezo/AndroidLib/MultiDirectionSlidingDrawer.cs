using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Weltezo.AndroidLib
{
	/// <summary>
	/// Binds the managed type to the Java sliding drawer (a handle that slides its content open and
	/// closed, in the direction its layout attributes give). Layouts create it from its Java name.
	/// </summary>
	[Register("com/weltezo/androidlib/MultiDirectionSlidingDrawer", DoNotGenerateAcw = true)]
	public class MultiDirectionSlidingDrawer : ViewGroup
	{
		internal static IntPtr java_class_handle;

		private static IntPtr id_ctor;

		private static IntPtr id_animateClose;

		internal static IntPtr class_ref => JNIEnv.FindClass("com/weltezo/androidlib/MultiDirectionSlidingDrawer", ref java_class_handle);

		protected override IntPtr ThresholdClass => class_ref;

		protected override Type ThresholdType => typeof(MultiDirectionSlidingDrawer);

		protected MultiDirectionSlidingDrawer(IntPtr javaReference, JniHandleOwnership transfer)
			: base(javaReference, transfer)
		{
		}

		[Register(".ctor", "(Landroid/content/Context;Landroid/util/AttributeSet;)V", "")]
		public unsafe MultiDirectionSlidingDrawer(Context p0, IAttributeSet p1)
			: base(IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// Same creation as ColorPickerDialog: a subclass makes its own Java type.
			const string signature = "(Landroid/content/Context;Landroid/util/AttributeSet;)V";
			JValue* ptr = stackalloc JValue[2];
			ptr[0] = new JValue(p0);
			ptr[1] = new JValue(p1);
			if (GetType() != typeof(MultiDirectionSlidingDrawer))
			{
				SetHandle(JNIEnv.StartCreateInstance(GetType(), signature, ptr), JniHandleOwnership.TransferLocalRef);
				JNIEnv.FinishCreateInstance(Handle, signature, ptr);
				return;
			}
			if (id_ctor == IntPtr.Zero)
			{
				id_ctor = JNIEnv.GetMethodID(class_ref, "<init>", signature);
			}
			SetHandle(JNIEnv.StartCreateInstance(class_ref, id_ctor, ptr), JniHandleOwnership.TransferLocalRef);
			JNIEnv.FinishCreateInstance(Handle, class_ref, id_ctor, ptr);
		}

		/// <summary>
		/// Slides the content closed.
		/// </summary>
		[Register("animateClose", "()V", "")]
		public virtual void AnimateClose()
		{
			if (id_animateClose == IntPtr.Zero)
			{
				id_animateClose = JNIEnv.GetMethodID(class_ref, "animateClose", "()V");
			}
			if (GetType() == ThresholdType)
			{
				JNIEnv.CallVoidMethod(Handle, id_animateClose);
			}
			else
			{
				JNIEnv.CallNonvirtualVoidMethod(Handle, ThresholdClass, JNIEnv.GetMethodID(ThresholdClass, "animateClose", "()V"));
			}
		}
	}
}
