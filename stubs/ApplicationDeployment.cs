// Stand-in for ClickOnce's System.Deployment.Application.ApplicationDeployment, Mono builds only:
// Mono's System.Deployment is empty. Here the program is never network deployed.
using System;

namespace System.Deployment.Application
{
    public class ApplicationDeployment
    {
        public static Boolean IsNetworkDeployed
        {
            get { return false; }
        }

        public static ApplicationDeployment CurrentDeployment
        {
            get { throw new InvalidOperationException("The application is not network deployed."); }
        }

        public Version CurrentVersion { get; private set; }
    }
}
