// Stand-in for PDFTron: pdftron.PDF.Tools, the viewer's tool manager. It records which tool is
// current; the tools themselves (selecting, panning, drawing annotations) are not rebuilt.
namespace pdftron.PDF.Tools
{
    public class ToolManager
    {
        public enum ToolType
        {
            e_pan,
            e_text_select,
            e_text_select_rectangular,
            e_annot_edit,
            e_line_create,
            e_arrow_create,
            e_oval_create,
            e_rect_create,
            e_ink_create,
            e_text_highlight,
            e_text_underline,
            e_text_strikeout,
            e_text_squiggly,
            e_text_annot_create,
            e_sticky_note_create
        }

        private readonly PDFViewWPF view;

        public ToolManager(PDFViewWPF view)
        {
            this.view = view;
            CurrentTool = new Tool(ToolType.e_pan);
        }

        public Tool CurrentTool { get; private set; }

        /// <summary>Makes a tool of the given type the current one (whether it is sticky makes no difference here).</summary>
        public Tool CreateTool(ToolType mode, Tool currentTool, bool stickyTool = false)
        {
            CurrentTool = new Tool(mode);
            return CurrentTool;
        }

        /// <summary>Drops the text selection the tools made in the viewer.</summary>
        public void ClearSelectedTextHighlighting()
        {
            view.ClearSelection();
        }
    }

    public class Tool
    {
        internal Tool(ToolManager.ToolType mode)
        {
            ToolMode = mode;
        }

        public ToolManager.ToolType ToolMode { get; private set; }
    }
}
