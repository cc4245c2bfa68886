// Stands in for TaskSchedulerEditor's TaskEditDialog: the dialog that shows a registered task for review. It lists the
// task's name, description, actions and triggers, read-only; on OK it registers the task again when asked to (RegisterTaskOnAccept).
using System.Linq;
using System.Windows.Forms;

namespace Microsoft.Win32.TaskScheduler
{
    public class TaskEditDialog : Form
    {
        private readonly TextBox details;

        public TaskEditDialog(Task task, bool editable, bool registerOnAccept)
        {
            Task = task;
            Editable = editable;
            RegisterTaskOnAccept = registerOnAccept;
            Text = task.Name;
            Width = 560;
            Height = 320;
            details = new TextBox { Multiline = true, ReadOnly = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Both };
            details.Text = string.Join("\r\n", new[] { task.Name, task.Definition.RegistrationInfo.Description }
                .Concat(task.Definition.Actions.Select(a => a.ToString()))
                .Concat(task.Definition.Triggers.Select(t => t.ToString())));
            Button ok = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            ok.Click += (s, e) => { if (RegisterTaskOnAccept) Task.RegisterChanges(); };
            Controls.Add(details);
            Controls.Add(ok);
            AcceptButton = ok;
        }

        public Task Task { get; }
        public bool Editable { get; }
        public bool RegisterTaskOnAccept { get; set; }
    }
}
