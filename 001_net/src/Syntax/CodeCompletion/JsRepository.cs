using System;
using System.Drawing;

namespace Veldevik.Syntax.CodeCompletion
{
    /// <summary>
    /// Encapsulates members list building logic specifically for
    /// the syntax tree structure for JavaScript.
    /// </summary>
    public class JsRepository : CsRepository
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="JsRepository"/> class.
        /// </summary>
        /// <param name="caseSensitive">if this instance is case sensitive, <c>true</c>; if this instance is not case sensitive <c>false</c>.</param>
        /// <param name="syntaxTree">The syntax tree.</param>
        public JsRepository(bool caseSensitive, ISyntaxTree syntaxTree)
            : base(caseSensitive, syntaxTree)
        {
        }

        /// <summary>
        /// Fills the member list.
        /// </summary>
        /// <param name="node">The node that defines the context of specifying current position.</param>
        /// <param name="position">The IDE position from which current member was referenced.</param>
        /// <param name="members">The members list.</param>
        /// <param name="member">Instance of an object, for which members are built.</param>
        /// <param name="name">The name of the member to be built (if both <paramref name="member" /> and <paramref name="name" /> are specified, <paramref name="member" /> will be used).</param>
        /// <param name="scope">The scope (for which part of the source code will accessible members be built).</param>
        /// <param name="selIndex">Index in the member list that should be selected (-1 if none should be selected).</param>
        public override void FillMembers(ISyntaxNode node, Point position, IListMembers members,
            object member, string name, CodeCompletionScope scope, ref int selIndex)
            => base.FillMembers(node, position, members, member, name,
                scope & ~CodeCompletionScope.CSharpAutos, ref selIndex);
    }
}
