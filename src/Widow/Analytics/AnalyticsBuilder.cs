using System.Collections.Generic;
using System.Text;

namespace Widow.Analytics
{
    /// <summary>
    /// Fluent bag of event values: new AnalyticsBuilder().Add(DataType.Category, "x").Add(...),
    /// then passed to one of the Analytics dispatchers, which hands it to every provider.
    /// </summary>
    public class AnalyticsBuilder
    {
        /// <summary>
        /// Keeps the order of the first Add of each key; a repeated key replaces its value.
        /// </summary>
        protected List<DataType> order = new List<DataType>();
        protected Dictionary<DataType, object> data = new Dictionary<DataType, object>();

        public AnalyticsBuilder Add(DataType dataType, object value)
        {
            if (!data.ContainsKey(dataType))
            {
                order.Add(dataType);
            }
            data[dataType] = value;
            return this;
        }

        public bool Has(DataType dataType)
        {
            return data.ContainsKey(dataType);
        }

        /// <summary>
        /// The value as added, or null when absent.
        /// </summary>
        public object Get(DataType dataType)
        {
            return data.ContainsKey(dataType) ? data[dataType] : null;
        }

        /// <summary>
        /// The keys in the order they were first added.
        /// </summary>
        public List<DataType> GetKeys()
        {
            return new List<DataType>(order);
        }

        /// <summary>
        /// "Key=value" pairs in order, separated by ", "; a null value prints empty.
        /// </summary>
        public override string ToString()
        {
            StringBuilder text = new StringBuilder();
            foreach (DataType dataType in order)
            {
                if (text.Length > 0)
                {
                    text.Append(", ");
                }
                text.Append(dataType).Append('=').Append(data[dataType]);
            }
            return text.ToString();
        }
    }
}
