/*
 * Flat record built from public fields. Every field starts null except alarm, which starts as the
 * string "false" rather than a bool, and lastUpdate, a nullable DateTime.
 */
using System;

namespace Braroro.Elvovia.TC.Omnia.EamsGisAdapter.DataModels
{
    internal class UniformAsset
    {
        public string gisMatch;
        public string incidentId;
        public string description;
        public string status;
        public string latitude;
        public string longitude;
        public DateTime? lastUpdate;
        public string globalId;
        public string mxassetNum;
        public string assetTag;
        public string hierarchyId;
        public string rmcGuid;
        public string alarm = "false";
    }
}
