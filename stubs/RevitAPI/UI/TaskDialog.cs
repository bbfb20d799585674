// Stand-in for Revit's API (TaskDialog): a dialog writes its title and text to standard output;
// Show() answers with the next result a test queued (TaskDialog.QueueResult), else Close.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.UI
{
    public enum TaskDialogResult { None = 0, Ok = 1, Cancel = 2, Retry = 4, Yes = 6, No = 7, Close = 8, CommandLink1 = 1001, CommandLink2 = 1002, CommandLink3 = 1003, CommandLink4 = 1004 }

    public enum TaskDialogCommandLinkId { CommandLink1 = 1001, CommandLink2 = 1002, CommandLink3 = 1003, CommandLink4 = 1004 }

    [Flags]
    public enum TaskDialogCommonButtons { None = 0, Ok = 1, Yes = 2, No = 4, Cancel = 8, Retry = 16, Close = 32 }

    public class TaskDialog
    {
        private static readonly Queue<TaskDialogResult> queuedResults = new Queue<TaskDialogResult>();
        private readonly List<string> commandLinks = new List<string>();

        public TaskDialog(string title) { Title = title; }

        public string Title { get; set; }
        public string MainInstruction { get; set; }
        public string MainContent { get; set; }
        public string ExpandedContent { get; set; }
        public string FooterText { get; set; }
        public TaskDialogCommonButtons CommonButtons { get; set; }
        public TaskDialogResult DefaultButton { get; set; }

        public void AddCommandLink(TaskDialogCommandLinkId id, string mainContent) => AddCommandLink(id, mainContent, null);

        public void AddCommandLink(TaskDialogCommandLinkId id, string mainContent, string supplementalContent) =>
            commandLinks.Add($"[{id}] {mainContent}" + (string.IsNullOrEmpty(supplementalContent) ? "" : $" ({supplementalContent})"));

        /// <summary>A dialog with a Close button: writes the title and text; the answer is always Close.</summary>
        public static TaskDialogResult Show(string title, string mainInstruction)
        {
            Console.WriteLine($"[TaskDialog] {title}");
            Console.WriteLine(mainInstruction);
            return TaskDialogResult.Close;
        }

        /// <summary>Writes the dialog, then answers with the next queued result, else Close.</summary>
        public TaskDialogResult Show()
        {
            Console.WriteLine($"[TaskDialog] {Title}");
            foreach (var text in new[] { MainInstruction, MainContent })
                if (!string.IsNullOrEmpty(text)) Console.WriteLine(text);
            foreach (var link in commandLinks) Console.WriteLine("  " + link);
            foreach (var text in new[] { ExpandedContent, FooterText })
                if (!string.IsNullOrEmpty(text)) Console.WriteLine(text);
            return queuedResults.Count > 0 ? queuedResults.Dequeue() : TaskDialogResult.Close;
        }

        // ---- members of the stand-in that tests use ----

        /// <summary>Queues the user's answer to the next TaskDialog.Show() (instance dialogs only).</summary>
        public static void QueueResult(TaskDialogResult result) => queuedResults.Enqueue(result);
        public static void ClearQueuedResults() => queuedResults.Clear();
        public static int QueuedResultCount => queuedResults.Count;
    }
}
