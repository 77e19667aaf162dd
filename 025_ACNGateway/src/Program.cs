using System.ServiceProcess;

namespace ACNGateway
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
			{ 
				new AcnGatewayService() 
			};
            // Blocks until the services stop; needs launching by the Service Control Manager.
            ServiceBase.Run(ServicesToRun);
        }
    }
}
