// Stands in for the host (Autodesk.Windows.TaskDialog): shows nothing and answers its first button.
using System;
using System.Collections.Generic;

namespace Autodesk.Windows
{
    public enum TaskDialogIcon
    {
        Information,
        Warning
    }

    public class TaskDialogButton
    {
        public TaskDialogButton(int id, string text)
        {
            Id = id;
            Text = text;
        }

        public int Id { get; }
        public string Text { get; }
    }

    public class TaskDialog
    {
        public string WindowTitle { get; set; }
        public string MainInstruction { get; set; }
        public string ContentText { get; set; }
        public TaskDialogIcon MainIcon { get; set; }
        public bool UseCommandLinks { get; set; }
        public bool AllowDialogCancellation { get; set; }
        public List<TaskDialogButton> Buttons { get; } = new();

        /// <summary>
        /// Returns the id of the button chosen.
        /// </summary>
        public int Show(IntPtr owner) => Buttons.Count > 0 ? Buttons[0].Id : 0;
    }
}
