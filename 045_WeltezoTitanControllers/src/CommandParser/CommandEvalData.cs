namespace Weltezo.Titan.Controllers.CommandParser {
	/// <summary>
	/// Options for evaluating one command. By default a command is really executed, not previewed,
	/// and no controller is set.
	/// </summary>
	public class CommandEvalData {

		/// <summary>
		/// Provides a flag to cause execute to preview a command only.
		/// </summary>
		bool previewExecute = false;

		/// <summary>
		/// Gets/Sets the preview execute flag.
		/// </summary>
		public bool PreviewExecute {
			get {
				return previewExecute;
			}
			set {
				previewExecute = value;
			}
		}

		/// <summary>
		/// Provides the command controller
		/// </summary>
		private CommandController commandController;
		/// <summary>
		/// Gets/Sets the command controller
		/// </summary>
		public CommandController Controller {
			get {
				return commandController;
			}
			set {
				commandController = value;
			}
		}
	}
}
