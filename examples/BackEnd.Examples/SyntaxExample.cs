/*
 * Exercises an editor component set and prints every result to the console, with colours shown as
 * names or six-digit hex. It builds a visual theme from named styles, applies it to an editor and
 * its completion box, hint and scroll bar, reads it back and copies it. It paints VS-style
 * controls into a bitmap and samples pixels, and it hosts controls on a form and drags a resize
 * gripper by invoking protected mouse handlers. It also asks parsers for XML schema completion,
 * JavaScript and C# member lists, and an ASP.NET page tree. Run hands the theme built by Themes to
 * Painters, so the themed painter draws with those colours; the other steps stand alone.
 */
using System;
using System.IO;
using System.Xml.Schema;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Veldevik.Common;
using Veldevik.Editor;
using Veldevik.Editor.CodeCompletion;
using Veldevik.Editor.Dialogs.PopupPanel;
using Veldevik.Editor.Dialogs.PopupPanel.Painting;
using Veldevik.Editor.Dialogs.VsControls;
using Veldevik.Editor.Dialogs.VsControls.Painting;
using Veldevik.Syntax;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Lexer;
using Veldevik.Syntax.Parsers.Advanced;

namespace BackEnd.Examples
{
    // Veldevik.Syntax: a visual theme on the editor, the VS-style painters and controls.
    internal static class SyntaxExample
    {
        public static void Run()
        {
            var theme = Themes();
            Painters(theme);
            Controls();
            XmlCompletion();
            JavaScriptMembers();
            AspNetPage();
        }

        /// <summary>
        /// The schema allows a catalog holding a title, one or more book elements and an optional
        /// note. A book has an id and a format attribute restricted to two values, so the
        /// completion lists below depend on where the caret sits in this structure.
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

        private static void XmlCompletion()
        {
            var schemas = new XmlSchemaSet();
            var schema = schemas.Add(XmlSchema.Read(new StringReader(Schema), null));
            schemas.Compile();
            var parser = new XmlParserWithSchema { Schema = schema };
            parser.Parse("<catalog>\n  <title>Books</title>\n  <book id=\"1\" />\n  <book format=\"\" />\n  \n</catalog>");
            foreach (var (what, position) in new[] { ("at the top", new Point(0, 0)), ("after the books", new Point(2, 4)),
                ("in <book id>'s tag", new Point(15, 2)), ("in format's value", new Point(16, 3)), ("in an empty catalog", new Point(2, 1)) })
            {
                // Only the last case has Y equal to 1, so the document is re-parsed as an empty
                // catalog just before it, and the first four cases all use the first document.
                if (position.Y == 1)
                    parser.Parse("<catalog>\n  \n</catalog>");
                // New arguments are created for each position so one position's list doesn't carry
                // into the next.
                var e = new CodeCompletionArgs();
                parser.CodeCompletion(position, e);
                Console.WriteLine("xml completion {0} {1}: {2}", what, position, string.Join(", ", e.Provider.Select(m => m.Name)));
            }
            // The cast assumes the parser's completion repository is an XmlRepository; any other
            // type throws here.
            var snippets = ((XmlRepository)parser.CompletionRepository).GetCodeSnippets("XML");
            Console.WriteLine("xml snippets: {0}", string.Join(", ", snippets.Select(s => s.Name + " " + s.Code)));
        }

        /// <summary>
        /// Member lists for the identifier "text" are filled once from a JavaScript repository and
        /// once from a C# repository with the same scope flags. The counts and per-member columns
        /// can then be compared. selIndex is shared by ref between both calls.
        /// </summary>
        private static void JavaScriptMembers()
        {
            var members = new JsListMembers();
            var selIndex = -1;
            new JsRepository(true, null).FillMembers(null, Point.Empty, members, "text", null,
                CodeCompletionScope.Instance | CodeCompletionScope.CSharpAutos, ref selIndex);
            var cs = new NetListMembers();
            new CsRepository(true, null).FillMembers(null, Point.Empty, cs, "text", null,
                CodeCompletionScope.Instance | CodeCompletionScope.CSharpAutos, ref selIndex);
            Console.WriteLine("js members of a string: {0} ({1} in C#)", members.Count, cs.Count);
            foreach (var name in new[] { "EndsWith", "Length", "Chars" })
            {
                // FindIndex gives -1 for a missing name, so each of the three names must be in
                // both lists or the indexer fails.
                var i = members.FindIndex(m => m.Name == name);
                var member = (JsListMember)members[i];
                Console.WriteLine("  {0}: \"{1}\", category {2}, parameters {3}, type column {4} (C#: {5})", name, member.Description,
                    member.Category.DisplayName, member.GetParamText(false), members.GetColumnText(i, 1), cs.GetColumnText(cs.FindIndex(m => m.Name == name), 1));
            }
            // A parameter list is built by hand. CreateListMember supplies the item, which is cast
            // to JsListMember, and as the only entry it sits in row 0, whose columns 0 and 1 print
            // its name and type.
            var info = new JsParameterInfo();
            var parameter = (JsListMember)info.CreateListMember();
            parameter.Name = "flag";
            parameter.DataType = "Boolean";
            info.Add(parameter);
            Console.WriteLine("  js parameter info: {0} : {1}", info.GetColumnText(0, 0), info.GetColumnText(0, 1));
        }

        /// <summary>
        /// The page combines a directive declaring VB, an inline code block, and a server script
        /// whose comment and string both contain "&lt;/b&gt;". The tree printout shows how the
        /// parser places those pieces.
        /// </summary>
        private static void AspNetPage()
        {
            var parser = new ASPNETParser();
            parser.Parse(@"<%@ Page Language=""VB"" %>
<html>
<body>
  <p><% Response.Write(""Hello"") %></p>
  <script runat=""server"">
    Sub Page_Load() ' writes ""</b>"" when loaded
      Response.Write(""</b>"")
    End Sub
  </script>
  <p>after</p>
</body>
</html>");
            Console.WriteLine("asp.net page, template language {0}:", parser.Template);
            Print(parser.SyntaxTree.Root, 1);
        }

        /// <summary>
        /// Depth-first recursion that skips the node it is given and starts with its children,
        /// indenting two spaces per level. Position is printed as Y then X, that is, line then
        /// column.
        /// </summary>
        private static void Print(ISyntaxNode node, int depth)
        {
            foreach (var child in node.ChildList)
            {
                Console.WriteLine("{0}{1} {2} at {3},{4}{5}", new string(' ', depth * 2), (XmlNodeType)child.NodeType, child.Name.Trim(),
                    child.Position.Y, child.Position.X, string.Concat(child.Attributes.Select(a => " " + a.Name + "=" + a.Value)));
                Print(child, depth + 1);
            }
        }

        /// <summary>
        /// Each Add stores a style under a theme constant's name, and Color.Empty leaves that side
        /// unset. "Keywords" is an ordinary lexer style, so its colour is checked through the
        /// lexer's scheme and not through an edit property.
        /// </summary>
        private static VisualTheme Themes()
        {
            var styles = new LexStyles(null);
            Add(styles, VisualThemeConsts.SymbolsInternalName, Color.Navy, Color.Empty);
            Add(styles, VisualThemeConsts.WindowColorInternalName, Color.Empty, Color.Ivory);
            Add(styles, VisualThemeConsts.LineNumbersInternalName, Color.DarkCyan, Color.Empty);
            Add(styles, VisualThemeConsts.ActiveSelectionInternalName, Color.White, Color.SteelBlue);
            Add(styles, VisualThemeConsts.CodeCompletionBoxColorInternalName, Color.Empty, Color.Honeydew);
            Add(styles, VisualThemeConsts.CodeCompletionHintColorInternalName, Color.Empty, Color.LemonChiffon);
            Add(styles, VisualThemeConsts.ThumbNormalColorInternalName, Color.Empty, Color.Silver);
            Add(styles, VisualThemeConsts.ScrollBackgroundColorInternalName, Color.Empty, Color.Gainsboro);
            Add(styles, VisualThemeConsts.VsControlsControlBackgroundColorInternalName, Color.Linen, Color.Empty);
            Add(styles, VisualThemeConsts.VsControlsToggleButtonHoveredColorInternalName, Color.Khaki, Color.Empty);
            Add(styles, VisualThemeConsts.PopupPanelResizeGripperColorInternalName, Color.Maroon, Color.Empty);
            Add(styles, "Keywords", Color.Blue, Color.Empty);
            var theme = new VisualTheme("Example", false, new Font(FontFamily.GenericMonospace, 10), styles);

            // The images colour is set before the theme is applied, so the resource-name suffixes
            // printed below already reflect the dark setting.
            theme.ImagesColor = VisualThemeImagesColor.Dark;
            // The edit gets an XML parser as its lexer so that the Keywords style has a scheme to
            // land in and the parser's completion repository exists for the later suffix check.
            var edit = new SyntaxEdit { Lexer = new XmlParserWithSchema() };
            theme.ApplyToEdit(edit);
            theme.ApplyToCodeCompletionBox(edit.CodeCompletionBox);
            theme.ApplyToCodeCompletionHint(edit.CodeCompletionHint);
            theme.ApplyToScrollBar(edit.Scrolling.VScrollBar);
            Console.WriteLine("edit: fore {0}, back {1}, line numbers {2}, selection {3} on {4}, lexer keywords {5}",
                Name(edit.ForeColor), Name(edit.BackColor), Name(edit.Gutter.LineNumbersForeColor),
                Name(edit.Selection.ForeColor), Name(edit.Selection.BackColor), Name(edit.Lexer.Scheme.Styles.FindLexStyle("Keywords").ForeColor));
            Console.WriteLine("completion box {0}, its hint fore {1}, hint {2}, scroll thumb {3}, split button {4}",
                Name(edit.CodeCompletionBox.PopupControl.BackColor), Name(edit.CodeCompletionBox.CompletionHint.ForeColor),
                Name(edit.CodeCompletionHint.BackColor), Name(edit.Scrolling.VScrollBar.Renderer.ThumbNormalColor),
                Name(edit.Scrolling.VertButtons[0].Button.BackColor));
            Console.WriteLine("dark images: gutter \"{0}\", completion \"{1}\"", edit.Gutter.ImagesResourceNameSuffix, ((ISyntaxParser)edit.Lexer).CompletionRepository.ImagesResourceNameSuffix);

            // The empty theme is given one uncoloured style per name used above, and LoadFromEdit
            // then fills them from the edit. The printed values therefore show what reading back
            // produces and not the original colours.
            var loaded = new VisualTheme();
            foreach (ILexStyle style in styles)
                loaded.LexStyles.Add(new LexStyle { Name = style.Name });
            loaded.LoadFromEdit(edit);
            Console.WriteLine("loaded back: window {0}, completion box {1}, hint {2}, thumb {3}, controls background {4}, gripper {5}",
                Name(loaded[VisualThemeConsts.WindowColorInternalName].BackColor),
                Name(loaded[VisualThemeConsts.CodeCompletionBoxColorInternalName].BackColor),
                Name(loaded[VisualThemeConsts.CodeCompletionHintColorInternalName].BackColor),
                Name(loaded[VisualThemeConsts.ThumbNormalColorInternalName].BackColor),
                Name(loaded[VisualThemeConsts.VsControlsControlBackgroundColorInternalName].ForeColor),
                Name(loaded[VisualThemeConsts.PopupPanelResizeGripperColorInternalName].ForeColor));

            // Assign copies the name, style count, font and styles from the built theme. The
            // 10-point monospace font set above should show in the printed size.
            var copy = new VisualTheme();
            copy.Assign(theme);
            Console.WriteLine("assigned: {0}, {1} styles, font {2} {3}pt, symbols {4}", copy.Name, copy.LexStyles.Count,
                copy.Font.Name, copy.Font.Size, Name(copy[VisualThemeConsts.SymbolsInternalName].ForeColor));
            // The theme is returned so Painters can wrap it in ThemedVsControlsPainter.
            return theme;
        }

        /// <summary>
        /// One 40x20 bitmap is reused, and each paint call draws over the previous one. Pixels are
        /// therefore sampled right after each call: (0, 0) for the corner or border and (20, 10)
        /// for the centre. This compares the built-in blue painter with the painter driven by the
        /// theme.
        /// </summary>
        private static void Painters(VisualTheme theme)
        {
            var blue = new VsControlsPainterVS2017Blue();
            var themed = new VisualTheme.ThemedVsControlsPainter(theme);
            using (var bitmap = new Bitmap(40, 20))
            using (var g = Graphics.FromImage(bitmap))
            {
                var bounds = new Rectangle(0, 0, 40, 20);
                foreach (var painter in new VsControlsPainter[] { blue, themed })
                {
                    painter.PaintToggleButton(ControlState.Pressed, VsToggleButtonAppearanceMode.Normal, null, null, g, bounds);
                    var toggle = string.Format("border {0} inside {1}", Hex(bitmap.GetPixel(0, 0)), Hex(bitmap.GetPixel(20, 10)));
                    painter.PaintButton(ControlState.Pressed, null, null, g, bounds);
                    var button = Hex(bitmap.GetPixel(20, 10));
                    using (var region = new Region(bounds))
                        painter.PaintPopupBackground(g, region);
                    painter.PaintPopupBorder(g, bounds);
                    Console.WriteLine("{0}: pressed toggle {1}; pressed button {2}; popup border {3} background {4}",
                        painter.GetType().Name, toggle, button, Hex(bitmap.GetPixel(0, 0)), Hex(bitmap.GetPixel(20, 10)));
                }

                var search = new PopupPanelSearchDialogPainterVS2017Blue();
                // Clearing to white keeps the popup painting from the loop out of the gripper and
                // indicator samples. (8, 8) lies inside the 11x11 gripper area, and (30, 2) is the
                // middle of the indicator rectangle spanning x 20 to 40 and y 0 to 4.
                g.Clear(Color.White);
                search.PaintResizeGripper(g, new Rectangle(0, 0, 11, 11));
                search.PaintFocusHighlightIndicator(g, new Rectangle(20, 0, 20, 4), true);
                Console.WriteLine("{0}: gripper dot {1}, focused indicator {2}, dialog text {3}", search.GetType().Name,
                    Hex(bitmap.GetPixel(8, 8)), Hex(bitmap.GetPixel(30, 2)), search.DialogTextStyle.Font.Size);
            }
        }

        private static void Controls()
        {
            // The form is shown before any pixel is read, so the controls are created and sized
            // when DrawToBitmap runs.
            using (var form = new Form { Width = 600, Height = 200 })
            {
                var toggle = new VsToggleButton { Checked = true, Size = new Size(22, 22) };
                var panel = new VsPanel { Size = new Size(30, 30) };
                var table = new VsTableLayoutPanel { Size = new Size(30, 30) };
                var search = new PopupPanelDlgSearch { Left = 250 };
                form.Controls.AddRange(new Control[] { toggle, panel, table, search });
                form.Show();
                Console.WriteLine("controls: checked toggle {0}, panel {1}, table {2}, search dialog border {3}",
                    Pixel(toggle, 0, 0), Pixel(panel, 10, 10), Pixel(table, 10, 10), Pixel(search, 0, 0));

                // Single throws unless the search dialog holds exactly one gripper.
                var gripper = search.Controls.OfType<ResizeGripperControl>().Single();
                Console.WriteLine("search dialog: {0} wide at {1}, gripper dot {2}", search.Width, search.Left, Pixel(gripper, 8, 8));
                // The coordinates are relative to the gripper, so pressing at x 5 and moving to x
                // -45 is a 50-pixel drag to the left. The release is at the same point as the last
                // move.
                Mouse(gripper, "OnMouseDown", 5);
                Mouse(gripper, "OnMouseMove", -45);
                Mouse(gripper, "OnMouseUp", -45);
                Console.WriteLine("dragged 50 left: {0} wide at {1}, right edge kept at {2}", search.Width, search.Left, search.Right);
            }
        }

        /// <summary>
        /// The mouse handlers are protected, hence reflection. The method is looked up on Control,
        /// and invoking it still runs the control's override. The event always reports the left
        /// button, one click, y 5 and no wheel delta.
        /// </summary>
        private static void Mouse(Control control, string handler, int x) =>
            typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(control, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, 5, 0) });

        private static void Add(LexStyles styles, string name, Color fore, Color back) =>
            styles.Add(new LexStyle { Name = name, ForeColor = fore, BackColor = back });

        /// <summary>
        /// The control is drawn into a bitmap of its own size, so x and y must lie within the
        /// control's width and height.
        /// </summary>
        private static string Pixel(Control control, int x, int y)
        {
            using (var bitmap = new Bitmap(control.Width, control.Height))
            {
                control.DrawToBitmap(bitmap, new Rectangle(Point.Empty, control.Size));
                return Hex(bitmap.GetPixel(x, y));
            }
        }

        /// <summary>
        /// An empty colour prints as "(none)", and a named colour such as Navy prints by name. Any
        /// other colour, such as one built from ARGB values, falls back to hex.
        /// </summary>
        private static string Name(Color color) => color.IsEmpty ? "(none)" : color.IsNamedColor ? color.Name : Hex(color);

        /// <summary>
        /// Alpha is masked off and six hex digits remain, so opaque navy (ARGB FF000080) prints as
        /// "#000080".
        /// </summary>
        private static string Hex(Color color) => "#" + (color.ToArgb() & 0xFFFFFF).ToString("X6");
    }
}
