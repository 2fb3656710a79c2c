using System.IO;
using WinOfflineReader.Epub;

namespace WinOfflineReader.Commands
{
    /// <summary>
    /// Checks that the chapter file a page load starts from (page) is there.
    /// </summary>
    class EpubPageInitCommand : AbstractCommand
    {
        /// <summary>
        /// The chapter's file path, or its "file://" source.
        /// </summary>
        public string page;

        public override void execute()
        {
            if (File.Exists(Spine.LocalPath(page)))
            {
                notifyComplete(this, null);
            }
            else
            {
                notifyError(ErrorType.WEBCALL_FILE_NOTFOUND);
            }
        }
    }
}
