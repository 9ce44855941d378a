using System;
using Autodesk.Windows;

namespace PPK;

/// <summary>
/// Wraps the host's task dialog.
/// </summary>
public class PpkTaskDialog
{
    /// <summary>
    /// Shows the dialog and returns the 1-based number of the button chosen.
    /// </summary>
    public int CreateTaskDialog(string mainInstruction, string content, bool useCommandLinks, string[] buttons,
        bool allowCancellation, IntPtr owner, TaskDialogIcon icon, string title)
    {
        var taskDialog = new TaskDialog
        {
            WindowTitle = title,
            MainInstruction = mainInstruction,
            ContentText = content,
            MainIcon = icon,
            UseCommandLinks = useCommandLinks,
            AllowDialogCancellation = allowCancellation
        };
        for (var i = 0; i < buttons.Length; i++)
            taskDialog.Buttons.Add(new TaskDialogButton(i + 1, buttons[i]));
        return taskDialog.Show(owner);
    }
}
