/*
 * Holds the three reflected properties that LazyLoader pairs to build one lazily loaded child
 * query.
 */
namespace zallaLia.Mobile.Core.Data
{
    using System.Reflection;

    internal class LazyRelation
    {
        public PropertyInfo LocalNavigationProperty { get; set; }
        public PropertyInfo LocalKeyProperty { get; set; }

        public PropertyInfo ForeignProperty { get; set; }
    }
}
