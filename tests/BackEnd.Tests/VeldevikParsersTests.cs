/*
 * Tests of a syntax library's parsers and code completion: XML completion driven by an XSD,
 * JavaScript member lists, and the ASP.NET page parser. Complete compiles the schema below, parses
 * a document with XmlParserWithSchema and returns the names offered at a given column and line.
 * The XML tests compare those names with what the schema allows at that spot. The JavaScript tests
 * build list members by hand or fill them from a repository and check their text, and the ASP.NET
 * tests parse pages and walk the resulting tree.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml.Schema;
using Veldevik.Syntax;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Parsers;
using Veldevik.Syntax.Parsers.Advanced;
using Xunit;

namespace BackEnd.Tests
{
    public class VeldevikParsersTests
    {
        /// <summary>
        /// catalog holds title, then any number of book, then an optional note; book has the
        /// attributes id and format, and format allows only paper or ebook.
        /// </summary>
        private const string Schema = @"<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema'>
  <xs:element name='catalog'><xs:complexType><xs:sequence>
    <xs:element name='title' type='xs:string'/>
    <xs:element name='book' maxOccurs='unbounded'><xs:complexType>
      <xs:attribute name='id' type='xs:string'/>
      <xs:attribute name='format'><xs:simpleType><xs:restriction base='xs:string'>
        <xs:enumeration value='paper'/><xs:enumeration value='ebook'/></xs:restriction></xs:simpleType></xs:attribute>
    </xs:complexType></xs:element>
    <xs:element name='note' type='xs:string' minOccurs='0'/>
  </xs:sequence></xs:complexType></xs:element>
</xs:schema>";

        private static string[] Complete(string xml, int x, int y)
        {
            var schemas = new XmlSchemaSet();
            var schema = schemas.Add(XmlSchema.Read(new StringReader(Schema), null));
            // Compiling the set resolves the schema before the parser reads it.
            schemas.Compile();
            var parser = new XmlParserWithSchema { Schema = schema };
            parser.Parse(xml);
            var e = new CodeCompletionArgs();
            // The point is (column, line), both counted from zero.
            parser.CodeCompletion(new Point(x, y), e);
            // Entries whose names start with "<" or "#" are dropped, leaving element, attribute
            // and value names; null comes back when no provider is supplied.
            return e.Provider?.Select(m => m.Name).Where(n => !n.StartsWith("<") && !n.StartsWith("#")).ToArray();
        }

        [Fact]
        public void XmlCompletionListsWhatTheSchemaAllows()
        {
            const string xml = "<catalog>\n  <title>Books</title>\n  <book id=\"1\" />\n  <book format=\"\" />\n  \n</catalog>";
            // At the very start only the root element fits.
            Assert.Equal(new[] { "catalog" }, Complete(xml, 0, 0));
            Assert.Equal(new[] { "book", "note" }, Complete(xml, 2, 4));
            Assert.Equal(new[] { "format" }, Complete(xml, 15, 2));
            Assert.Equal(new[] { "paper", "ebook" }, Complete(xml, 16, 3));
        }

        [Theory]
        [InlineData("<catalog>\n  \n</catalog>", "title")]
        [InlineData("<catalog>\n  <title/>\n  \n</catalog>", "book")]
        [InlineData("<catalog>\n  <title/>\n  <book/>\n  <note/>\n  \n</catalog>", "")]
        public void SequenceElementsOccurOnlyInTurn(string xml, string allowed)
        {
            var lines = xml.Split('\n');
            Assert.Equal(allowed, string.Join(",", Complete(xml, 2, lines.Length - 2)));
        }

        [Theory]
        [InlineData("<catalog><title/><book  /></catalog>", 23, "format,id")]
        [InlineData("<catalog><title/><book id=\"1\"  /></catalog>", 30, "format")]
        [InlineData("<catalog><title/><book format=\"paper\" id=\"1\"  /></catalog>", 45, "")]
        public void AttributesAlreadySetAreLeftOut(string xml, int x, string expected)
        {
            // Each column falls in the blank space before "/>", e.g. 23 is between the two spaces
            // of "<book  />".
            Assert.Equal(expected, string.Join(",", Complete(xml, x, 0)));
        }

        [Fact]
        public void CodeSnippetsOfALanguageComeFromTheResources()
        {
            var snippets = new XmlRepository(true, null).GetCodeSnippets("XML").ToList();
            Assert.Contains(snippets, s => s.Name == "comment" && s.Code == "<!-- | -->");
            Assert.Contains(snippets, s => s.Name == "cdata" && s.Code == "<![CDATA[|]]>");
        }

        [Fact]
        public void JsMemberDescribesItselfAndItsDataType()
        {
            var members = new JsListMembers();
            var method = (JsListMember)members.CreateListMember();
            method.Name = "substr";
            method.MemberType = (int)MemberMethods.Methods;
            method.DataType = "String";
            method.Overloads = 1;
            method.Parameters = new JsParameterInfo();
            foreach (var name in new[] { "start", "length" })
            {
                var parameter = method.Parameters.CreateListMember();
                parameter.Name = name;
                parameter.DataType = "Number";
                method.Parameters.Add(parameter);
            }
            members.Add(method);
            // The description is the name, the typed parameter list, the return type in lower case
            // and the overload count.
            Assert.Equal("substr(Number start, Number length) : string (+ 1 overload(s))", method.Description);
            Assert.Equal("Methods", method.Category.DisplayName);
            Assert.Equal("(Number start, Number length)", method.GetParamText(false));
            // Column 1 of item 0 is the data type in lower case; with HTML formatting the same
            // text is wrapped in a blue font tag.
            Assert.Equal("string", members.GetColumnText(0, 1));
            members.UseHtmlFormatting = true;
            Assert.Equal("<font color=\"blue\">string</font>", members.GetColumnText(0, 1));
        }

        [Fact]
        public void JsParameterDescriptionMarksTheParameterAsAWholeWord()
        {
            var member = new JsListMember(new JsListMembers { UseHtmlFormatting = true }, true)
            {
                Name = "pad", MemberType = (int)MemberMethods.Methods, Parameters = new JsParameterInfo(), CurrentParamIndex = 0
            };
            var parameter = member.Parameters.CreateListMember();
            parameter.Name = "n";
            parameter.Description = "n: pads to n characters";
            member.Parameters.Add(parameter);
            // CurrentParamIndex 0 makes n the current parameter, and each whole-word n in the
            // description is replaced by the marked label "n:", so the leading "n:" ends up with
            // its own colon after the inserted one.
            Assert.Equal("<b><i>n:</i></b>: pads to <b><i>n:</i></b> characters", member.Description);
        }

        [Fact]
        public void JsRepositoryFillsMembersOfAnObjectWithoutCSharpNames()
        {
            var js = new JsListMembers();
            var selIndex = 0;
            const CodeCompletionScope scope = CodeCompletionScope.Instance | CodeCompletionScope.CSharpAutos;
            // The expression "text" is filled with instance scope; selIndex is passed by
            // reference.
            new JsRepository(true, null).FillMembers(null, Point.Empty, js, "text", null, scope, ref selIndex);
            var endsWith = js.Single(m => m.Name == "EndsWith");
            Assert.Equal("Boolean", endsWith.DataType);
            // The type Boolean is shown in the list as "boolean".
            Assert.Equal("boolean", js.GetColumnText(js.IndexOf(endsWith), 1));
            // The static Concat and the accessor get_Length are left out, while Length is listed
            // as a property.
            Assert.DoesNotContain(js, m => m.Name == "Concat" || m.Name == "get_Length");
            Assert.Contains(js, m => m.Name == "Length" && m.MemberType == (int)MemberMethods.Properties);
        }

        [Fact]
        public void AspNetParserGivesTheTreeOfAPage()
        {
            var parser = new ASPNETParser();
            // The page directive sets the language to VB, and the p element holds a code block.
            parser.Parse("<%@ Page Language=\"VB\" %>\n<p title=\"x\"><% Response.Write(1) %></p>");
            var nodes = parser.SyntaxTree.Root.ChildList;
            // The template comes from the directive's Language attribute.
            Assert.Equal("Vb", parser.Template.ToString());
            Assert.Equal(new[] { "Code Page", "OpenTag p" }, nodes.Select(n => (XmlNodeType)n.NodeType + " " + n.Name));
            // The attribute value keeps its quotes.
            Assert.Equal("\"VB\"", nodes[0].FindNode((int)XmlNodeType.Attribute).ChildList[0].FindAttribute("Value").Value);
            Assert.Equal("Response.Write", nodes[1].ChildList.Single(n => n.NodeType == (int)XmlNodeType.Code).Name);
            Assert.Equal(new Point(3, 1), nodes[1].FindNode((int)XmlNodeType.Attribute).ChildList[0].Position);
        }

        [Theory]
        [InlineData("VB", "Sub Load() ' </b>\n Response.Write(\"</b>\")\nEnd Sub", "Vb")]
        [InlineData("C#", "void Load() { /* </b> */ Response.Write(\"</b>\\\"</i>\"); } // </b>\n", "Cs")]
        public void ServerScriptEndsAtItsEndTag(string language, string script, string template)
        {
            var parser = new ASPNETParser();
            // Each script puts "</b>" in comments and strings, so only </script> may end it, and
            // the p that follows must still parse as a tag.
            parser.Parse("<%@ Page Language=\"" + language + "\" %>\n<script runat=\"server\">" + script + "</script><p>after</p>");
            Assert.Equal(template, parser.Template.ToString());
            var tags = parser.SyntaxTree.Root.ChildList.Where(n => n.NodeType == (int)XmlNodeType.OpenTag).ToList();
            Assert.Equal(new[] { "script", "p" }, tags.Select(n => n.Name));
            var body = tags[0].ChildList.Single(n => n.NodeType == (int)XmlNodeType.Code);
            // The code node is named after the template in upper case, VB or CS.
            Assert.Equal(template.ToUpper(), body.Name);
            // Once parsing ends the parser is back in its Default state.
            Assert.Equal((int)XmlParserState.Default, parser.State);
        }
    }
}
