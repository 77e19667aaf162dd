/*
 * Binds a Java drawing view, exposing pen colour, the sketch bitmap and the stroke width as
 * properties, plus a Clear method. Each managed accessor resolves and caches its Java method ID.
 * It then calls Java directly for the exact type, or nonvirtually through ThresholdClass for a
 * subclass. For every accessor, a Get…Handler method builds a cached delegate to an n_ method, so
 * calls from Java land on the managed property or method and reach any subclass override. Bitmaps
 * cross the boundary as JNI handles, wrapped by GetObject and unwrapped by ToLocalJniHandle.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;

namespace Weltezo.AndroidLib
{
	[Register("com/weltezo/androidlib/TouchPaintView", DoNotGenerateAcw = true)]
	public class TouchPaintView : Android.Views.View
	{
		internal static IntPtr java_class_handle;

		private static IntPtr id_ctor_Landroid_content_Context_;

		/// <summary>
		/// Callback delegates, each built once by its matching Get…Handler method and then reused.
		/// </summary>
		private static Delegate cb_getPenColour;

		private static Delegate cb_setPenColour_I;

		/// <summary>
		/// Method IDs resolved on first use against class_ref and shared by all instances.
		/// </summary>
		private static IntPtr id_getPenColour;

		private static IntPtr id_setPenColour_I;

		private static Delegate cb_getSketch;

		private static Delegate cb_setSketch_Landroid_graphics_Bitmap_;

		private static IntPtr id_getSketch;

		private static IntPtr id_setSketch_Landroid_graphics_Bitmap_;

		private static Delegate cb_getStrokeWidth;

		private static Delegate cb_setStrokeWidth_I;

		private static IntPtr id_getStrokeWidth;

		private static IntPtr id_setStrokeWidth_I;

		private static Delegate cb_clear;

		private static IntPtr id_clear;

		/// <summary>
		/// Looks up the Java class once and caches it in java_class_handle.
		/// </summary>
		internal static IntPtr class_ref => JNIEnv.FindClass("com/weltezo/androidlib/TouchPaintView", ref java_class_handle);

		/// <summary>
		/// The class whose implementation is targeted by nonvirtual calls when a subclass instance
		/// is running.
		/// </summary>
		protected override IntPtr ThresholdClass => class_ref;

		protected override Type ThresholdType => typeof(TouchPaintView);

		public virtual unsafe int PenColour
		{
			[Register("getPenColour", "()I", "GetGetPenColourHandler")]
			get
			{
				if (id_getPenColour == IntPtr.Zero)
				{
					id_getPenColour = JNIEnv.GetMethodID(class_ref, "getPenColour", "()I");
				}
				// The exact type calls through the cached ID. A subclass would otherwise hit its
				// own Java override, which calls back into managed code and recurses, so it calls
				// this class's Java getter nonvirtually.
				if (GetType() == ThresholdType)
				{
					return JNIEnv.CallIntMethod(base.Handle, id_getPenColour);
				}
				// The ID used here is looked up on every call and not cached.
				return JNIEnv.CallNonvirtualIntMethod(base.Handle, ThresholdClass, JNIEnv.GetMethodID(ThresholdClass, "getPenColour", "()I"));
			}
			[Register("setPenColour", "(I)V", "GetSetPenColour_IHandler")]
			set
			{
				if (id_setPenColour_I == IntPtr.Zero)
				{
					id_setPenColour_I = JNIEnv.GetMethodID(class_ref, "setPenColour", "(I)V");
				}
				JValue* ptr = stackalloc JValue[1];
				// The new colour is passed as the single int argument.
				ptr[0] = new JValue(value);
				if (GetType() == ThresholdType)
				{
					JNIEnv.CallVoidMethod(base.Handle, id_setPenColour_I, ptr);
				}
				else
				{
					JNIEnv.CallNonvirtualVoidMethod(base.Handle, ThresholdClass, JNIEnv.GetMethodID(ThresholdClass, "setPenColour", "(I)V"), ptr);
				}
			}
		}

		public virtual unsafe Bitmap Sketch
		{
			[Register("getSketch", "()Landroid/graphics/Bitmap;", "GetGetSketchHandler")]
			get
			{
				if (id_getSketch == IntPtr.Zero)
				{
					id_getSketch = JNIEnv.GetMethodID(class_ref, "getSketch", "()Landroid/graphics/Bitmap;");
				}
				if (GetType() == ThresholdType)
				{
					// TransferLocalRef lets the Bitmap wrapper take ownership of the local
					// reference that Java returned.
					return GetObject<Bitmap>(JNIEnv.CallObjectMethod(base.Handle, id_getSketch), JniHandleOwnership.TransferLocalRef);
				}
				return GetObject<Bitmap>(JNIEnv.CallNonvirtualObjectMethod(base.Handle, ThresholdClass, JNIEnv.GetMethodID(ThresholdClass, "getSketch", "()Landroid/graphics/Bitmap;")), JniHandleOwnership.TransferLocalRef);
			}
			[Register("setSketch", "(Landroid/graphics/Bitmap;)V", "GetSetSketch_Landroid_graphics_Bitmap_Handler")]
			set
			{
				if (id_setSketch_Landroid_graphics_Bitmap_ == IntPtr.Zero)
				{
					id_setSketch_Landroid_graphics_Bitmap_ = JNIEnv.GetMethodID(class_ref, "setSketch", "(Landroid/graphics/Bitmap;)V");
				}
				JValue* ptr = stackalloc JValue[1];
				// Wrapping the Bitmap in a JValue passes its Java handle.
				ptr[0] = new JValue(value);
				if (GetType() == ThresholdType)
				{
					JNIEnv.CallVoidMethod(base.Handle, id_setSketch_Landroid_graphics_Bitmap_, ptr);
				}
				else
				{
					JNIEnv.CallNonvirtualVoidMethod(base.Handle, ThresholdClass, JNIEnv.GetMethodID(ThresholdClass, "setSketch", "(Landroid/graphics/Bitmap;)V"), ptr);
				}
			}
		}

		public virtual unsafe int StrokeWidth
		{
			[Register("getStrokeWidth", "()I", "GetGetStrokeWidthHandler")]
			get
			{
				if (id_getStrokeWidth == IntPtr.Zero)
				{
					id_getStrokeWidth = JNIEnv.GetMethodID(class_ref, "getStrokeWidth", "()I");
				}
				if (GetType() == ThresholdType)
				{
					return JNIEnv.CallIntMethod(base.Handle, id_getStrokeWidth);
				}
				return JNIEnv.CallNonvirtualIntMethod(base.Handle, ThresholdClass, JNIEnv.GetMethodID(ThresholdClass, "getStrokeWidth", "()I"));
			}
			[Register("setStrokeWidth", "(I)V", "GetSetStrokeWidth_IHandler")]
			set
			{
				if (id_setStrokeWidth_I == IntPtr.Zero)
				{
					id_setStrokeWidth_I = JNIEnv.GetMethodID(class_ref, "setStrokeWidth", "(I)V");
				}
				JValue* ptr = stackalloc JValue[1];
				ptr[0] = new JValue(value);
				// Same split between direct and nonvirtual calls as in the PenColour setter.
				if (GetType() == ThresholdType)
				{
					JNIEnv.CallVoidMethod(base.Handle, id_setStrokeWidth_I, ptr);
				}
				else
				{
					JNIEnv.CallNonvirtualVoidMethod(base.Handle, ThresholdClass, JNIEnv.GetMethodID(ThresholdClass, "setStrokeWidth", "(I)V"), ptr);
				}
			}
		}

		/// <summary>
		/// Wraps an existing Java view; it only adopts the handle and creates nothing.
		/// </summary>
		protected TouchPaintView(IntPtr javaReference, JniHandleOwnership transfer)
			: base(javaReference, transfer)
		{
		}

		[Register(".ctor", "(Landroid/content/Context;)V", "")]
		public unsafe TouchPaintView(Context p0)
			: base(IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A handle already set means the Java view exists, so construction is skipped.
			if (!(Handle != IntPtr.Zero))
			{
				// The context is the only constructor argument.
				JValue* ptr = stackalloc JValue[1];
				ptr[0] = new JValue(p0);
				// A managed subclass is created through its own Java class from GetType(). Only
				// the exact type uses the cached constructor ID.
				if (GetType() != typeof(TouchPaintView))
				{
					SetHandle(JNIEnv.StartCreateInstance(GetType(), "(Landroid/content/Context;)V", ptr), JniHandleOwnership.TransferLocalRef);
					JNIEnv.FinishCreateInstance(base.Handle, "(Landroid/content/Context;)V", ptr);
					return;
				}
				if (id_ctor_Landroid_content_Context_ == IntPtr.Zero)
				{
					id_ctor_Landroid_content_Context_ = JNIEnv.GetMethodID(class_ref, "<init>", "(Landroid/content/Context;)V");
				}
				SetHandle(JNIEnv.StartCreateInstance(class_ref, id_ctor_Landroid_content_Context_, ptr), JniHandleOwnership.TransferLocalRef);
				JNIEnv.FinishCreateInstance(base.Handle, class_ref, id_ctor_Landroid_content_Context_, ptr);
			}
		}

		/// <summary>
		/// Built once and cached; the delegate runs n_GetPenColour when Java calls getPenColour on
		/// a managed instance.
		/// </summary>
		private static Delegate GetGetPenColourHandler()
		{
			if (cb_getPenColour == null)
			{
				cb_getPenColour = JNINativeWrapper.CreateDelegate((Func<IntPtr, IntPtr, int>)n_GetPenColour);
			}
			return cb_getPenColour;
		}

		/// <summary>
		/// Returns whatever the managed getter yields, so a managed override supplies the int that
		/// Java sees.
		/// </summary>
		private static int n_GetPenColour(IntPtr jnienv, IntPtr native__this)
		{
			return GetObject<TouchPaintView>(jnienv, native__this, JniHandleOwnership.DoNotTransfer).PenColour;
		}

		private static Delegate GetSetPenColour_IHandler()
		{
			if (cb_setPenColour_I == null)
			{
				cb_setPenColour_I = JNINativeWrapper.CreateDelegate((Action<IntPtr, IntPtr, int>)n_SetPenColour_I);
			}
			return cb_setPenColour_I;
		}

		private static void n_SetPenColour_I(IntPtr jnienv, IntPtr native__this, int p0)
		{
			// The handle belongs to the Java caller, so it is borrowed with DoNotTransfer.
			TouchPaintView obj = GetObject<TouchPaintView>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			obj.PenColour = p0;
		}

		private static Delegate GetGetSketchHandler()
		{
			if (cb_getSketch == null)
			{
				cb_getSketch = JNINativeWrapper.CreateDelegate((Func<IntPtr, IntPtr, IntPtr>)n_GetSketch);
			}
			return cb_getSketch;
		}

		/// <summary>
		/// ToLocalJniHandle turns the managed Bitmap into a new local reference, which Java
		/// receives as the return value.
		/// </summary>
		private static IntPtr n_GetSketch(IntPtr jnienv, IntPtr native__this)
		{
			return JNIEnv.ToLocalJniHandle(GetObject<TouchPaintView>(jnienv, native__this, JniHandleOwnership.DoNotTransfer).Sketch);
		}

		private static Delegate GetSetSketch_Landroid_graphics_Bitmap_Handler()
		{
			if (cb_setSketch_Landroid_graphics_Bitmap_ == null)
			{
				cb_setSketch_Landroid_graphics_Bitmap_ = JNINativeWrapper.CreateDelegate((Action<IntPtr, IntPtr, IntPtr>)n_SetSketch_Landroid_graphics_Bitmap_);
			}
			return cb_setSketch_Landroid_graphics_Bitmap_;
		}

		private static void n_SetSketch_Landroid_graphics_Bitmap_(IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			TouchPaintView obj = GetObject<TouchPaintView>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The incoming bitmap reference stays owned by the Java caller, so it is wrapped with
			// DoNotTransfer.
			Bitmap p = GetObject<Bitmap>(native_p0, JniHandleOwnership.DoNotTransfer);
			obj.Sketch = p;
		}

		private static Delegate GetGetStrokeWidthHandler()
		{
			if (cb_getStrokeWidth == null)
			{
				cb_getStrokeWidth = JNINativeWrapper.CreateDelegate((Func<IntPtr, IntPtr, int>)n_GetStrokeWidth);
			}
			return cb_getStrokeWidth;
		}

		/// <summary>
		/// Same pattern as n_GetPenColour, but for the stroke width.
		/// </summary>
		private static int n_GetStrokeWidth(IntPtr jnienv, IntPtr native__this)
		{
			return GetObject<TouchPaintView>(jnienv, native__this, JniHandleOwnership.DoNotTransfer).StrokeWidth;
		}

		private static Delegate GetSetStrokeWidth_IHandler()
		{
			if (cb_setStrokeWidth_I == null)
			{
				cb_setStrokeWidth_I = JNINativeWrapper.CreateDelegate((Action<IntPtr, IntPtr, int>)n_SetStrokeWidth_I);
			}
			return cb_setStrokeWidth_I;
		}

		/// <summary>
		/// Routes the new width through the managed setter, so any override runs.
		/// </summary>
		private static void n_SetStrokeWidth_I(IntPtr jnienv, IntPtr native__this, int p0)
		{
			TouchPaintView obj = GetObject<TouchPaintView>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			obj.StrokeWidth = p0;
		}

		private static Delegate GetClearHandler()
		{
			if (cb_clear == null)
			{
				cb_clear = JNINativeWrapper.CreateDelegate((Action<IntPtr, IntPtr>)n_Clear);
			}
			return cb_clear;
		}

		/// <summary>
		/// Lets a call to clear from Java reach a managed override of Clear.
		/// </summary>
		private static void n_Clear(IntPtr jnienv, IntPtr native__this)
		{
			GetObject<TouchPaintView>(jnienv, native__this, JniHandleOwnership.DoNotTransfer).Clear();
		}

		[Register("clear", "()V", "GetClearHandler")]
		public virtual void Clear()
		{
			if (id_clear == IntPtr.Zero)
			{
				id_clear = JNIEnv.GetMethodID(class_ref, "clear", "()V");
			}
			// The exact type calls clear virtually; a subclass calls this class's Java clear
			// nonvirtually so that it does not recurse into its own override.
			if (GetType() == ThresholdType)
			{
				JNIEnv.CallVoidMethod(base.Handle, id_clear);
			}
			else
			{
				JNIEnv.CallNonvirtualVoidMethod(base.Handle, ThresholdClass, JNIEnv.GetMethodID(ThresholdClass, "clear", "()V"));
			}
		}
	}
}
