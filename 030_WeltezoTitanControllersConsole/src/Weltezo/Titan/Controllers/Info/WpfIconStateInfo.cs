/*
 * An icon state whose id comes from its attached scribble icon, or null when none is attached.
 */
namespace Weltezo.Titan.Controllers.Info
{
	public class WpfIconStateInfo: IconStateInfo
	{
		public Weltezo.General.IconLibrary.ScribbleIcon IconData { get; set; }
		public override string IconId
		{
			get
			{
				if (IconData != null)
					return IconData.Id;
				return null;
			}
		}
	}
}
