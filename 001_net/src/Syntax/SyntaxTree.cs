/*
 * Keeps a parsed document as a tree of nodes, each with a type, name, text range, parent, children
 * and named attributes. Positions are Points with X as column and Y as line, ordered by line and
 * then column. The tree has a fixed Root and a movable Current node that a parser adds children
 * under, and FindNode descends from the root to the innermost node around a position.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Veldevik.Syntax
{
    public interface ISyntaxTree
    {
        ISyntaxNode Root { get; }
        ISyntaxNode Current { get; }

        ISyntaxNode FindNode(Point position);
    }

    public interface ISyntaxNode
    {
        string Name { get; }
        int NodeType { get; }
        Point Position { get; }
        TextRange Range { get; }
        ISyntaxNode Parent { get; }
        IList<ISyntaxNode> ChildList { get; }
        bool HasChildren { get; }
        IList<ISyntaxAttribute> Attributes { get; }

        ISyntaxNode FindNode(int nodeType);
        ISyntaxAttribute FindAttribute(string name);
    }

    public interface ISyntaxAttribute
    {
        string Name { get; }
        object Value { get; }
        Point Position { get; }
        TextRange Range { get; }
    }

    public readonly struct TextRange
    {
        public TextRange(Point startPoint, Point endPoint)
        {
            StartPoint = startPoint;
            EndPoint = endPoint;
        }

        public Point StartPoint { get; }
        public Point EndPoint { get; }

        /// <summary>Whether the position lies strictly between the range's ends.</summary>
        public bool Surrounds(Point position) => Compare(StartPoint, position) < 0 && Compare(position, EndPoint) < 0;

        /// <summary>
        /// Line decides first: (9,1) comes before (0,2).
        /// </summary>
        public static int Compare(Point a, Point b) => a.Y != b.Y ? a.Y.CompareTo(b.Y) : a.X.CompareTo(b.X);
    }

    public class SyntaxAttribute : ISyntaxAttribute
    {
        public SyntaxAttribute(string name, object value, TextRange range)
        {
            Name = name;
            Value = value;
            Range = range;
        }

        public string Name { get; }
        public object Value { get; }
        public Point Position => Range.StartPoint;
        public TextRange Range { get; }
    }

    public class SyntaxNode : ISyntaxNode
    {
        public SyntaxNode(int nodeType, string name, Point position)
        {
            NodeType = nodeType;
            Name = name;
            // Starts with an empty range at its position until End sets the end.
            Range = new TextRange(position, position);
        }

        public string Name { get; set; }
        public int NodeType { get; }
        public Point Position => Range.StartPoint;
        public TextRange Range { get; set; }
        public ISyntaxNode Parent { get; private set; }
        public IList<ISyntaxNode> ChildList { get; } = new List<ISyntaxNode>();
        public bool HasChildren => ChildList.Count > 0;
        public IList<ISyntaxAttribute> Attributes { get; } = new List<ISyntaxAttribute>();

        public SyntaxNode Add(SyntaxNode child)
        {
            // Sets the parent but does not remove the child from an earlier parent's list.
            child.Parent = this;
            ChildList.Add(child);
            return child;
        }

        /// <summary>
        /// Searches direct children only and returns the first match, or null.
        /// </summary>
        public ISyntaxNode FindNode(int nodeType) => ChildList.FirstOrDefault(n => n.NodeType == nodeType);

        /// <summary>
        /// Names match exactly, case included; the first match wins, or null.
        /// </summary>
        public ISyntaxAttribute FindAttribute(string name) => Attributes.FirstOrDefault(a => a.Name == name);

        /// <summary>
        /// Keeps the start and moves only the end.
        /// </summary>
        public void End(Point position) => Range = new TextRange(Position, position);
    }

    public class SyntaxTree : ISyntaxTree
    {
        public SyntaxTree() => Clear();

        public ISyntaxNode Root { get; private set; }
        public ISyntaxNode Current { get; set; }

        /// <summary>
        /// A new MainNode root at (0,0) replaces the old tree, and Current goes back to it.
        /// </summary>
        public void Clear() => Current = Root = new SyntaxNode((int)XmlNodeType.MainNode, string.Empty, Point.Empty);

        /// <summary>The innermost node whose range surrounds the position, or the root.</summary>
        public ISyntaxNode FindNode(Point position)
        {
            var node = Root;
            // At each level the last child around the position wins, so later siblings beat
            // earlier ones; the root is returned even when no child surrounds the position. With
            // <a> at (0,0)-(10,0) holding text at (3,0)-(6,0), (4,0) finds the text and (8,0) the
            // tag.
            for (var child = node; child != null; child = node.ChildList.LastOrDefault(n => n.Range.Surrounds(position)))
                node = child;
            return node;
        }
    }
}
