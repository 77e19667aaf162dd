using System.ServiceModel;

namespace Weltezo.Titan.Controllers.Console.WebLicense
{
    /// <summary>
    /// The request and reply messages of WebLicenseServiceSoap.TryGetActivationCode. Nothing in
    /// the repo sends them, so they carry no parts beyond their wrappers.
    /// </summary>
    [MessageContract(WrapperName = "TryGetActivationCode", WrapperNamespace = "http://www.weltezo.com/", IsWrapped = true)]
    public class TryGetActivationCodeRequest
    {
    }

    [MessageContract(WrapperName = "TryGetActivationCodeResponse", WrapperNamespace = "http://www.weltezo.com/", IsWrapped = true)]
    public class TryGetActivationCodeResponse
    {
    }
}
