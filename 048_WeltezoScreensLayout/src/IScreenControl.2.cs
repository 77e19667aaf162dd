#region Using Directives
using System;

using Weltezo.Menus;

#endregion
namespace Weltezo.Screens.Layout
{
	/// <summary>
	/// Represents a general screen element within which a range of activities are hosted in a layout
	/// 
	/// <para>
	/// Concrete implementations are typically embedded within appropriate object types for the platform in question
	/// e.g. WindowsControl in WPF and UIView on the iPad
	/// </para>
	/// </summary>
	public interface IScreenControl : IDisposable
	{
		#region Common contracts shared by all controls
		/// <summary>
		/// Properties, execution context and caption shared by every hosted control.
		/// </summary>
		ActionParameterDictionary Properties { get; set; }
		ContextExecutor ContextExecutor { get; set; }
		MenuCaption MenuCaption { get; set; }

		/// <summary>
		/// Font family name applied to the control's text.
		/// </summary>
		string FontFamily { get; set; }

		#endregion
	}
}
