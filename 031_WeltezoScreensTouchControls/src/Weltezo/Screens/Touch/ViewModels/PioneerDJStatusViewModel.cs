/*
 * A status view model with six boolean flags: Healthy, HasCDJs and CDJ1 to CDJ4. Each flag starts
 * as false. Each setter raises OnPropertyChanged with the property's name, and it does so only
 * when the new value differs from the stored one, so bound views update only on a real change.
 */
namespace Weltezo.Screens.Touch.ViewModels
{
	using Weltezo.General.WpfControlLibrary;

	/// <summary>
	/// Pioneer DJ status information view model
	/// </summary>
	public class PioneerDJStatusViewModel : ViewModelBase
	{
		#region "Properties"
		#region Healthy
		/// <summary>
		/// Starts as false, so a view shows the status as not healthy until a true value is set.
		/// </summary>
		private bool healthy = false;

		public bool Healthy
		{
			get { return this.healthy; }
			set
			{				
				// Assigning the value already stored raises no notification, so setting false at
				// startup is silent.
				if (this.healthy != value)
				{
					this.healthy = value;
					// The string passed here must match the property name exactly, because
					// bindings find the property by that name.
					this.OnPropertyChanged("Healthy");
				}
			}
		}
		#endregion

        #region HasCDJs
        /// <summary>
        /// This flag is separate from CDJ1 to CDJ4; the setters never derive one from the others.
        /// </summary>
        private bool hasCDJs = false;

        public bool HasCDJs
        {
            get { return this.hasCDJs; }
            set
            {
                if (this.hasCDJs != value)
                {
                    this.hasCDJs = value;
                    this.OnPropertyChanged("HasCDJs");
                }
            }
        }
        #endregion
		#region CDJ1
        /// <summary>
        /// CDJ1 property
        /// </summary>
		private bool cdj1 = false;

		public bool CDJ1
		{
			get { return this.cdj1; }
			set
			{
				// Each numbered flag uses the same guard and notification pattern, and each one
				// changes only its own field.
				if (this.cdj1 != value)
				{
					this.cdj1 = value;
					this.OnPropertyChanged("CDJ1");
				}
			}
		}
		#endregion

        #region CDJ2

        /// <summary>
        /// CDJ2 property
        /// </summary>
        private bool cdj2 = false;

        /// <summary>
        /// Gets and sets the CDJ2 property
        /// </summary>
        public bool CDJ2
        {
            get { return this.cdj2; }
            set
            {
                if (this.cdj2 != value)
                {
                    this.cdj2 = value;
                    this.OnPropertyChanged("CDJ2");
                }
            }
        }

        #endregion
        #region CDJ3

        /// <summary>
        /// CDJ3 property
        /// </summary>
        private bool cdj3 = false;

        /// <summary>
        /// Gets and sets the CDJ3 property
        /// </summary>
        public bool CDJ3
        {
            get { return this.cdj3; }
            set
            {
                if (this.cdj3 != value)
                {
                    this.cdj3 = value;
                    this.OnPropertyChanged("CDJ3");
                }
            }
        }

        #endregion
        #region CDJ4

        /// <summary>
        /// CDJ4 property
        /// </summary>
        private bool cdj4 = false;

        /// <summary>
        /// Gets and sets the CDJ4 property
        /// </summary>
        public bool CDJ4
        {
            get { return this.cdj4; }
            set
            {
                if (this.cdj4 != value)
                {
                    this.cdj4 = value;
                    this.OnPropertyChanged("CDJ4");
                }
            }
        }

        #endregion

        #endregion
    }
}
