/*
 * Collects named parameters, each a caption and a value, grouped by category, and keeps a second
 * flat index by name across all categories. Both levels ignore case under the invariant culture.
 */
using System.Collections.Generic;
using NExtensions;

namespace SylaLia
{
    public class ParameterCaptionAndValue
    {
        public string Caption;
        public object Value;
    }

    public class ConflictParameterList : Dictionary<string, Dictionary<string, ParameterCaptionAndValue>>
    {
        /// <summary>
        /// Flat name index shared by all categories. TryAdd keeps the first entry for a name even
        /// if the same name is added later under another category.
        /// </summary>
        private readonly Dictionary<string, ParameterCaptionAndValue> mParameters = new Dictionary<string, ParameterCaptionAndValue>(System.StringComparer.InvariantCultureIgnoreCase);

        public ConflictParameterList()
            : base(System.StringComparer.InvariantCultureIgnoreCase)
        {
        }

        public IEnumerable<KeyValuePair<string, ParameterCaptionAndValue>> Parameters
        {
            get { return mParameters; }
        }

        public FLib.Option<ParameterCaptionAndValue> Parameter(string strName)
        {
            return mParameters.TryGet(strName);
        }

        public bool ContainsParameter(string strName)
        {
            return mParameters.ContainsKey(strName);
        }
        
        
        public void AddParameter(string strCategory, string strName, string strCaption, object value)
        {
            Dictionary<string, ParameterCaptionAndValue> dictCategory;
            // Creates a missing category on first use, with the same case-insensitive comparer.
            if (!TryGetValue(strCategory, out dictCategory))
                Add(strCategory, dictCategory = new Dictionary<string, ParameterCaptionAndValue>(System.StringComparer.InvariantCultureIgnoreCase));
            var paramValue = new ParameterCaptionAndValue() { Caption = strCaption, Value = value };
            // Throws if the name already exists in this category, ignoring case. In that case a
            // category created just above stays in place and the flat index is left unchanged.
            dictCategory.Add(strName, paramValue);
            mParameters.TryAdd(strName, paramValue);
        }
    }
}
