using Weltezo.Acw.Titan.Show;

namespace Weltezo.Titan.Controllers.Handles
{
	/// <summary>
	/// Dictates if the implementing Handle can be imported.
	/// </summary>
	public interface IImportHandle
	{
		/// <summary>
		/// Read and write, unlike the get-only TitanId and PlaybackId of the item handle contracts.
		/// </summary>
		AcwShowId ShowId { get; set; }
	}
}
