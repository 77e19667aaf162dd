using System.ServiceProcess;

namespace CitpService
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            // Blocks until the service stops; only works when launched by the Service Control
            // Manager.
            ServiceBase.Run(new ServiceBase[] { new Citp() });            
        }
    }
}
