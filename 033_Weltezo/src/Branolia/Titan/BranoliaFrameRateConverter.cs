/*
 * Maps a frame rate to its whole frames per second, which TimecodeTime uses for every frame
 * calculation.
 */
namespace Weltezo.Branolia.Titan
{
    #region BranoliaFrameRateConverter

	public class BranoliaFrameRateConverter
	{
		public static int GetFrameRateValue(BranoliaFrameRate framerate)
		{
			switch (framerate)
			{
				case BranoliaFrameRate.Fps24:
					return 24;
				case BranoliaFrameRate.Fps25:
					return 25;
				case BranoliaFrameRate.Fps29DF:
				case BranoliaFrameRate.Fps30:
					return 30;
				case BranoliaFrameRate.Fps44:
					return 44;
				case BranoliaFrameRate.Fps60:
					return 60;
				// Any rate without its own case, including Fps100, which TimecodeTime uses as its
				// default, yields 100.
				default:
					return 100;
			}
		}

	}

    #endregion
}
