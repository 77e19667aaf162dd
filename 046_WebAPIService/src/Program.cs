/*
 * Starts the process as a Windows service that hosts one WebAPIMain instance.
 */
using System.ServiceProcess;

namespace WebAPIService
{
	static class Program
	{
		static void Main ()
		{
			ServiceBase.Run(new ServiceBase[] { new WebAPIMain() });
		}
	}
}
