using ObjectsComparer;

namespace Braroro.Elvovia.TC.Omnia.EamsGisAdapter.DataModels.ComparerModel
{
    // there are some optional prperties in the feature that are used alone to identify related asset sent from GIS rest API.
    // without these properties, Omnia will not be able to identify the assets to update
    public class EAMSComparersFactory : ComparersFactory
    {
        /// <summary>
        /// Only Feature gets custom rules; every other type uses the default comparer.
        /// </summary>
        public override IComparer<T> GetObjectsComparer<T>(ComparisonSettings settings = null, BaseComparer parentComparer = null)
        {
            if (typeof(T) != typeof(Feature))
                return base.GetObjectsComparer<T>(settings, parentComparer);

            var comparer = new Comparer<Feature>(settings, parentComparer, this);

            // The lambda is read only as an expression to pick the member and is not run. Example:
            // "" vs "A1" matches, "A1" vs "A2" does not.
            comparer.AddComparerOverride(() => new Feature().Attributes.ASSET_TAG, (s1, s2, parentSettings) => { return string.IsNullOrWhiteSpace(s1) || string.IsNullOrWhiteSpace(s2) || s1 == s2; });
            comparer.AddComparerOverride(() => new Feature().Attributes.HIERARCHYID, (s1, s2, parentSettings) => { return string.IsNullOrWhiteSpace(s1) || string.IsNullOrWhiteSpace(s2) || s1 == s2; });
            comparer.AddComparerOverride(() => new Feature().Attributes.GlobalId, (s1, s2, parentSettings) => { return string.IsNullOrWhiteSpace(s1) || string.IsNullOrWhiteSpace(s2) || s1 == s2; });
            comparer.AddComparerOverride(() => new Feature().Attributes.Mxassetnum, (s1, s2, parentSettings) => { return string.IsNullOrWhiteSpace(s1) || string.IsNullOrWhiteSpace(s2) || s1 == s2; });
            comparer.AddComparerOverride(() => new Feature().Attributes.RMC_GUID, (s1, s2, parentSettings) => { return string.IsNullOrWhiteSpace(s1) || string.IsNullOrWhiteSpace(s2) || s1 == s2; });
            
            // The cast goes through object because T is known to be Feature only at run time.
            return (IComparer<T>)(object)comparer;
        }
    }
}
