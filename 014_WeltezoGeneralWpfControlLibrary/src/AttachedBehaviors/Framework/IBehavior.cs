namespace AttachedBehaviors.Framework
{
	using System.Windows;


	/// <summary>
	/// Used by FrameworkElement pseudo add-ins (Behaviours) to be able to 
	/// tell if they are applicable for a given instance of the FrameworkElement.
	/// 
	///Some FrameworkElements have problems with certain fuctionality, e.g. 
	///the TextBlock does not have a Focusable property and a ToolTip is not 
	///shown if the IsEnabled property is set to false (because it must also 
	///then also be readonly).
	///
	///This interface adds needed functionality to a behaviour that can be 
	///made defensive to allow it to only work on controls that it can work 
	///on and not stop you from using the other behaviours that will work 
	///on that particular FrameworkElement or subclass.
	/// </summary>
	public interface IBehavior
	{
		/// <summary>
		/// Method used to determine if the implementing behaviour is applicable 
		/// in the current context. Will not be used in VS Design Mode.
		/// As a minimum, it should return true if the depending FrameworkElement 
		/// either is a UIElement or a ContentElement.
		/// </summary>
		/// <returns>True if the implementing behaviour behaviour is applicable</returns>
		bool IsApplicable();

		/// <summary>
		/// Called by AttachedBehaviour.Attach to let the Behaviour do whatever it
		/// needs to do when the Behaviour is attached to a FrameworkElement.
		/// </summary>
		void Attach();

		/// <summary>
		/// Called by AttachedBehaviour.Detach to let the Behaviour do whatever it
		/// needs to do when the Behaviour is detached from a FrameworkElement.
		/// </summary>
		void Detach();

		/// <summary>
		/// Called by OnPropertyChanged. Allows the atached object to update 
		/// itself whenever a propery has changed on the FrameworkElement it 
		/// is acting on.
		/// </summary>
		void Update();
	}



}
