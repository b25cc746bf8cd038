/*
 * Holds the FeatureFlagElement entries of a configuration section, each keyed by its Feature
 * value. Both indexers set an entry by removing any existing one at that position or key, then
 * adding the new value.
 */
namespace Mitero.CustomConfig.FeatureFlag
{
    using System.Configuration;

    public class FeatureFlagsCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement() { return new FeatureFlagElement(); }

        /// <summary>
        /// The Feature value is the key, so the string indexer finds elements through it.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element) { return ((FeatureFlagElement)element).Feature; }

        public FeatureFlagElement this[int index]
        {
            get { return (FeatureFlagElement)BaseGet(index); }
            set
            {
                if (BaseGet(index) != null) { BaseRemoveAt(index); }

                BaseAdd(index, value);
            }
        }

        public new FeatureFlagElement this[string key]
        {
            get { return (FeatureFlagElement)BaseGet(key); }
            set
            {
                if (BaseGet(key) != null) { BaseRemoveAt(BaseIndexOf(BaseGet(key))); }

                // BaseAdd without an index appends, so replacing by key moves the entry to the end
                // of the collection.
                BaseAdd(value);
            }
        }
    }
}
