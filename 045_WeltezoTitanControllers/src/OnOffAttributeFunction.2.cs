using System;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Menus;

namespace Weltezo.Titan.Controllers
{
  /// <summary>
  /// An on\off state attribute function class
  /// </summary>
  public class OnOffAttributeFunction : AttributeFunction
  {
    #region IFormatProvider

    public static IFormatProvider ImprovedFormatter = new MenuCaption.ImprovedStringFormatProvider( );

    #endregion
	  #region Public Members

	  /// <summary>
	  /// Setting this property information will also automatically set the shortest pathway to the associate Attribute value
	  /// </summary>
	  public MenuProperty<bool> PropertyInfo {
		  get { return propertyInfo; }
		  private set {
			  // Unsubscribing before switching keeps an old property from still driving this
			  // function's State after it has been replaced.
			  if( propertyInfo != value ) {
				  if( propertyInfo != null ) {
					  propertyInfo.ValueChanged -= propertyInfo_ValueChanged;
				  }

				  propertyInfo = value;

				  if( propertyInfo != null ) {
					  propertyInfo.ValueChanged += propertyInfo_ValueChanged;
				  }

				  // Initialise reads propertyInfo without a null check, so a null value here
				  // throws.
				  Initialise( propertyInfo );
			  }
		  }
	  }

	  protected void propertyInfo_ValueChanged( object sender, EventArgs e ) {
		  State = PropertyInfo.Value;
	  }

	  /// <summary>
	  /// Initialise the on/off function with the name of the property and all relevant parameters
	  /// </summary>
	  protected void Initialise( MenuProperty<bool> propertyInfo ) {
		  AttributeId = propertyInfo.Id;
		  Name = propertyInfo.DisplayName;
		  DisplayFormat = propertyInfo.FormatString;

		  State = propertyInfo.Value;
	  }

	  public override string GetCaption( bool wide ) {
		  string result = string.Empty;

		  if( !string.IsNullOrEmpty( DisplayFormat ) ) {
			  // DisplayFormat is applied twice: the first pass's trimmed result is itself used as
			  // a format string with State, so a format that expands to further placeholders is
			  // filled in by the second pass.
			  result = string.Format( ImprovedFormatter, string.Format( ImprovedFormatter, DisplayFormat, State ).Trim( ), State );
		  } else {
			  result = State.ToString( );
		  }

		  // Narrow captions keep their line breaks so text wraps instead of spreading on small
		  // buttons.
		  if( wide == false ) {
			  return result; // To prevent unwanted spaces on small buttons
		  }
		  return result.Replace( "\n", " " );
	  }

	  public override bool HasRange {
		  get {
			  return false;
		  }
	  }

	  public bool State {
		  get {
			  return state;
		  }
		  set {
			  // ValueChanged is raised only on a real change, so reassigning the same value never
			  // notifies listeners.
			  if( state != value ) {
				  state = value;
				  RaiseValueChanged( );
			  }
		  }
	  }

	  #endregion
	  #region Member Variables

	  private MenuProperty<bool> propertyInfo;
	  private bool state;

	  #endregion


	  #region constructor

	  public OnOffAttributeFunction( ) {
	  }

	  public OnOffAttributeFunction( MenuProperty<bool> propertyInfo ) {
		  PropertyInfo = propertyInfo;
	  }

	  #endregion
  }
}
