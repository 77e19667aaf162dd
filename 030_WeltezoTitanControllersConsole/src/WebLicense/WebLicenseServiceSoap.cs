using System.CodeDom.Compiler;
using System.ServiceModel;

namespace Weltezo.Titan.Controllers.Console.WebLicense
{
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace = "http://www.weltezo.com/", ConfigurationName = "WebLicense.WebLicenseServiceSoap")]
    public interface WebLicenseServiceSoap
    {
        [OperationContract(Action = "http://www.weltezo.com/TryGetActivationCode", ReplyAction = "*")]
        TryGetActivationCodeResponse TryGetActivationCode(TryGetActivationCodeRequest request);
    }
}
