/*
 * Read-only view of the ServiceRequest_EAMS section, implemented by ServiceRequestConfig.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Util;

namespace Braroro.Elvovia.TC.Omnia.EamsGisAdapter.Config
{
    public interface IServiceRequestConfig
    {
        bool Enabled { get; }
        TimerOptions Timer { get; }
        string[] ServiceRequestQueue { get; }
    }
}
