/*
 * Holds one view's name, SQL text, description and two flags, and makes a copy of itself with a
 * converted name and, for one migration type, SQL wrapped into a CREATE VIEW statement. It saves
 * and restores its flag and SQL through XML attributes, and emits the stored SQL with a closing
 * semicolon. Any wrapping is done by Convert; GenerateSqlScript only terminates the text.
 */
using System;
using System.Text;
using System.Xml;


namespace DBStructure
{
     public class ViewStructure
    {
         #region Constructors & Members
         public ViewStructure(string viewName, string sqlState, string description)
         {
             this.viewName = viewName;
             this.sqlStatement = sqlState;
             this.description = description;
             // A new view starts checked and compatible; the compatible flag is neither saved nor
             // loaded.
             this.check = true;
             this.compatible = true;
         }

         private string viewName;
         private string sqlStatement;
         private string description;
         private bool check;
         private bool compatible;


         #endregion Constructors & Members

         #region IViewStructure Members
         /// <summary>
         /// 
         /// </summary>
         /// <param name="migrationType"></param>
         /// <returns></returns>
         public ViewStructure Convert(int migrationType)
         {
             
            // Only migration type 2 wraps the statement via ParseToSqlSyntax, and any other value
            // keeps it unchanged. The name is always converted, so "dbo.Totals" becomes "Totals".
            return  new ViewStructure(
                TableStructure.ConvertTblName(
                    this.viewName),
                 migrationType == 2 ?this.ParseToSqlSyntax() : sqlStatement,
                this.description );
         }

        /// <summary>
        /// Wraps the view's statement into a CREATE VIEW statement.
        /// </summary>
        /// <remarks>
        /// The description, if any, is added after the view name.
        /// </remarks>
        /// <returns></returns>
         private string ParseToSqlSyntax()
         {
             // For the name "sales.Totals" and description "x" this gives "CREATE VIEW
             // [sales_Totals] DESCRIPTION [x]", then "AS" on its own line, then the statement; a
             // null or empty description leaves out the DESCRIPTION part.
             StringBuilder astr = new StringBuilder("CREATE VIEW [");
          

             astr.Append(TableStructure.ConvertTblName(viewName));
             astr.Append("] ");

             if (!string.IsNullOrEmpty(description))
             {
                 astr.Append("DESCRIPTION ");
                 astr.Append("[" + description + "]");
             }

             astr.Append("\r\nAS\r\n");
             astr.Append( sqlStatement );

             return astr.ToString();
         }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <param name="xmlNode"></param>
         public void Save(XmlDocument xmlDoc, XmlNode xmlNode)
         {
             // Only the name, checked flag and SQL are written; the description is not stored.
             XmlAttribute xmlAttr;
             xmlAttr = xmlDoc.CreateAttribute("name");
             xmlAttr.Value = viewName;
             xmlNode.Attributes.SetNamedItem(xmlAttr);

             xmlAttr = xmlDoc.CreateAttribute("checked");
             xmlAttr.Value = check.ToString();
             xmlNode.Attributes.SetNamedItem(xmlAttr);

             xmlAttr = xmlDoc.CreateAttribute("sql");
             xmlAttr.Value = sqlStatement;
             xmlNode.Attributes.SetNamedItem(xmlAttr);
         }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="xmlNode"></param>
        /// <returns></returns>
         public bool Load(XmlNode xmlNode)
         {
             // The name is not read back. A missing attribute or an unparsable flag throws;
             // otherwise the method returns true.
             check = bool.Parse(xmlNode.Attributes["checked"].Value);
             sqlStatement = xmlNode.Attributes["sql"].Value;
             return true;
         }
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
         public string GenerateSqlScript()
         {
             StringBuilder sb = new StringBuilder(this.sqlStatement);
             sb.Append(';');
             return sb.ToString();
         }
         /// <summary>
         /// 
         /// </summary>
         public string Name
         {
             get { return this.viewName; }
             set { this.viewName = value; }
         }
         /// <summary>
         /// 
         /// </summary>
         public string SqlState
         {
             get { return this.sqlStatement; }
             set { this.sqlStatement = value; }
         }

         /// <summary>
         /// 
         /// </summary>
         public string Description
         {
             get { return this.description; }
             set { this.description = value; }
         }
         /// <summary>
         /// 
         /// </summary>
         public bool Checked
         {
             get { return this.check; }
             set { this.check = value; }
         }
         public bool Compatible
         {
             get { return this.compatible; }
             set { this.compatible = value; }
         }
         #endregion IViewStructure Members
     }
}
