using System.Runtime.CompilerServices;
using System.Threading;

namespace Weltezo.Tests
{
    /// <summary>
    /// Under Mono each net.tcp listener and session channel holds a pool thread while it waits (the panel-service
    /// stand-in kept for the run, what earlier tests leave open), and once all are held the pool adds a thread only every
    /// half second or slower: a later test's connect, queue and accept would wait longer than the test does. From the
    /// test assembly's load the pool takes a new thread for queued work at once.
    /// </summary>
    static class ThreadPoolFloor
    {
        [ModuleInitializer]
        internal static void Raise()
        {
            ThreadPool.GetMaxThreads(out var workers, out var ports);
            ThreadPool.SetMinThreads(workers, ports);
        }
    }
}
