/*
 * Describes one item type: its name, a copy of its property values, its multilingual property
 * names and a relationship flag. It also picks, from fixed arrays, which columns must be read or
 * exported, depending on the type name. Names are compared after ToUpperInvariant, so "Field" and
 * "FIELD" select the same lists. After construction only IsRelationship can change.
 */
using System.Collections;
using System.Linq;

namespace Aras.Tools.I18N.ExpImpMLData
{
    internal class ItemType
    {
        #region Members

        private readonly string _name;
        /// <summary>
        /// The constructor replaces this initial list with a copy of the collection it is given.
        /// </summary>
        private readonly ArrayList _mlProperties = new ArrayList();
        private readonly Hashtable _properties = new Hashtable();

        private static readonly string[] requiredItemProperties = new string[] { "keyed_name", "config_id" };
        private static readonly string[] RequiredItemPropertyProperties = new string[] { "keyed_name", "name", "source_id" };
        private static readonly string[] requiredItemPropertiesForPropertyExport = new string[] { "config_id", "data_type", "keyed_name", "name", "source_id" };
        private static readonly string[] requiredItemPropertiesForExport = new string[] { "config_id", "keyed_name", "source_id" };
        private static readonly string[] SPECIAL_EXPORT_ITEMTYPES = new string[] { "PROPERTY", "FIELD", "VALUE", "FILTER VALUE" };
        private static readonly string[] RequiredItemTypeProperties = new string[] { "keyed_name", "config_id", "instance_data" };

        /// <summary>
        /// Example: "Field", "Value" or "Filter Value" give config_id, keyed_name and source_id;
        /// "property" in any case gives five columns, adding data_type and name; every other type
        /// gives keyed_name and config_id.
        /// </summary>
        public string[] RequiredItemPropertiesForExport
        {
            get 
            {
                if (new string[] { "FIELD", "VALUE", "FILTER VALUE" }.Contains(Name.ToUpperInvariant()))
                {
                    return ItemType.requiredItemPropertiesForExport;
                }

                if (Name.ToUpperInvariant() == "PROPERTY")
                {
                    return ItemType.requiredItemPropertiesForPropertyExport;
                }

                return requiredItemProperties;
            }
        }

        /// <summary>
        /// Attribute columns written by ItemData.ToXmlNode; Property items use keyed_name, name and
        /// source_id rather than config_id.
        /// </summary>
        public string[] RequiredItemProperties
        {
            get
            {
                if (Name.ToUpperInvariant() == "PROPERTY")
                {
                    return RequiredItemPropertyProperties;
                }

                return requiredItemProperties;
            }
        }

        /// <summary>
        /// Returns the shared static array itself, so a change to one of its elements would be seen
        /// by every caller.
        /// </summary>
        public static string[] RequiredProperties
        {
            get { return RequiredItemTypeProperties; }
        }

        public string Name
        {
            get
            {
                return _name;
            }
        }

        public string InstanceData
        {
            // Needs props to have held an instance_data key; for an absent key the Hashtable
            // returns null and the ToString call throws.
            get { return _properties["instance_data"].ToString(); }
        }

        public ArrayList MultilingualProperties
        {
            get
            {
                return _mlProperties;
            }
        }

        public bool IsSpecialExport
        {
            // True for Property, Field, Value and Filter Value in any letter case.
            get { return SPECIAL_EXPORT_ITEMTYPES.Contains(Name.ToUpperInvariant()); }
        }

        #endregion

        #region Constructor

        internal ItemType( string typeName, bool isRelationship, IDictionary props, ICollection mlProps )
        {
            _name = typeName;

            // Values are copied key by key, so later changes to the caller's dictionary don't
            // reach this item type.
            foreach( string prop in props.Keys )
            {
                _properties[prop] = props[prop];
            }

            _mlProperties = new ArrayList(mlProps);
            IsRelationship = isRelationship;
        }

        #endregion
        internal bool IsRelationship { get; set; }
    }
}
