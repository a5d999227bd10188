using System;
using System.Threading.Tasks;

namespace Zenlelio.Micro.Document
{
    /// <summary>
    /// Extensions to the IDocument interface. These methods are
    /// mostly adaptations of the bizarre methods used to save Carl
    /// Zenlelio image files in a modal dialog environment.
    /// </summary>
    [Obsolete(DocumentExtensions.ObsoleteMessage)]
    public static class DocumentExtensions
    {
        public const string ObsoleteMessage =
            "These extension methods may not work as expected.\r\n" +
            "In particular, ImageDocument.SaveAsAsync is not really complete\r\n" +
            "when the returned task completes.\r\n" +
            "See https://devops.example/workitems/1424583";

        /// <summary>
        /// Asynchronous version of SaveAs.
        /// </summary>
        /// <param name="document">The target document.</param>
        /// <param name="fileName">The fileName paramter for SaveAs.</param>
        /// <returns>The task that performs the save.</returns>
        [Obsolete(ObsoleteMessage)]
        public static Task SaveAsAsync(this IDocument document, string fileName) =>
            SaveCoreAsync(
                document,
                document => {
                    document.BeginSaveAs(fileName);
                });

        /// <summary>
        /// Asynchronous version of Save.
        /// </summary>
        /// <param name="document">The target document.</param>
        /// <returns>The task that performs the save.</returns>
        [Obsolete(ObsoleteMessage)]
        public static Task SaveAsync(this IDocument document) =>
            SaveCoreAsync(
                document,
                document => {
                    document.BeginSave();
                });

        [Obsolete(ObsoleteMessage)]
        public static Task SaveCopyAsync(this IDocument document, string fileName) =>
            SaveCoreAsync(
                document,
                document => {
                    document.BeginSaveCopy(fileName);
                });

        [Obsolete(ObsoleteMessage)]
        public static Task SaveCoreAsync<TDocument>(TDocument document, Action<TDocument> beginSaveAction)
            where TDocument: IDocument
        {
            // The task result is the document itself, so callers get back the instance they saved
            // without keeping their own reference.
            var tcs = new TaskCompletionSource<IDocument>(document);
            beginSaveAction(document);
            // BeginSave* may finish synchronously; only when a save is still running is the Saved
            // event awaited, otherwise the task completes at once.
            if (document.IsSaving) {
                EventHandler<DocumentSaveEventArgs>? handler = null;
                // The handler unsubscribes itself on the first Saved event, so one call completes
                // its task exactly once and does not keep the task source reachable from the
                // document.
                handler = (sender, e) => {
                    var target = (IDocument) sender;
                    target.Saved -= handler;
                    if (e.Cancel) {
                        // A cancelled save ends the task as cancelled rather than faulted, so
                        // awaiting callers see a TaskCanceledException.
                        tcs.TrySetCanceled();
                    }
                    else {
                        tcs.SetResult(target);
                    }
                };
                // The handler is attached after BeginSave* has been called; a Saved event raised
                // before this line would not complete the task.
                document.Saved += handler;
            }
            else {
                tcs.SetResult(document);
            }

            return tcs.Task;
        }
    }
}
