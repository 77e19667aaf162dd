namespace Imaging
{
	/// <summary>
	/// Cache of the key images the panel controls draw with. The controls only hold a reference to
	/// it; the images themselves are not in the repository.
	/// </summary>
	public class ImageCache
	{
	}
}
