/*
 * Contracts through which completion popups are themed: the box exposes its popup control and its
 * hint, whose fore and back colours can be set.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Veldevik.Editor.CodeCompletion
{
    public interface ICodeCompletion
    {
        ICodeCompletionBox CodeCompletionBox { get; }
        ICodeCompletionHint CodeCompletionHint { get; }
    }

    public interface ICodeCompletionBox
    {
        Control PopupControl { get; }
        ICodeCompletionHint CompletionHint { get; }
    }

    public interface ICodeCompletionHint
    {
        Color ForeColor { get; set; }
        Color BackColor { get; set; }
    }
}
