using System.Collections.Generic;
using System.Xml.Serialization;

namespace Vector.HardwareConfigurator.Model.AbstractDataModel
{
    /// <summary>
    /// A filter rule: matches when all its operators match, and passes or drops what it matches.
    /// </summary>
    public class And
    {
        public bool PassFilter { get; set; }

        [XmlArrayItem(typeof(Or))]
        public List<FilterOperatorBase> FilterOperators { get; set; } = new List<FilterOperatorBase>();
    }
}
