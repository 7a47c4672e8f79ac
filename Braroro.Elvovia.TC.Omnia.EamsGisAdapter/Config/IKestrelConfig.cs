/*
 * Read-only REST server settings, implemented by KestrelConfig, which is bound from the RestServer
 * section.
 */
namespace Braroro.Elvovia.TC.Omnia.EamsGisAdapter.Config
{
    public interface IKestrelConfig
    {
        int Port { get; }
        bool UseHttps { get; }
        string HttpsCertificatePath { get; }
        string HttpsCertificatePassword { get; }


        string LogResponseFile { get; }
    }
}
