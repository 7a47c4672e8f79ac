/*
 * One entry of EAMSGISEndPoints. RMCssMultipleEntryAllowed is the only member settable through
 * this interface.
 */
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.EamsGisAdapter.Config
{
    public interface IEamsGisEndpoint
    {
        string URL { get; }
        List<string> OmniaRelatedAssets { get; }
        string Filter { get; }

        public bool RMCssMultipleEntryAllowed { get; set; }
    }
}
