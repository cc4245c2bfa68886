// Stands in for the Windows API Code Pack's common file dialogs (Microsoft.WindowsAPICodePack.Dialogs). The Vista-style
// shell dialogs do not exist here, so IsPlatformSupported is false and callers take their own fallbacks, as the real
// library has them do on a platform without the shell dialogs (where it throws PlatformNotSupportedException).
using System;
using System.Collections.ObjectModel;
using Microsoft.WindowsAPICodePack.Dialogs.Controls;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2
    }

    public abstract class CommonFileDialog : IDisposable
    {
        /// <summary>The shell's common file dialogs are not available on this platform.</summary>
        public static bool IsPlatformSupported => false;

        public string Title { get; set; }
        public string InitialDirectory { get; set; }
        public bool EnsureReadOnly { get; set; }
        public bool AllowNonFileSystemItems { get; set; }
        public string FileName { get; protected set; }
        public Collection<CommonFileDialogFilter> Filters { get; } = new Collection<CommonFileDialogFilter>();
        public Collection<CommonFileDialogControl> Controls { get; } = new Collection<CommonFileDialogControl>();

        public CommonFileDialogResult ShowDialog()
        {
            throw new PlatformNotSupportedException("The common file dialogs need the Windows shell.");
        }

        public void Dispose() { }
    }

    public class CommonOpenFileDialog : CommonFileDialog
    {
        public bool IsFolderPicker { get; set; }
        public bool Multiselect { get; set; }
    }

    public class CommonFileDialogFilter
    {
        public CommonFileDialogFilter() { }

        public CommonFileDialogFilter(string DisplayName, string ExtensionList)
        {
            this.DisplayName = DisplayName;
            foreach (string extension in ExtensionList.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
                Extensions.Add(extension.Trim());
        }

        public string DisplayName { get; set; }
        public bool ShowExtensions { get; set; }
        public Collection<string> Extensions { get; } = new Collection<string>();
    }
}

namespace Microsoft.WindowsAPICodePack.Dialogs.Controls
{
    public abstract class CommonFileDialogControl
    {
        public string Text { get; set; }
    }

    public class CommonFileDialogCheckBox : CommonFileDialogControl
    {
        public CommonFileDialogCheckBox(string Text, bool IsChecked)
        {
            this.Text = Text;
            this.IsChecked = IsChecked;
        }

        public bool IsChecked { get; set; }
    }
}
