/*
 * Keeps one Windows Task Scheduler task per job bag, which runs the coordinator executable for the
 * active Sage company. Tasks live in the "Sage 200 Automation" folder, in a subfolder named after
 * the company, on the machine named by the first segment of the automation path. CreateOrEdit
 * builds that folder path with Root, finds the task with Fetch, rewrites its action with
 * ApplyDetails and registers it, then opens the scheduler's edit dialog. Delete removes the task
 * but never creates folders.
 */
#region Using

using Microsoft.Win32.TaskScheduler;
using Sage.Common.Syscon;
using Sage.Tenancy;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Draroro.Sage200.Coordinators;

#endregion

namespace Draroro.Sage200.Forms.Automation
{
    public static class JobBagScheduledTask
    {
        #region Constants

        /// <summary>
        /// Top-level scheduler folder; each company gets its own subfolder beneath it.
        /// </summary>
        public const string RootFolderName = "Sage 200 Automation";

        #endregion

        #region Public Methods

        public static void CreateOrEdit(QUAVONEXJobBag JobBag, string PreviousName)
        {
            QUAVONEXSetting Setting = null;

            Setting = QUAVONEXSettings.Fetch();

            // Creating a task needs the machine name from this path, so a missing path is an error
            // here, while Delete simply returns.
            if (string.IsNullOrEmpty(Setting.AutomationPath))
            {
                throw new System.Data.DataException("Automation Path not configured correctly, unable to continue process.");
            }

            string Company = Sage.Accounting.Application.StaticActiveCompanyName;

            // The first non-empty segment of the path is the target machine, e.g. "\\host\bin"
            // gives "host".
            var Folder = Root(new TaskService(Setting.AutomationPath.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries)[0]).RootFolder, RootFolderName);

            Folder = Root(Folder, Company);

            var Task = Fetch(Folder, JobBag.Name);

            // On a rename, the old task's definition is carried over so its triggers and settings
            // survive, then the old task is removed.
            if ((Task == null) && !string.IsNullOrEmpty(PreviousName) && (PreviousName != JobBag.Name))
            {
                var PreviousTask = Fetch(Folder, PreviousName);

                if (PreviousTask != null)
                {
                    var Definition = PreviousTask.Definition;

                    ApplyDetails(Definition, Setting, Company, JobBag);

                    Task = Folder.RegisterTaskDefinition(JobBag.Name, Definition);

                    Folder.DeleteTask(PreviousName, false);
                }
            }

            // After a rename, Task is already set, so the else branch re-applies the details and
            // registers the same definition again.
            if (Task == null)
            {
                var NewTaskDefinition = TaskService.Instance.NewTask();

                NewTaskDefinition.RegistrationInfo.Description = JobBag.Name;

                ApplyDetails(NewTaskDefinition, Setting, Company, JobBag);

                Task = Folder.RegisterTaskDefinition(JobBag.Name, NewTaskDefinition);
            }
            else
            {
                var Definition = Task.Definition;

                ApplyDetails(Definition, Setting, Company, JobBag);

                Task = Folder.RegisterTaskDefinition(JobBag.Name, Definition);
            }

            // The dialog opens editable and registers the task when accepted, so triggers are set
            // by the user here.
            using (var dialog = new Microsoft.Win32.TaskScheduler.TaskEditDialog(Task, true, true))
            {
                dialog.ShowDialog();
            }

        }

        /// <summary>
        /// Deletes the job bag's task from the company's automation folder, when there is one
        /// </summary>
        public static void Delete(QUAVONEXJobBag JobBag)
        {
            QUAVONEXSetting Setting = QUAVONEXSettings.Fetch();

            if (string.IsNullOrEmpty(Setting.AutomationPath))
            {
                return;
            }

            var Folder = new TaskService(Setting.AutomationPath.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries)[0]).RootFolder.SubFolders
                .FirstOrDefault(SubFolder => SubFolder.Name == RootFolderName)?.SubFolders
                .FirstOrDefault(SubFolder => SubFolder.Name == Sage.Accounting.Application.StaticActiveCompanyName);

            // Deleting only when the task is found avoids an error for a job bag that was never
            // scheduled.
            if ((Folder != null) && (Fetch(Folder, JobBag.Name) != null))
            {
                Folder.DeleteTask(JobBag.Name, false);
            }
        }

        /// <summary>
        /// Same coordinator call as the scheduled action, wrapped in cmd /c for use as a single
        /// command string.
        /// </summary>
        public static string CommandLine(QUAVONEXSetting Setting, string Company, QUAVONEXJobBag JobBag)
        {
            return "cmd /c \"" + Setting.AutomationBinFolder + "\\Draroro.Sage200.Coordinator.exe\" " + Arguments(Setting, Company, JobBag);
        }

        /// <summary>
        /// Example: company "Demo", bin "C:\Bin", job bag "Nightly" and ItemSequence 3 give
        /// -db:"Demo" -f:"C:\Bin" followed by JobBagFunction's full type name, then "Nightly" ITEM
        /// 3.
        /// </summary>
        public static string Arguments(QUAVONEXSetting Setting, string Company, QUAVONEXJobBag JobBag, int? ItemSequence = null)
        {
            var ArgumentList = new List<string>();

            ArgumentList.Add(string.Format("-db:\"{0}\"", Company));
            ArgumentList.Add(string.Format("-f:\"{0}\" {1}", Setting.AutomationBinFolder, typeof(JobBagFunction).FullName));
            ArgumentList.Add(string.Format("\"{0}\"", JobBag.Name));

            if (ItemSequence != null)
            {
                ArgumentList.Add("ITEM");
                ArgumentList.Add(ItemSequence.Value.ToString());
            }

            return string.Join(@" ", ArgumentList);
        }

        public static string Executable(QUAVONEXSetting Setting)
        {
            return System.IO.Path.Combine(Setting.AutomationBinFolder, "Draroro.Sage200.Coordinator.exe");
        }

        #endregion

        #region Private Methods

        private static void ApplyDetails(TaskDefinition TaskDefinition, QUAVONEXSetting Setting, string Company, QUAVONEXJobBag JobBag)
        {
            TaskDefinition.RegistrationInfo.Description = JobBag.Name;

            // Clearing first leaves exactly one action, even when an existing definition is
            // reused.
            TaskDefinition.Actions.Clear();

            // The executable path is quoted in case it contains spaces, and the bin folder is the
            // working directory.
            TaskDefinition.Actions.Add(new ExecAction("\"" + Executable(Setting) + "\"", Arguments(Setting, Company, JobBag), Setting.AutomationBinFolder));
        }

        /// <summary>
        /// Linear search by exact name; returns null when no task matches.
        /// </summary>
        private static Task Fetch(TaskFolder TaskFolder, string Name)
        {
            foreach (var Task in TaskFolder.Tasks)
            {
                if (Task.Name == Name)
                {
                    return Task;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the named subfolder, creating it when it does not exist yet.
        /// </summary>
        private static TaskFolder Root(TaskFolder TaskFolder, string Name)
        {
            foreach (var SubFolder in TaskFolder.SubFolders)
            {
                if (SubFolder.Name == Name)
                {
                    return SubFolder;
                }
            }

            return TaskFolder.CreateFolder(Name);
        }

        #endregion
    }
}
