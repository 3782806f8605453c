/*
 * Extends the HTML template parser for ASP.NET pages. It lexes `<%` and `%>` delimiters inside
 * tags and values, and `<%@` directives trigger template detection. A `<script runat="server">`
 * block has its body parsed with the nested C# or VB parser, picked by the detected template
 * language. The nested parsers are created through the factory overrides. They hand control back
 * to the owner at `</script>` by resetting both their own state and the owner's state to Default.
 */
using System;
using Veldevik.Syntax.Parsers;

namespace Veldevik.Syntax.Parsers.Advanced
{
	/// <summary>
	/// ASP.NET parser that supports templates.
	/// </summary>
	public class ASPNETParser : HtmlTemplateParser
	{
		/// <summary>
		/// Token returned for any `&lt;/` seen while a nested parser lexes a comment, whether or
		/// not it begins `&lt;/script&gt;`.
		/// </summary>
		private const int ScriptEndToken = 1;
		/// <summary>
		/// These two values are passed to ParseTemplateBody. The C# call starts at the value the VB
		/// call passes second.
		/// </summary>
		private const int VbTemplateState = 10;
		private const int CsTemplateState = 20;

		#region TemplateParserCs

		/// <summary>
		/// CS HTML Parser.
		/// </summary>
		protected class CsASPXParser : HtmlTemplateParser.CsHtmlParser
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="CsASPXParser"/> class.
			/// </summary>
			/// <param name="owner">The owner.</param>
			public CsASPXParser(HtmlTemplateParser owner) : base(owner)
			{
			}
			
			/// <summary>
			/// Lexes the HTML comment.
			/// </summary>
			/// <returns>System.Int32.</returns>
			protected override int LexHtmlComment()
			{
				// Both characters are checked before the substring, so a `<` at the very end of
				// the source falls through to the base lexer.
				char c = source[currentPos];
				if (c == '<' && currentPos < source.Length - 1 
					&& source[currentPos + 1] == '/')
				{
					// Only `</script>` resets the states; any other closing tag still returns
					// ScriptEndToken without leaving the nested parser.
					string text = source.Substring(currentPos);
					if (text.StartsWith("</script>")) 
                    {
                        State = 0;
                        // The owner must leave its template state too, or it would keep routing
                        // text to this nested parser.
                        owner.State = (int) XmlParserState.Default;
                    }
					return ScriptEndToken;
				}
				
				return base.LexHtmlComment();
			}
		}
		#endregion
		
		#region TemplateParserVb

		/// <summary>
		/// VB HTML Parser.
		/// </summary>
		protected class VbASPXParser : HtmlTemplateParser.VbHtmlParser
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="VbASPXParser"/> class.
			/// </summary>
			/// <param name="owner">The owner.</param>
			public VbASPXParser(HtmlTemplateParser owner) : base(owner)
			{
			}
			
			/// <summary>
			/// Lexes the HTML comment.
			/// </summary>
			/// <returns>System.Int32.</returns>
			protected override int LexHtmlComment()
			{
				char c = source[currentPos];
				if (c == '<' && currentPos < source.Length - 1 
					&& source[currentPos + 1] == '/')
				{
					string text = source.Substring(currentPos);
					// Same rule as the C# parser: only `</script>` switches both parsers back, and
					// every `</` yields ScriptEndToken.
					if (text.StartsWith("</script>")) 
                    {
                        State = 0;
                        owner.State = (int) XmlParserState.Default;
                    }
					return ScriptEndToken;
				}
				
				return base.LexHtmlComment();
			}
		}
		#endregion
		
		/// <summary>
		/// Inits lexer.
		/// </summary>
		protected override void InitLexer()
		{
			base.InitLexer();
			// The `%` handler is registered for both the Tag and Value states, so `%>` is
			// recognised even when it follows an attribute value.
			RegisterLexerProc((int) XmlParserState.Tag, new char[] { '%' }, lexTagProc);
			RegisterLexerProc((int) XmlParserState.Value, new char[] { '%' }, lexTagProc);
		}
		
		/// <summary>
		/// The tag lexer.
		/// </summary>
		/// <returns>System.Int32.</returns>
		protected override int LexTag()
		{
			int tokenType = -1;
			char c = source[currentPos];
            int length = source.Length;
			
			// `%>` ends a server block. Both characters are consumed and it is reported as
			// GREATER, so it also reaches the GREATER branch below.
			if(c == '%' && currentPos < length - 1 && source[currentPos + 1] == '>')
			{
				currentPos += 2;
				tokenType = (int) XmlLexerToken.GREATER;
				this.State = (int) XmlParserState.Default;
			}
			
			if(tokenType == -1)
			{
				tokenType = base.LexTag();
			}
		
			switch(tokenType)
			{
				case (int) XmlLexerToken.LESS:
					{
                        int pos = currentPos;
                        // After base.LexTag returns LESS, currentPos points past `<`. A following
                        // `%` marks a server tag such as `<%@ Page`.
                        if (source.Length > pos && source[pos] == '%')
						{
                            if(source.Length > pos + 1)
						    {
	                            var text = source.Substring(pos + 1).Trim();
	                            // Leading whitespace is trimmed, so `<% @` counts as a directive
	                            // just as `<%@` does.
	                            if (text.StartsWith("@")) CheckTemplate();
								currentPos ++;
								tokenType = (int)XmlLexerToken.LESS;
						    }else
							{
								// A `%` that is the last character cannot open a server tag, so it
								// is consumed and reported as an error.
								currentPos ++;
								tokenType = (int)XmlLexerToken.TOKEN_ERROR;
							}
						}
						break;
					}

                case (int) XmlLexerToken.GREATER:
					{
						// The test scans the entire source text rather than the current tag. Any
						// closing `>` can therefore define the template language once such a
						// script tag exists anywhere.
						if(source.Contains(@"<script runat=""server"">"))
						DefineTemplateLanguage();
						break;
					}
			}
			return tokenType;
		}

		/// <summary>
		/// Determines whether this instance is template.
		/// </summary>
		/// <returns>bool.</returns>
		protected virtual bool IsTemplate()
		{
			if(SyntaxTree.Current.NodeType == (int)XmlNodeType.OpenTag && 
                String.Compare(SyntaxTree.Current.Name, "script", true) == 0)
			{
				ISyntaxNode nd = SyntaxTree.Current.FindNode((int)XmlNodeType.Attribute);
				if(nd != null && nd.HasChildren)
				{
					foreach(ISyntaxNode n in nd.ChildList)
					{
						// The attribute value is compared with its quotes, so `runat=server`
						// without quotes, or with single quotes, does not count as a template.
						if(n.NodeType == (int)XmlNodeType.Value && String.Compare(n.Name, 
							"runat", true) == 0)
						{
							ISyntaxAttribute attr = n.FindAttribute(XmlNodeType.Value.ToString());
							if(attr != null)
							{
								return String.Compare(
									attr.Value.ToString(), "\"server\"", true) == 0;
							}
						}
					}
				}
			}
			
			return false;
		}

		/// <summary>
		/// Parses the body of document.
		/// </summary>
		/// <returns>System.Boolean.</returns>
		protected override bool ParseBody()
		{
			bool success = true;
			if(IsTemplate())
			{
				switch(template)
				{
					// If the language is undetermined, even a server script body falls back to
					// normal HTML parsing.
					case TemplateLanguage.Vb:
						success = ParseTemplateBody(vbParser, 
							VbTemplateState, CsTemplateState, "VB");
						break;
					
					case TemplateLanguage.Cs:
						success = ParseTemplateBody(csParser, 
							CsTemplateState, int.MaxValue, "CS");
						break;
					default:
						success = base.ParseBody();
						break;
				}
			}
			else
				success = base.ParseBody();
			
			return success;
		}
		
		/// <summary>
		/// Creates the cs parser.
		/// </summary>
		/// <returns>CsHtmlParser.</returns>
		protected override HtmlTemplateParser.CsHtmlParser CreateCsParser()
		{
			return new CsASPXParser(this);
		}

		/// <summary>
		/// Creates the vb parser.
		/// </summary>
		/// <returns>VbHtmlParser.</returns>
		protected override HtmlTemplateParser.VbHtmlParser CreateVbParser()
		{
			return new VbASPXParser(this);
		}
	}
}
