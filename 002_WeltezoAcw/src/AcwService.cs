/*
 * Reports through AcwAlive whether the remoting lease of this MarshalByRefObject is Active or
 * Renewing; the panel service classes derive from it to inherit that check.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;

namespace Weltezo.Acw
{
    public class AcwService : MarshalByRefObject, IAcwService 
    {
        public bool AcwAlive()
        {
            ILease Lifetime = (ILease)GetLifetimeService();

            if (   (Lifetime.CurrentState == LeaseState.Active)
                || (Lifetime.CurrentState == LeaseState.Renewing))
            {
                return true;
            }

            return false;


        }
    }
}
