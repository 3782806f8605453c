using System;
using System.Text;
using System.Xml;

namespace DBStructure
{
    /// <summary>
    /// A named table object that can be selected for migration (column, index, foreign key, constraint).
    /// </summary>
    public abstract class StructureItem
    {
        protected string name;
        private bool check = true;

        public bool Checked
        {
            get { return this.check; }
            set { this.check = value; }
        }

        protected static StringBuilder AppendName(StringBuilder sb, string objectName)
        {
            return sb.Append(SqlExpressions.OpenSquareBracket).Append(objectName).Append(SqlExpressions.CloseSquareBracket);
        }

        public void Save(XmlDocument xmlDoc, XmlNode xmlNode)
        {
            XmlAttribute xmlAttr;
            xmlAttr = xmlDoc.CreateAttribute("name");
            xmlAttr.Value = name;
            xmlNode.Attributes.SetNamedItem(xmlAttr);

            xmlAttr = xmlDoc.CreateAttribute("checked");
            xmlAttr.Value = check.ToString();
            xmlNode.Attributes.SetNamedItem(xmlAttr);
        }

        /// <returns>False when the object is not the one saved (the structure changed after saving)</returns>
        public bool Load(XmlNode xmlNode)
        {
            if (xmlNode.Attributes["name"] == null || xmlNode.Attributes["name"].Value != name)
                return false;
            check = bool.Parse(xmlNode.Attributes["checked"].Value);
            return true;
        }
    }
}
