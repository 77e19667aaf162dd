namespace Weltezo.Citp.Titan
{
  using Weltezo.Acw;
  using Weltezo.Acw.Titan;
  using Weltezo.Acw.Titan.Clients;

  /// <summary>
  /// Adds no behaviour of its own to NullShowClient.
  /// </summary>
  public class TitanShow : NullShowClient
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="TitanShow"/> class. 
    /// </summary>
    public TitanShow()
    {
    }

  }
}
