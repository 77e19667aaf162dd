/*
 * Ties a transaction token to the current thread for the lifetime of a using block, so every
 * CreateScriptToken call on that thread returns the same token. CreateThreadToken stores the token
 * thread-wide. TryCreateThreadToken leaves an existing thread token in place and returns an empty
 * wrapper.
 */
using System;
using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers.Session;

namespace Weltezo.Titan.Controllers.Session
{
  public class AutoThreadTraceToken : IDisposable
  {
    public AutoThreadTraceToken(AcwTransactionToken token)
    {
      this.Token = token;
    }

    public AcwTransactionToken Token { get; private set; }

    /// <summary>
    /// Dispose must run on the creating thread, because the stored token is thread-static.
    /// </summary>
    public void Dispose()
    {
      if (this.Token != null)
        TitanWcfSession.ClearThreadToken(this.Token);
    }
  }

  public static class SessionExtensions
  {
    public static AutoThreadTraceToken CreateThreadToken(this ITitanSession session, string description = null)
    {
      var token = session.CreateScriptToken(description);
      TitanWcfSession.SetThreadToken(token);
      return new AutoThreadTraceToken(token);
    }

    public static AutoThreadTraceToken TryCreateThreadToken(this ITitanSession session, string description = null)
    {
      if (TitanWcfSession.HasThreadToken)
        return new AutoThreadTraceToken(null);

      return CreateThreadToken(session, description);
    }
  }
}
