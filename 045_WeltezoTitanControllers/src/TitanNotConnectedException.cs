/*
 * Exception whose message names a Titan controller and tells the caller to call Connect() first.
 */
namespace Weltezo.Titan.Controllers
{
  using System;

  public class TitanNotConnectedException : ApplicationException
  {
    public TitanNotConnectedException(string controllerName)
      : base(string.Format("The Titan {0} controller is not connected. Please call Connect() to connect this controller.", controllerName))
    {
    }
  }
}
