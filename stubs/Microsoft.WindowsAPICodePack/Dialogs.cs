// Stands in for the Windows API Code Pack's common file dialogs (Microsoft.WindowsAPICodePack.Dialogs), which are not
// served: the shell's Vista-style dialogs are shown here as WinForms' own open-file and folder dialogs (the filters as
// the open dialog's file types); controls added to a dialog keep the values they were given.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Forms;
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
        /// <summary>The common file dialogs are shown (as WinForms' own dialogs).</summary>
        public static bool IsPlatformSupported => true;

        public string Title { get; set; }
        public string InitialDirectory { get; set; }
        public bool EnsureReadOnly { get; set; }
        public bool AllowNonFileSystemItems { get; set; }
        public string FileName { get; protected set; }
        public Collection<CommonFileDialogFilter> Filters { get; } = new Collection<CommonFileDialogFilter>();
        public Collection<CommonFileDialogControl> Controls { get; } = new Collection<CommonFileDialogControl>();

        /// <summary>The WinForms dialog that shows this one.</summary>
        protected abstract CommonDialog CreateDialog();

        /// <summary>Shows the dialog; Ok with FileName the file or folder chosen, else Cancel.</summary>
        public CommonFileDialogResult ShowDialog()
        {
            using (CommonDialog dialog = CreateDialog())
            {
                if (dialog.ShowDialog() != DialogResult.OK) return CommonFileDialogResult.Cancel;
                FileName = dialog is FolderBrowserDialog folder ? folder.SelectedPath : ((FileDialog)dialog).FileName;
                return CommonFileDialogResult.Ok;
            }
        }

        public void Dispose() { }
    }

    public class CommonOpenFileDialog : CommonFileDialog
    {
        public bool IsFolderPicker { get; set; }
        public bool Multiselect { get; set; }

        protected override CommonDialog CreateDialog()
        {
            if (IsFolderPicker)
                return new FolderBrowserDialog { Description = Title, SelectedPath = InitialDirectory ?? "", ShowNewFolderButton = false };
            return new OpenFileDialog
            {
                Title = Title,
                InitialDirectory = InitialDirectory ?? "",
                Multiselect = Multiselect,
                Filter = string.Join("|", Filters.Select(f => f.ToString())),
            };
        }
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

        /// <summary>The filter as a WinForms file dialog's "name|patterns" pair: an extension ("csv") is "*.csv", a pattern stays as it is.</summary>
        public override string ToString()
        {
            string patterns = string.Join(";", Extensions.Select(e => e.Contains("*") ? e : "*." + e.TrimStart('.')));
            return (ShowExtensions ? DisplayName + " (" + patterns + ")" : DisplayName) + "|" + patterns;
        }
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
