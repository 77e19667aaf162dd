/*
 * Holds a file name, a mode name and a channel count as plain get/set properties, with no
 * validation and nothing tying the three values together.
 */
namespace Weltezo.Citp.PersonalityMapping
{
  public class ModeDescription
  {
    private string fileName;

    private string modeName;

    private int channelCount;

    public string FileName
    {
      get
      {
        return fileName;
      }
      set
      {
        fileName = value;
      }
    }

    public string ModeName
    {
      get
      {
        return modeName;
      }
      set
      {
        modeName = value;
      }
    }

    public int ChannelCount
    {
      get
      {
        return channelCount;
      }
      set
      {
        channelCount = value;
      }
    }
  }
}
