/*
 * Lists the five states a handle grid entry can take; Normal comes first, so it is the enum's
 * default value of zero.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

using Weltezo.Titan.Controllers;
using Weltezo.AndroidLib;
using Weltezo.General.ExceptionHandling;

namespace AndroidRemote.Controls.HandleGrid
{
	public enum HandleState
	{
		Normal,
		Active,
		Highlighted,
		Selected,
		InProgrammer,
	}
}
