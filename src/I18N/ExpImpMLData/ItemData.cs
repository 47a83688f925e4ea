/*
 * Holds one item's property values as strings and turns them into an "Item" XML element. Required
 * properties become attributes; each multilingual property becomes a child "property" element with
 * one attribute per language. Values are found by property name plus language suffix, so each
 * required and each suffixed key must have been set through the indexer before ToXmlNode runs, or
 * the dictionary lookup throws KeyNotFoundException.
 */
using System.Collections;
using System.Xml;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Aras.Tools.I18N.ExpImpMLData
{
    internal class ItemData
    {
        #region Members

        private readonly ItemType _it;
        private readonly Dictionary<string, string> _properties = new Dictionary<string, string>(); 
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        internal object this[ string propName ]
        {
            get { return  _properties[propName]; }
            // Stores the string form of the value, so reading it back returns that string and not
            // the original object.
            set { _properties[propName] = value.ToString(); }
        }

        #endregion

        public ItemData( ItemType type )
        {
            _it = type;
        }

        #region Public Methods

        internal XmlNode ToXmlNode( XmlDocument parentDoc, Hashtable supportedLanguages )
        {
            XmlElement node = (XmlElement)parentDoc.CreateNode( XmlNodeType.Element, "Item", "" );
            node.SetAttribute("type", _it.Name);
            foreach (string propName in _it.RequiredItemProperties)
            {
                node.SetAttribute(propName, _properties[ propName]);
            }

            foreach (string propName in _it.MultilingualProperties)
            {
                // For Property items, default_value is exported only when data_type is ml_string;
                // for any other data type no property element is written for it.
                if (_it.Name == "Property" && _properties["data_type"] != "ml_string" && propName == "default_value")
                {
                    continue;
                }

                XmlElement langNode = (XmlElement)parentDoc.CreateNode( XmlNodeType.Element, "property", "" );
                langNode.SetAttribute( "__name", propName );

                // Language codes are sorted so the attribute order doesn't depend on the
                // Hashtable's internal order.
                foreach (string lang in supportedLanguages.Keys.OfType<string>().OrderBy(x => x))
                {
                    // Example: code "fr" with suffix "_fr" and property "label" reads the stored
                    // key "label_fr".
                    langNode.SetAttribute(lang, _properties[propName + (string)supportedLanguages[lang]]);
                }

                node.AppendChild( langNode );
            }

            return node;
        }

        #endregion
    }
}
