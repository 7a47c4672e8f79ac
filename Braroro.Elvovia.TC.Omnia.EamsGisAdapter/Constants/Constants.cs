/*
 * String constants grouped in nested classes, so callers write paths such as
 * Constants.DetectionUnitTypes.Flux. Because they are const, each value is compiled into every
 * place that uses it. After changing a value, the code that uses it must be rebuilt to see the
 * change. Three groups are defined: detection unit type names, subsystem GUID strings, and service
 * request status codes.
 */
namespace Braroro.Elvovia.TC.Omnia.EamsGisAdapter.Constants
{
    public class Constants
    {
        /// <summary>
        /// In several entries the value is not the field name. AdecMultipoint, IO, MVDS and MDS
        /// carry spaces, slashes or parentheses, so any match against incoming text must use the
        /// value exactly as written.
        /// </summary>
        public class DetectionUnitTypes
        {
            public const string Traficam = "Traficam";
            public const string Iteris = "Iteris";
            public const string AdecMultipoint = "Adec multipoint";
            public const string IO = "I/O card";
            public const string iTravel = "iTravel";
            public const string Flux = "Flux";
            public const string SensysNetworks = "SensysNetworks";
            public const string MVDS = "MVDS (Smartmicro)";
            public const string Tattile = "Tattile";
            public const string ARH = "ARH";
            public const string RTMS = "RTMS";
            public const string MDS = "MDS (Sensys Networks)";
        }

        /// <summary>
        /// ARH and Tattile here hold upper-case hyphenated GUID strings. The same field names in
        /// DetectionUnitTypes hold plain text, so the two groups are not interchangeable.
        /// </summary>
        public class SubSystems
        {
            public const string ARH = "D55B96A5-A4D2-4337-BA46-4125BA49A11B";
            public const string Tattile = "369AADA2-806C-4567-A949-A7EE6987074F";
        }

        /// <summary>
        /// Every value equals its field name except NA, whose value is "N/A". INPROG and INPROGRESS
        /// are two different values, and a check for one does not catch the other.
        /// </summary>
        public class ServiceRequestStatus
        {
            public const string ACKNLGD = "ACKNLGD";
            public const string ALREDO = "ALREDO";
            public const string APPRCAN = "APPRCAN";
            public const string ASSIGNED = "ASSIGNED";
            public const string AUTHORIZED = "AUTHORIZED";
            public const string CANCELLED = "CANCELLED";
            public const string CLOSED = "CLOSED";
            public const string DUPLICATE = "DUPLICATE";
            public const string FINREVIEW = "FINREVIEW";
            public const string INPROG = "INPROG";
            public const string INPROGRESS = "INPROGRESS";
            public const string INTREVIEW = "INTREVIEW";
            public const string IWREQUIRED = "IWREQUIRED";
            public const string NA = "N/A";
            public const string NEW = "NEW";
            public const string ONHOLD = "ONHOLD";
            public const string PENDING = "PENDING";
            public const string QUEUED = "QUEUED";
            public const string REDO = "REDO";
            public const string REJECTED = "REJECTED";
            public const string RELAUTH = "RELAUTH";
            public const string REOPENED = "REOPENED";
            public const string REQCAN = "REQCAN";
            public const string RESOLVED = "RESOLVED";
            public const string RESUBMIT = "RESUBMIT";
            public const string RETURNED = "RETURNED";
            public const string STRTSHUTDN = "STRTSHUTDN";
            public const string SUBMITTED = "SUBMITTED";
        }
    }
}
