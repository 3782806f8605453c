/*
 * Fixed style names under which a theme's colours are stored as lex styles, so each part of the
 * user interface finds its colour by name. A value does not always spell out its field name: "Vs",
 * "Pen Color", "Highlight" and "Color" are dropped from several. Look up the string itself, not a
 * form built from the field name.
 */
namespace Veldevik.Editor
{
    /// <summary>Names of the lex styles a visual theme keeps its colours in.</summary>
    public static class VisualThemeConsts
    {
        /// <summary>
        /// Being const, each value is copied into calling assemblies at compile time, so changing
        /// one means rebuilding them.
        /// </summary>
        public const string ActiveSelectionInternalName = "Active Selection";
        public const string BraceMatchingInternalName = "Brace Matching";
        /// <summary>
        /// FindLexStyle ignores case, so two names differing only in case would find the same
        /// style; every value here differs in more than case.
        /// </summary>
        public const string CodeCompletionBoxBorderColorInternalName = "Code Completion Box Border";
        public const string CodeCompletionBoxCategoryFilterButtonHoveredColorInternalName = "Code Completion Box Category Filter Button Hovered";
        public const string CodeCompletionBoxCategoryFilterButtonPressedColorInternalName = "Code Completion Box Category Filter Button Pressed";
        public const string CodeCompletionBoxCategoryFilterToolbarBackgroundColorInternalName = "Code Completion Box Category Filter Toolbar Background";
        /// <summary>
        /// FindLexStyle compares whole strings, so the longer names that begin with this one never
        /// match it.
        /// </summary>
        public const string CodeCompletionBoxColorInternalName = "Code Completion Box";
        public const string CodeCompletionBoxItemFocusRectangleColorInternalName = "Code Completion Box Item Focus Rectangle";
        public const string CodeCompletionBoxNoSuggestionsTextColorInternalName = "Code Completion Box No Suggestions Text";
        public const string CodeCompletionHintColorInternalName = "Code Completion Hint";
        /// <summary>
        /// The value drops "Pen Color" from the field name.
        /// </summary>
        public const string CodeOutlinePenColorInternalName = "Code Outline";
        public const string GutterPenColorInternalName = "Gutter";
        public const string HighlightBlockAreaColorInternalName = "Highlight Block Area";
        public const string HighlightOutlineAreaColorInternalName = "Highlight Outline Area";
        public const string HyperTextInternalName = "Hyper Text";
        public const string InactiveSelectionInternalName = "Inactive Selection";
        public const string LineModificatorChangedInternalName = "Line Modificator Changed";
        public const string LineModificatorSavedInternalName = "Line Modificator Saved";
        public const string LineNumbersInternalName = "Line Numbers";
        public const string LineSeparatorInternalName = "Line Separator";
        public const string MisspelledWordsInternalName = "Misspelled Words";
        /// <summary>
        /// Both values omit the "Highlight" and "Color" that their field names carry.
        /// </summary>
        public const string PopupPanelFocusHighlightIndicatorFocusedColorInternalName = "Popup Panel Focus Indicator Focused";
        public const string PopupPanelFocusHighlightIndicatorNonFocusedColorInternalName = "Popup Panel Focus Indicator Non Focused";
        public const string PopupPanelResizeGripperColorInternalName = "Popup Panel Resize Gripper";
        public const string ScrollBackgroundColorInternalName = "Scroll Background";
        public const string SymbolsInternalName = "Symbols";
        public const string ThumbHoveredColorInternalName = "Thumb Hovered";
        public const string ThumbNormalColorInternalName = "Thumb Normal";
        public const string ThumbPressedColorInternalName = "Thumb Pressed";
        /// <summary>
        /// These values drop the "Vs" prefix of their field names.
        /// </summary>
        public const string VsControlsButtonHoveredColorInternalName = "Controls Button Hovered";
        public const string VsControlsButtonPressedColorInternalName = "Controls Button Pressed";
        public const string VsControlsControlBackgroundColorInternalName = "Controls Background";
        public const string VsControlsControlTextNormalColorInternalName = "Controls Text";
        public const string VsControlsPopupBorderColorInternalName = "Controls Popup Border";
        public const string VsControlsToggleButtonHoveredColorInternalName = "Controls Toggle Button Hovered";
        public const string VsControlsToggleButtonPressedBorderColorInternalName = "Controls Toggle Button Pressed Border";
        public const string WhiteSpaceInternalName = "White Space";
        public const string WindowColorInternalName = "Window";
    }
}
