/*
 * Link outcomes returned by SearchForGISMatch. None comes first, is zero and is the default value.
 */
namespace Braroro.Elvovia.TC.Omnia.EamsGisAdapter.DataModels
{
    public enum GISLinkStatus
    {
        None,
        New,
        NoMatch,
        MultiMatch,
        Linked,
        Mismatch,
        Lost,
        Unknown
    }
}
