/*
 * Binds a Java dialog that reports a chosen stroke width through a listener interface. Its public
 * constructor creates the Java object from a context, a listener and an int. The listener has two
 * managed sides. IOnWidthChangedListenerInvoker wraps a Java object that implements the interface,
 * so managed code can call widthChanged on it. IOnWidthChangedListenerImplementor is a Java object
 * whose widthChanged raises a managed EventHandler carrying WidthChangedEventArgs. Java reaches
 * managed code through n_WidthChanged_I, which finds the managed peer and calls its WidthChanged.
 */
using System;
using Android.App;
using Android.Content;
using Android.Runtime;

namespace Weltezo.AndroidLib
{
	/// <summary>
	/// DoNotGenerateAcw marks that the Java class already exists, so no Java wrapper is produced
	/// for this managed type.
	/// </summary>
	[Register("com/weltezo/androidlib/StrokeWidthDialog", DoNotGenerateAcw = true)]
	public unsafe class StrokeWidthDialog : Dialog
	{
		/// <summary>
		/// Carries the width that was passed to widthChanged; P0 cannot change after construction.
		/// </summary>
		public class WidthChangedEventArgs : EventArgs
		{
			private int p0;

			public int P0 => p0;

			public WidthChangedEventArgs(int p0)
			{
				this.p0 = p0;
			}
		}

		/// <summary>
		/// The third Register argument names the invoker type used whenever a Java object has to be
		/// seen as this interface.
		/// </summary>
		[Register("com/weltezo/androidlib/StrokeWidthDialog$OnWidthChangedListener", "", "Weltezo.AndroidLib.StrokeWidthDialog/IOnWidthChangedListenerInvoker")]
		public interface IOnWidthChangedListener : IJavaObject, IDisposable
		{
			/// <summary>
			/// The handler string points at GetWidthChanged_IHandler on the invoker, which supplies
			/// the native callback used when Java calls this method on a managed implementation.
			/// </summary>
			[Register("widthChanged", "(I)V", "GetWidthChanged_IHandler:Weltezo.AndroidLib.StrokeWidthDialog/IOnWidthChangedListenerInvoker, Weltezo.AndroidLib")]
			void WidthChanged(int p0);
		}

		[Register("com/weltezo/androidlib/StrokeWidthDialog$OnWidthChangedListener", DoNotGenerateAcw = true)]
		internal class IOnWidthChangedListenerInvoker : Java.Lang.Object, IOnWidthChangedListener, IJavaObject, IDisposable
		{
			/// <summary>
			/// Global reference to the wrapped object's own Java class. Method IDs are resolved
			/// against it, and Dispose releases it.
			/// </summary>
			private IntPtr class_ref;

			private static Delegate cb_widthChanged_I;

			/// <summary>
			/// Cached per instance rather than statically, because it is looked up on class_ref,
			/// and class_ref can differ from one wrapped object to the next.
			/// </summary>
			private IntPtr id_widthChanged_I;

			protected override IntPtr ThresholdClass => class_ref;

			protected override Type ThresholdType => typeof(IOnWidthChangedListenerInvoker);

			/// <summary>
			/// The interface class, used only by Validate for the instance check.
			/// </summary>
			private static IntPtr java_class_ref = JNIEnv.FindClass("com/weltezo/androidlib/StrokeWidthDialog$OnWidthChangedListener");

			public static IOnWidthChangedListener GetObject(IntPtr handle, JniHandleOwnership transfer)
			{
				return GetObject<IOnWidthChangedListener>(handle, transfer);
			}

			/// <summary>
			/// Runs before the base constructor takes the handle, so an object of the wrong type is
			/// rejected with InvalidCastException before any wrapper exists.
			/// </summary>
			private static IntPtr Validate(IntPtr handle)
			{
				if (!JNIEnv.IsInstanceOf(handle, java_class_ref))
				{
					throw new InvalidCastException($"Unable to convert instance of type '{JNIEnv.GetClassNameFromInstance(handle)}' to type '{"com.weltezo.androidlib.StrokeWidthDialog.OnWidthChangedListener"}'.");
				}
				return handle;
			}

			/// <summary>
			/// Deletes the global class reference once and then zeroes it, so a repeated Dispose
			/// does not free it a second time.
			/// </summary>
			protected override void Dispose(bool disposing)
			{
				if (class_ref != IntPtr.Zero)
				{
					JNIEnv.DeleteGlobalRef(class_ref);
				}
				class_ref = IntPtr.Zero;
				base.Dispose(disposing);
			}

			public IOnWidthChangedListenerInvoker(IntPtr handle, JniHandleOwnership transfer)
				: base(Validate(handle), transfer)
			{
				// GetObjectClass returns a local reference, which is turned into a global one so
				// it outlives the current JNI frame; the local one is then freed.
				IntPtr objectClass = JNIEnv.GetObjectClass(base.Handle);
				class_ref = JNIEnv.NewGlobalRef(objectClass);
				JNIEnv.DeleteLocalRef(objectClass);
			}

			/// <summary>
			/// The delegate is created once and kept in a static field, so every request returns
			/// the same instance.
			/// </summary>
			private static Delegate GetWidthChanged_IHandler()
			{
				if (cb_widthChanged_I == null)
				{
					cb_widthChanged_I = JNINativeWrapper.CreateDelegate((Action<IntPtr, IntPtr, int>)n_WidthChanged_I);
				}
				return cb_widthChanged_I;
			}

			/// <summary>
			/// Entry point for calls from Java. The handle belongs to the caller, so it is taken
			/// with DoNotTransfer, and the call goes to whichever managed object backs that Java
			/// instance.
			/// </summary>
			private static void n_WidthChanged_I(IntPtr jnienv, IntPtr native__this, int p0)
			{
				GetObject<IOnWidthChangedListener>(jnienv, native__this, JniHandleOwnership.DoNotTransfer).WidthChanged(p0);
			}

			/// <summary>
			/// Calls the Java method on the wrapped object, passing the int as the single JValue
			/// argument.
			/// </summary>
			public unsafe void WidthChanged(int p0)
			{
				if (id_widthChanged_I == IntPtr.Zero)
				{
					id_widthChanged_I = JNIEnv.GetMethodID(class_ref, "widthChanged", "(I)V");
				}
				JValue* ptr = stackalloc JValue[1];
				ptr[0] = new JValue(p0);
				JNIEnv.CallVoidMethod(base.Handle, id_widthChanged_I, ptr);
			}
		}

		/// <summary>
		/// A Java object created from managed code; its widthChanged calls back into WidthChanged
		/// below.
		/// </summary>
		[Register("mono/com/weltezo/androidlib/StrokeWidthDialog_OnWidthChangedListenerImplementor")]
		internal sealed class IOnWidthChangedListenerImplementor : Java.Lang.Object, IOnWidthChangedListener, IJavaObject, IDisposable
		{
			private object sender;

			public EventHandler<WidthChangedEventArgs> Handler;

			/// <summary>
			/// StartCreateInstance allocates the Java object with its no-argument constructor.
			/// FinishCreateInstance then runs that constructor once the managed peer holds the
			/// handle.
			/// </summary>
			public IOnWidthChangedListenerImplementor(object sender)
				: base(JNIEnv.StartCreateInstance("mono/com/weltezo/androidlib/StrokeWidthDialog_OnWidthChangedListenerImplementor", "()V"), JniHandleOwnership.TransferLocalRef)
			{
				JNIEnv.FinishCreateInstance(base.Handle, "()V");
				this.sender = sender;
			}

			public void WidthChanged(int p0)
			{
				// Copying the handler to a local means a handler removed between the null check
				// and the call cannot cause a null invocation.
				EventHandler<WidthChangedEventArgs> handler = Handler;
				if (handler != null)
				{
					handler(sender, new WidthChangedEventArgs(p0));
				}
			}

			/// <summary>
			/// True when no handler is attached.
			/// </summary>
			internal static bool __IsEmpty(IOnWidthChangedListenerImplementor value)
			{
				return value.Handler == null;
			}
		}

		/// <summary>
		/// Filled by FindClass inside class_ref.
		/// </summary>
		internal static IntPtr java_class_handle;

		private static IntPtr id_ctor_Landroid_content_Context_Lcom_weltezo_androidlib_StrokeWidthDialog_OnWidthChangedListener_I;

		/// <summary>
		/// Looks up the Java class once and keeps it in java_class_handle for later calls.
		/// </summary>
		internal static IntPtr class_ref => JNIEnv.FindClass("com/weltezo/androidlib/StrokeWidthDialog", ref java_class_handle);

		protected override IntPtr ThresholdClass => class_ref;

		protected override Type ThresholdType => typeof(StrokeWidthDialog);

		/// <summary>
		/// Used when a managed wrapper is made for a Java object that already exists; it only
		/// adopts the given handle.
		/// </summary>
		protected StrokeWidthDialog(IntPtr javaReference, JniHandleOwnership transfer)
			: base(javaReference, transfer)
		{
		}

		[Register(".ctor", "(Landroid/content/Context;Lcom/weltezo/androidlib/StrokeWidthDialog$OnWidthChangedListener;I)V", "")]
		public unsafe StrokeWidthDialog(Context p0, IOnWidthChangedListener p1, int p2)
			: base(IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// If a handle is already set, the Java object already exists and nothing is created
			// here.
			if (!(Handle != IntPtr.Zero))
			{
				// Arguments go in the order of the Java signature: context, listener, width.
				JValue* ptr = stackalloc JValue[3];
				ptr[0] = new JValue(p0);
				ptr[1] = new JValue(p1);
				ptr[2] = new JValue(p2);
				// A managed subclass has its own Java class, so it is created from GetType() and
				// the signature. The exact type instead calls this class's constructor through a
				// cached method ID.
				if (GetType() != typeof(StrokeWidthDialog))
				{
					SetHandle(JNIEnv.StartCreateInstance(GetType(), "(Landroid/content/Context;Lcom/weltezo/androidlib/StrokeWidthDialog$OnWidthChangedListener;I)V", ptr), JniHandleOwnership.TransferLocalRef);
					JNIEnv.FinishCreateInstance(base.Handle, "(Landroid/content/Context;Lcom/weltezo/androidlib/StrokeWidthDialog$OnWidthChangedListener;I)V", ptr);
				}
				else
				{
					if (id_ctor_Landroid_content_Context_Lcom_weltezo_androidlib_StrokeWidthDialog_OnWidthChangedListener_I == IntPtr.Zero)
					{
						id_ctor_Landroid_content_Context_Lcom_weltezo_androidlib_StrokeWidthDialog_OnWidthChangedListener_I = JNIEnv.GetMethodID(class_ref, "<init>", "(Landroid/content/Context;Lcom/weltezo/androidlib/StrokeWidthDialog$OnWidthChangedListener;I)V");
					}
					SetHandle(JNIEnv.StartCreateInstance(class_ref, id_ctor_Landroid_content_Context_Lcom_weltezo_androidlib_StrokeWidthDialog_OnWidthChangedListener_I, ptr), JniHandleOwnership.TransferLocalRef);
					JNIEnv.FinishCreateInstance(base.Handle, class_ref, id_ctor_Landroid_content_Context_Lcom_weltezo_androidlib_StrokeWidthDialog_OnWidthChangedListener_I, ptr);
				}
			}
		}
	}
}
