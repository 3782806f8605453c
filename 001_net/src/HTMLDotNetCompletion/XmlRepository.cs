using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using System.Xml.Schema;
using System.Linq;
using System.IO;
using System.Resources;
using Veldevik.Common;
using WF = System.Windows.Forms;

namespace Veldevik.Syntax.CodeCompletion
{
	/// <summary>
	/// Provides code completion and code snippets for XML files.
	/// </summary>
	public class XmlRepository : CodeCompletionRepository, IXmlRepository
	{
		/// <summary>
		/// These are indices into the loaded image strips and must stay below the strip's image
		/// count.
		/// </summary>
		private const int MethodImageIndex = 43;
		private const int ElementImageIndex = 11;
		private const int ConstantImageIndex = 8;
		private const int FieldImageIndex = 12;

		private ICodeSnippetsProvider codeSnippets;
		private XmlSchema schema;
		private IList<string> templates = new List<string>();
		private IDictionary<string, XmlSchemaType> schemaTypes = new Dictionary<string, XmlSchemaType>();
		
		private WF.ImageList internalImages;
		private WF.ImageList internalImagesHighDpi;
		private AlphaImageList internalAlphaImages;
		private AlphaImageList internalAlphaImagesHighDpi;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="XmlRepository"/> class.
		/// </summary>
		public XmlRepository(bool caseSensitive, ISyntaxTree syntaxTree)
		: base(caseSensitive, syntaxTree)
		{
			// This is a virtual call from the constructor, so overrides run before the derived
			// constructor body.
			InitTemplates();

			internalImages = LoadImageListFromStrip("DotNetImages.png");
			internalImagesHighDpi = LoadImageListFromStrip("DotNetImagesHighDpi.png");
			
			// If either alpha strip fails to load, the exception is swallowed and the remaining
			// alpha list stays null, so AlphaImages can return null.
			try
			{
				internalAlphaImages = LoadAlphaImageListFromStrip("DotNetImagesAlpha.png");
				internalAlphaImagesHighDpi = LoadAlphaImageListFromStrip(
					"DotNetImagesAlphaHighDpi.png");
			}
			catch
			{
			}
			
			// The lambdas read the properties at use time, so overridden image properties are
			// honoured.
			DisplayScaledImages = new DisplayScaledImages(() => Images, () => ImagesHighDpi);
			DisplayScaledImagesEx = new DisplayScaledImagesEx(() => AlphaImages, () => AlphaImagesHighDpi);
		}

		#region Public Properties

		/// <summary>
		/// Gets the images for code completion.
		/// </summary>
		/// <value>The images.</value>
		public override WF.ImageList Images 
		{ 
			get { return internalImages; } 
		}
		
		/// <summary>
		/// Gets the alpha images.
		/// </summary>
		/// <value>The alpha images.</value>
		public override AlphaImageList AlphaImages
		{ 
			get { return internalAlphaImages; }
		}
			
		/// <summary>
		/// Gets the high-dpi images for code completion.
		/// </summary>
		/// <value>The high-dpi images.</value>
		public override WF.ImageList ImagesHighDpi 
		{ 
			get { return internalImagesHighDpi; }
		}
		
		/// <summary>
		/// Gets the high-dpi alpha images.
		/// </summary>
		/// <value>The high-dpi alpha images.</value>
		public override AlphaImageList AlphaImagesHighDpi
		{ 
			get { return internalAlphaImagesHighDpi; }
		}

		/// <summary>
		/// Gets or sets the schema of the xml file.
		/// </summary>
		/// <value>The schema of the xml file.</value>
		public virtual XmlSchema Schema
		{
			get
			{
				return schema;
			}
			set
			{
				// The types are rebuilt only when a different object is assigned. Reassigning the
				// same schema after changing it does nothing.
				if (schema != value)
				{
					schema = value;
					UpdateSchemaTypes();
				}
			}
		}

		/// <summary>
		/// Gets the images scaled for the current display.
		/// </summary>
		protected DisplayScaledImages DisplayScaledImages { get; private set; }

		/// <summary>
		/// Gets the alpha images scaled for the current display.
		/// </summary>
		protected DisplayScaledImagesEx DisplayScaledImagesEx { get; private set; }

		#endregion

		#region Helpers

		/// <summary>
		/// Determines whether such character can be used in identifiers.
		/// </summary>
		/// <param name="ch">The char to check.</param>
		/// <returns><see langword="true" /> if yes; otherwise, <see langword="false" />.</returns>
		protected virtual bool IsIdentifierChar(char ch)
		{
			// This decides how much of a quoted attribute value is replaced. A '-' or '.' ends the
			// range.
			return Char.IsLetterOrDigit(ch) || ch == '_';
		}
		
		/// <summary>
		/// Updates the schema types.
		/// </summary>
		protected virtual void UpdateSchemaTypes()
		{
			// The map is cleared first so that paths from a previous schema don't survive. A null
			// schema leaves it empty.
			schemaTypes.Clear();
			if (schema != null)
			{
				LoadRootSchemaTypes(schema.Items);
			}
		}
		
		#endregion

		#region Code Completion Intellisense

		/// <summary>
		/// Fills the templates.
		/// </summary>
		/// <param name="members">The members.</param>
		/// <param name="hasOpenTag">If set to <see langword="true" />, has open tag.</param>
		protected virtual void FillTemplates(IListMembers members, bool hasOpenTag)
		{
			foreach (string template in templates)
			{
				var member = members.CreateListMember();
				string newName = template;
				member.Name = members.UseHtmlFormatting ? newName.ToHtml() : newName;
				// The leading '<' is dropped when the user already typed it, so "<!--" inserts
				// "!--". The displayed name keeps the '<'.
				if (hasOpenTag && !string.IsNullOrEmpty(newName) && newName[0] == '<')
					newName = newName.Substring(1);
				member.InsertText = newName;
				member.ImageIndex = MethodImageIndex;
				members.Add(member);
			}
		}

		/// <summary>
		/// Fills the schema elements.
		/// </summary>
		/// <param name="members">The members.</param>
		/// <param name="schema">The schema.</param>
		/// <param name="hasOpenTag">If set to <see langword="true" />, has open tag.</param>
		protected virtual void FillSchemaElements(IListMembers members, XmlSchema schema, bool hasOpenTag)
		{
			if (schema == null) return;
			foreach (XmlSchemaObject schemaObj in schema.Items)
			{
				FillSchemaElement(members, schemaObj, hasOpenTag);
			}
		}
		
		/// <summary>
		/// Fills the specific element.
		/// </summary>
		/// <param name="members">The members.</param>
		/// <param name="schemaType">The schema type.</param>
		/// <param name="node">The node.</param>
		/// <param name="position">The position.</param>
		/// <param name="hasOpenTag">If set to <see langword="true" />, has open tag.</param>
		protected virtual void FillElements(IListMembers members, XmlSchemaType schemaType, 
			ISyntaxNode node, Point position, bool hasOpenTag)
		{
			var simpleType = schemaType as XmlSchemaSimpleType;
			if (simpleType != null)
			{
				FillElement(members, null, simpleType, node, position, hasOpenTag);
				return;
			}
			var complexType = schemaType as XmlSchemaComplexType;
			if ((complexType == null)) return;
			// When the declared particle isn't a sequence, choice or all group, the
			// post-compilation content particle is tried instead.
			XmlSchemaGroupBase groupBase = complexType.Particle as XmlSchemaGroupBase;
			if (groupBase == null) groupBase = complexType.ContentTypeParticle as XmlSchemaGroupBase;
			if (groupBase == null) return;
			foreach (XmlSchemaObject o in groupBase.Items)
			{
				FillElement(members, groupBase, o, node, position, hasOpenTag);
			}
		}

		/// <summary>
		/// Fills the specific restrictions.
		/// </summary>
		/// <param name="members">The members.</param>
		/// <param name="simpleType">Type of the simple.</param>
		/// <param name="node">The node.</param>
		protected virtual void FillRestrictions(IListMembers members, XmlSchemaSimpleType simpleType, ISyntaxNode node)
		{
			var simpleRestriction = simpleType.Content as XmlSchemaSimpleTypeRestriction;
			if (simpleRestriction != null && simpleRestriction.Facets != null)
			{
				foreach (XmlSchemaObject obj in simpleRestriction.Facets)
				{
					var facet = (XmlSchemaFacet)obj;
					// Only enumeration facets become suggestions; length, pattern and other facets
					// are ignored.
					if (facet is XmlSchemaEnumerationFacet) FillFacetElement(members, facet, node);
				}
			}
		}

		/// <summary>
		/// Fills the elements of group.
		/// </summary>
		/// <param name="members">The members.</param>
		/// <param name="groupBase">The group base schema object.</param>
		/// <param name="node">The node.</param>
		/// <param name="position">The position.</param>
		/// <param name="hasOpenTag">If set to <see langword="true" />, has open tag.</param>
		protected virtual void FillGroupElements(IListMembers members, XmlSchemaGroupBase groupBase, ISyntaxNode node,
			Point position, bool hasOpenTag)
		{
			if (groupBase == null) return;
			foreach (XmlSchemaObject schemaObject in groupBase.Items)
			{
				FillElement(members, groupBase, schemaObject, node, position, hasOpenTag);
			}
		}

		/// <summary>
		/// Fills the attributes.
		/// </summary>
		/// <param name="members">The members.</param>
		/// <param name="schemaType">The schema type.</param>
		/// <param name="node">The node.</param>
		/// <param name="hasValue">If set to <see langword="true" />, has value.</param>
		protected virtual void FillAttributes(IListMembers members, XmlSchemaType schemaType, 
			ISyntaxNode node, bool hasValue)
		{
			var complexType = schemaType as XmlSchemaComplexType;
			if (complexType == null) return;

			// AttributeUses is filled only by schema compilation, so an uncompiled schema offers
			// no attributes.
			foreach (object obj in complexType.AttributeUses.Values)
			{
				FillAttribute(members, obj as XmlSchemaAttribute, node, hasValue);
			}

			members.Sort();
		}
		
		/// <summary>
		/// Fills the specified element.
		/// </summary>
		/// <param name="members">The members.</param>
		/// <param name="parent">The parent of schema object.</param>
		/// <param name="schemaObject">The schema object.</param>
		/// <param name="node">The node.</param>
		/// <param name="position">The position.</param>
		/// <param name="hasOpenTag">If set to <see langword="true" />, has open tag.</param>
		protected virtual void FillElement(IListMembers members, XmlSchemaGroupBase parent, 
			XmlSchemaObject schemaObject, ISyntaxNode node, Point position, bool hasOpenTag)
		{
			var simpleType = schemaObject as XmlSchemaSimpleType;
			if (simpleType != null)
			{
				FillRestrictions(members, simpleType, node);
				return;
			}
			// A nested sequence, choice or all is recursed into, and it becomes the parent that
			// CanOccurHere checks against.
			var groupRef = schemaObject as XmlSchemaGroupBase;
			if (groupRef != null)
			{
				FillGroupElements(members, groupRef, node, position, hasOpenTag);
				return;
			}
			var group = schemaObject as XmlSchemaGroupRef;
			if (group != null)
			{
				// A group reference expands to the referenced group's particle. A null particle
				// yields nothing.
				FillGroupElements(members, group.Particle, node, position, hasOpenTag);
				return;
			}

			var element = schemaObject as XmlSchemaElement;
			string name = GetElementName(element);
			if (string.IsNullOrEmpty(name)) return;
			if (!CanOccurHere(node, position, parent, element)) return;

			var member = members.CreateListMember();
			member.Name = name;
			// For the name "item", the result is "item>" + caret + "</item>" after a typed '<', or
			// with a leading "<" otherwise.
			member.InsertText = string.Format(hasOpenTag ? "{0}>{1}</{0}>" : "<{0}>{1}</{0}>", name, SyntaxConsts.DefaultCaretSymbol);
			member.ImageIndex = ElementImageIndex;
			members.Add(member);						
		}

		/// <summary>
		/// Fills the schema element.
		/// </summary>
		/// <param name="members">The members.</param>
		/// <param name="schemaObject">The schema object.</param>
		/// <param name="hasOpenTag">If set to <see langword="true" />, has open tag.</param>
		protected virtual void FillSchemaElement(IListMembers members, XmlSchemaObject schemaObject, bool hasOpenTag)
		{
			var element = schemaObject as XmlSchemaElement;
			string name = GetElementName(element);
			if (string.IsNullOrEmpty(name)) return;
			
			var member = members.CreateListMember();
			member.Name = name;
			member.InsertText = string.Format(hasOpenTag ? "{0}>{1}</{0}>" : "<{0}>{1}</{0}>", name, SyntaxConsts.DefaultCaretSymbol);
			member.ImageIndex = ElementImageIndex;
			members.Add(member);						
		}

		/// <summary>
		/// Fills the restrictions element.
		/// </summary>
		/// <param name="members">The members.</param>
		/// <param name="facet">The facet.</param>
		/// <param name="node">The node.</param>
		protected virtual void FillFacetElement(IListMembers members, XmlSchemaFacet facet, ISyntaxNode node)
		{
			var member = members.CreateListMember();
			member.Name = facet.Value;
			member.ImageIndex = ConstantImageIndex;
			members.Add(member);
		}

		/// <summary>
		/// Fills the attribute.
		/// </summary>
		/// <param name="members">The members.</param>
		/// <param name="attribute">The attribute.</param>
		/// <param name="node">The node.</param>
		/// <param name="hasValue">If set to <see langword="true" />, has value.</param>
		protected virtual void FillAttribute(IListMembers members, XmlSchemaAttribute attribute, 
			ISyntaxNode node, bool hasValue)
		{
			if (attribute == null) return;
			if (AttributeAlreadyDefined(node, attribute)) return;

			var member = members.CreateListMember();
			member.Name = attribute.Name;
			
			// When the attribute already has a value, only the name is inserted, so the existing
			// value is kept.
			if (!hasValue)
			{
				member.InsertText = string.Format(@"{0}=""{1}""", 
					attribute.Name, SyntaxConsts.DefaultCaretSymbol);
			}
			member.ImageIndex = FieldImageIndex;
			
			members.Add(member);
		}

		#endregion

		#region Schema Types

		/// <summary>
		/// Gets the name of the element.
		/// </summary>
		/// <param name="element">The element.</param>
		/// <returns>The element name.</returns>
		protected string GetElementName(XmlSchemaElement element)
		{
			string name = element != null ? element.Name : null;
			// Element references have an empty Name, so the qualified name is used instead. A null
			// element gives null, and callers skip it.
			if (string.IsNullOrEmpty(name)) name = element?.QualifiedName?.Name;
			return name;
		}

		/// <summary>
		/// Gets the type of the schema.
		/// </summary>
		/// <param name="path">The path to schema element.</param>
		/// <returns>Schema Type.</returns>
		protected XmlSchemaType GetSchemaType(string path)
		{
			XmlSchemaType schemaType;
			return schemaTypes.TryGetValue(path, out schemaType) ? schemaType : null;
		}

		/// <summary>
		/// Gets the type of the attribute.
		/// </summary>
		/// <param name="schemaType">Type of the schema.</param>
		/// <param name="name">The name of element.</param>
		/// <returns>Attribute Type.</returns>
		protected XmlSchemaType GetAttributeType(XmlSchemaType schemaType, string name)
		{
			var complexType = schemaType as XmlSchemaComplexType;
			if (complexType == null) return null;
			foreach (object obj in complexType.AttributeUses.Values)
			{
				var attribute = obj as XmlSchemaAttribute;
				if (attribute != null && attribute.Name == name)
				{
					if (attribute.SchemaType != null) return attribute.SchemaType;
					// The named type is looked up only among this schema's global types. Entries
					// in schemaTypes exist only while schema is non-null, so schema is set
					// whenever this is reached with a type.
					if (attribute.SchemaTypeName != null && 
						schema.SchemaTypes.Contains(attribute.SchemaTypeName))
                    {
                        return schema.SchemaTypes[attribute.SchemaTypeName] as XmlSchemaType;
                    }
				}
			}

			return null;
		}

		/// <summary>
		/// Gets the schema type.
		/// </summary>
		/// <param name="item">The item.</param>
		/// <param name="name">The name of element.</param>
		/// <returns>Schema Type.</returns>
		protected XmlSchemaType GetSchemaType(XmlSchemaObject item, out string name)
		{
			name = string.Empty;
			if (item is XmlSchemaElement)
			{
				var element = item as XmlSchemaElement;
				name = element?.Name;
				XmlSchemaType schemaType = element != null 
					? (element.SchemaType != null ? element.SchemaType : element 
						.ElementSchemaType) : null;
				if (schemaType == null && element.SchemaTypeName 
					!= null && schema.SchemaTypes.Contains(element.SchemaTypeName))
				{
					schemaType = schema.SchemaTypes[element.SchemaTypeName] as XmlSchemaType;
				}
				return schemaType;
			}
			if (item is XmlSchemaType)
			{
				var xmlType = item as XmlSchemaType;
				name = xmlType.Name;
				return xmlType;
			}
			
			return null;
		}

		/// <summary>
		/// Loads schema types from root elements.
		/// </summary>
		/// <param name="schemaObjects">The schema objects.</param>
		protected void LoadRootSchemaTypes(XmlSchemaObjectCollection schemaObjects)
		{
			// Only top-level elements seed the paths. Global named types are reached only through
			// the elements that use them.
			var collect = new XmlSchemaObjectCollection();
			foreach (XmlSchemaObject schemaObject in schemaObjects)
			{
				var element = schemaObject as XmlSchemaElement;
				if (element != null) collect.Add(element);
			}
			LoadSchemaTypes(string.Empty, collect);
		}
		
		/// <summary>
		/// Loads the specific schema types.
		/// </summary>
		/// <param name="path">The path.</param>
		/// <param name="schemaObjects">The schema objects.</param>
		protected void LoadSchemaTypes(string path, XmlSchemaObjectCollection schemaObjects)
		{
			foreach (XmlSchemaObject schemaObject in schemaObjects)
			{
				string name;
				XmlSchemaType schemaType = GetSchemaType(schemaObject, out name);
				bool wasType = false;
				// Paths use a backslash separator, for example "root\child\leaf". Lookups only hit
				// if GetNodePath builds the same string.
				string xpath = (!string.IsNullOrEmpty(path)) ? path + @"\" + name : name;
				
				if (schemaType != null)
				{
					// A type object already stored under another path is not walked again, which
					// stops recursive types from looping forever. Its children therefore get paths
					// only under the first element that used it. The current path is still mapped,
					// because the check runs before the assignment.
					wasType = schemaTypes.Values.Contains(schemaType);
					schemaTypes[xpath] = schemaType;
				}

				var complexType = schemaType as XmlSchemaComplexType;
				if (complexType != null)
				{
					XmlSchemaGroupBase groupBase = complexType.Particle as XmlSchemaGroupBase;
					if (groupBase == null) groupBase = complexType.ContentTypeParticle as XmlSchemaGroupBase;
					if (groupBase != null && !wasType)
					{
						LoadSchemaTypes(xpath, groupBase.Items);
					}
				}
			}
		}

		#endregion

		#region Highlighting

		/// <summary>
		/// Inits templates.
		/// </summary>
		protected virtual void InitTemplates()
		{
			templates.Add("<!--");
			templates.Add("<![CDATA[");
			templates.Add("#endregion");
			templates.Add("#region");
		}

		/// <summary>
		/// Gets the node path.
		/// </summary>
		/// <param name="node">The node.</param>
		/// <returns>Full Path to Node.</returns>
		protected virtual string GetNodePath(ISyntaxNode node)
		{
			if (node == null) return string.Empty;
			string path = string.Empty;
			// This walks up to the root and prepends each name. Nodes without a name are skipped,
			// so nodes named root, child and leaf give "root\child\leaf", the key format used by
			// LoadSchemaTypes.
			while (node != null)
			{
				if (!string.IsNullOrEmpty(node.Name))
				{
					path = string.IsNullOrEmpty(path) ? node.Name : string.Format(@"{0}\{1}", node.Name, path);
				}
				node = node.Parent;
			}

			return path;
		}
		
		/// <summary>
		/// Gets the images to use in code completion.
		/// </summary>
		/// <returns>WF.ImageList.</returns>
		protected WF.ImageList GetImages()
		{
			return DisplayScaledImages.Images;
		}

		/// <summary>
		/// Gets the alpha images to use in code completion.
		/// </summary>
		/// <returns>AlphaImageList.</returns>
		protected AlphaImageList GetAlphaImages()
		{
			return DisplayScaledImagesEx.Images;
		}

		/// <summary>
		/// Determine that specific attribute defined.
		/// </summary>
		/// <param name="node">The node.</param>
		/// <param name="attribute">The attribute.</param>
		/// <returns><see langword="true" /> if yes; otherwise, <see langword="false" />.</returns>
		private bool AttributeAlreadyDefined(ISyntaxNode node, XmlSchemaAttribute attribute)
		{
			// If there is no attribute list under the node, nothing counts as defined.
			ISyntaxNode attributes = node.FindNode((int)XmlNodeType.Attribute);
			var result = attributes?.ChildList?.FirstOrDefault(x => x.Name == attribute.Name);
			return result != null;
		}
		
		/// <summary>
		/// Determines whether element can occur here. This is not strict function but can correct some intellisense.
		/// </summary>
		/// <param name="node">The node.</param>
		/// <param name="position">The position.</param>
		/// <param name="parent">The parent.</param>
		/// <param name="element">The element.</param>
		/// <returns><see langword="true" /> if yes; otherwise, <see langword="false" />.</returns>
		private bool CanOccurHere(ISyntaxNode node, Point position, XmlSchemaGroupBase parent, XmlSchemaElement element)
		{
			if (parent == null) return true;
			int elementCount = 0;
			int count = 0;
			// Choice and sequence exclude each other, so the "sequence && !choice" test below
			// reduces to sequence.
			bool choice = parent is XmlSchemaChoice;
			bool sequence = parent is XmlSchemaSequence;
			var usedNodes = new HashSet<string>();
			if (node.NodeType == (int)XmlNodeType.OpenTag && node.HasChildren)
			{
				foreach (ISyntaxNode childNode in node.ChildList)
				{
					if (childNode.NodeType == (int)XmlNodeType.OpenTag)
					{
						if (choice) count++;
						// Name matching here ignores case, and it counts every child, including
						// those after the cursor.
						if (String.Compare(GetElementName(element), childNode.Name, true) == 0)
							elementCount++;
						// Children on a later line, or on the cursor line at or after the cursor
						// column, are left out of usedNodes. They still count toward count and
						// elementCount above.
						if (childNode.Position.Y >= position.Y)
							if (childNode.Position.Y != position.Y ||
							    childNode.Position.X >= position.X)
								continue;
						if (!usedNodes.Contains(childNode.Name))
						{
							usedNodes.Add(childNode.Name);
						}
					}
				}
			}
			
			decimal max = element.MaxOccurs;
			if (sequence && !choice)
			{
				// In a sequence, every required element that comes before this one must already
				// appear before the cursor.
				foreach (XmlSchemaObject obj in parent.Items)
				{
					var seqElement = obj as XmlSchemaElement;
					if (seqElement == null) continue;
					if (seqElement == element) break;
					if (seqElement.MinOccurs <= 0) continue;
					string name = GetElementName(seqElement);
					if (!usedNodes.Contains(name))
					{
						return false;
					}
				}
				
				// Any element that comes after this one in the sequence and already appears before
				// the cursor rules this one out.
				for (int i = parent.Items.Count - 1; i >= 0; i--)
				{
					var seqElement = parent.Items[i] as XmlSchemaElement;
					if (seqElement == null) continue;
					if (seqElement == element) break;
					string name = GetElementName(seqElement);
					if (usedNodes.Contains(name))
					{
						return false;
					}
				}
				
				// An unbounded MaxOccurs is decimal.MaxValue, so it never stops an unbounded
				// element.
				return elementCount < max;
			}

			// XmlSchemaAll and other non-sequence groups only enforce the element's own MaxOccurs.
			if (!choice)
				return elementCount < element.MaxOccurs;
			// A choice that may still repeat allows any branch. Once it is used up, only a
			// repeatable element that fills every used slot may continue. For example, with a
			// choice of maxOccurs 1 and one existing "a" that allows 3, "a" is offered again and
			// "b" is not.
			if (count < parent.MaxOccurs) return true;
			return element.MaxOccurs > 1 && elementCount < element.MaxOccurs && elementCount == count;
		}

		/// <summary>
		/// Finds the open tag node.
		/// </summary>
		/// <param name="node">The node.</param>
		/// <returns>Node of Open Tag.</returns>
		private ISyntaxNode FindOpenTagNode(ISyntaxNode node)
		{
			while (node != null)
			{
				if (node.NodeType == (int)XmlNodeType.OpenTag)
					break;
				node = node.Parent;
			}

			return node;
		}

		/// <summary>
		/// Determines that position inside with the parameter.
		/// </summary>
		/// <param name="position">The position.</param>
		/// <param name="node">The node.</param>
		/// <param name="hasValue">Node has value.</param>
		/// <param name="insideValue">Position is inside value.</param>
		/// <param name="valueAttr">Node's attribute with value.</param>
		/// <returns><see langword="true" /> if yes; otherwise, <see langword="false" />.</returns>
		private bool PosInsideParameter(Point position, ISyntaxNode node, out bool hasValue, 
			out bool insideValue, out ISyntaxAttribute valueAttr)
		{
			hasValue = false;
			insideValue = false;
			valueAttr = null;
			switch (node.NodeType)
			{
				// An attribute node always counts as being inside a parameter.
				case (int)XmlNodeType.Attribute:
					{
						return true;
					}

				case (int)XmlNodeType.Value:
					{
						valueAttr = node.FindAttribute(XmlNodeType.Value.ToString());
						hasValue = valueAttr != null;
						// The cursor is inside the value when it is past the value's start column
						// and either before its end column or on a line above the value's end.
						if (valueAttr != null)
							insideValue = position.X > valueAttr.Position.X &&
							              (position.X < valueAttr.Range.EndPoint.X ||
							               position.Y < valueAttr.Range.EndPoint.Y);
						return true;
					}

				case (int)XmlNodeType.OpenTag:
					{
						var attr = node.FindAttribute(XmlLexerToken.GREATER.ToString());
						
						if (attr != null)
						{
							// Inside an open tag, the cursor counts as a parameter only on the
							// line of the closing token and at or before its column. END is tried
							// when there is no GREATER token.
							if (position.Y != attr.Range.StartPoint.Y) return false;
							return position.X <= attr.Range.StartPoint.X;
						}
						
						attr = node.FindAttribute(XmlLexerToken.END.ToString());
						
						if (attr != null)
						{
							if (position.Y != attr.Range.StartPoint.Y) return false;
							return position.X <= attr.Range.StartPoint.X;
						}
						break;
					}
			}

			return false;
		}
		
		/// <summary>
		/// Loads the specific WF.ImageList from embedded resource.
		/// </summary>
		/// <param name="resourceName">Name of the resource.</param>
		/// <returns>WF.ImageList.</returns>
		private WF.ImageList LoadImageListFromStrip(string resourceName)
		{
			// The strips must be embedded in the assembly of NETRepository under this namespace
			// prefix.
			return ImageListHelper.LoadImageListFromStrip(
				typeof(NETRepository), "Veldevik.Syntax.Parsers.Advanced.Images." + resourceName);
		}

		/// <summary>
		/// Loads the alpha images from the embedded resource.
		/// </summary>
		/// <param name="resourceName">Name of the resource.</param>
		/// <returns>AlphaImageList.</returns>
		private AlphaImageList LoadAlphaImageListFromStrip(string resourceName)
		{
			return AlphaImageListHelper.LoadImageListFromStrip(typeof(NETRepository).Assembly,
				"Veldevik.Syntax.Parsers.Advanced.Images." + resourceName);
		}
		#endregion

		/// <summary>
		/// Gets code snippets.
		/// </summary>
		/// <param name="language">The language.</param>
		/// <returns>The snippets.</returns>
		public override ICodeSnippetsProvider GetCodeSnippets(string language)
		{
			// The provider is built once. The language of the first call decides the snippets, and
			// later arguments are ignored. A missing resource leaves the provider empty.
			if (codeSnippets != null) return codeSnippets;
			codeSnippets = new CodeSnippets();
			var manager = new ResourceManager(typeof(Veldevik.Syntax.Parsers.Advanced.XmlParserWithSchema));
			string resource = (string)manager.GetObject("CodeSnippets." + language);
			
			if (resource != null) codeSnippets.LoadStream(new StringReader(resource.Replace(
				"lt;", "&lt;", StringComparison.OrdinalIgnoreCase)));
			
			return codeSnippets;
		}

		/// <summary>
		/// Fill list for code completion.
		/// </summary>
		/// <param name="text">The text of the position's line.</param>
		/// <param name="position">The position.</param>
		/// <param name="e">Event arguments.</param>
		/// <param name="node">Node of cursor position.</param>
		public virtual void CodeCompletion(string text, Point position, CodeCompletionArgs e, ISyntaxNode node)
		{
			if (node == null) return;
			ISyntaxNode parentNode = FindOpenTagNode(node);
			// The path comes from the nearest enclosing open tag. Without one, the node's own name
			// is used.
			string path = parentNode != null ? GetNodePath(parentNode) : node.Name;
			string name = node.Name;
			bool hasValue;
			bool insideValue;
			ISyntaxAttribute valueAttr;
			bool hasParameter = PosInsideParameter(position, node, out hasValue, out insideValue, out valueAttr);
			// The X > 0 guard keeps the index valid. For the text "  <" with X = 3, text[2] is
			// '<'.
			bool hasOpenTag = position.X > 0 && position.X - 1 < text.Length && text[position.X - 1] == '<';
			Point startPos = position;
			Point endPos = new Point(-1, -1);
			IListMembers members = null;
			XmlSchemaType schemaType = GetSchemaType(path);

			switch (node.NodeType)
			{
				case (int)XmlNodeType.MainNode:
					// On the main node, completion runs only when the cursor sits exactly at its
					// start.
					if (position != node.Position) return;
					break;

				case (int)XmlNodeType.Value:
					startPos = node.Position;
					break;

				case (int)XmlNodeType.Text:
					// Leading whitespace is skipped so the replaced text starts at the first
					// visible character. For Name "   ab" at X = 4, the start is 4 + 5 - 2 = 7.
					string value = node.Name.TrimStart();
					if (!string.IsNullOrEmpty(value))
					{
						startPos = new Point(node.Position.X + node.Name.Length - value.Length, node.Position.Y);
					}
					break;
			}

			switch (e.CompletionType)
			{
				case CodeCompletionType.OnlyParameterCompletion:
					if (hasParameter) return;
					break;

				case CodeCompletionType.OnlyElementCompletion:
					if (!hasParameter) return;
					break;
			}

			if (hasParameter)
			{
				if (insideValue)
				{
					var simpleType = GetAttributeType(schemaType, node.Name) as XmlSchemaSimpleType;
					if (simpleType != null)
					{
						members = new XmlListMembers();
						FillRestrictions(members, simpleType, node);
						if (valueAttr != null)
						{
							startPos = valueAttr.Position;
							string attrValue = valueAttr.Value.ToString();
							if (attrValue.StartsWith("\""))
							{
								// The start moves past the opening quote, and the end covers the
								// identifier characters that follow. For "abc" in quotes, index is
								// 3 and the end is the start plus 3. An empty "" sets no end.
								startPos.X++;
								int index;
								for (index = 0; index < attrValue.Length - 1; index ++)
								{
									if (!IsIdentifierChar(attrValue[index + 1])) break;
								}

								if (index > 0) endPos = new Point(startPos.X + index, startPos.Y);
							}
						}
					}
				}
				else if (schemaType != null && parentNode != null)
				{
					members = new XmlListMembers();
					FillAttributes(members, schemaType, parentNode, hasValue);
				}
			}
			else if (schemaType is XmlSchemaSimpleType)
			{
				members = new XmlListMembers();
				FillElements(members, schemaType, node, position, hasOpenTag);
			}
			else
			{
				members = new XmlListMembers();
				// Root schema elements are offered only when there is no type and the node has no
				// parent. A null type passed to FillElements adds nothing, and templates are
				// always appended.
				if (schemaType != null || node?.Parent != null) 
				FillElements(members, schemaType, parentNode, position, hasOpenTag);
				else FillSchemaElements(members, schema, hasOpenTag);
				FillTemplates(members, hasOpenTag);
			}
			
			if (members != null)
			{
				e.StartPosition = startPos;
				e.DisplayPosition = startPos;
				// An explicit end from a quoted value wins. Otherwise the replaced span covers the
				// node name, except when starting at the cursor with SelIndex below 0, where it is
				// empty.
				if (endPos.X >= 0 && endPos.Y >= 0) e.EndPosition = endPos;
				else
				if (startPos.Equals(position))
					e.EndPosition = new Point(startPos.X + (e.SelIndex >= 0 ? name.Length : 0), startPos.Y);
				else
					e.EndPosition = new Point(startPos.X + name.Length, startPos.Y);
				members.Images = GetImages();
				members.AlphaImages = GetAlphaImages();
				members.SelIndex = -1;
				e.Provider = members;
				e.NeedShow = members != null && members.Count > 0;
			}
		}
	}
}
