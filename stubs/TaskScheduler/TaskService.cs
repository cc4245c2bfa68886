// Stands in for the Windows Task Scheduler as TaskScheduler (Microsoft.Win32.TaskScheduler) reaches it: this machine's
// task folders and registered tasks. Each task folder is a directory and each registered task an XML file <name>.xml in
// it, under the folder named by the TASK_SCHEDULER_FOLDER environment variable (default: TaskScheduler in the machine's
// common application data folder). It keeps the tasks only: nothing runs them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Microsoft.Win32.TaskScheduler
{
    /// <summary>A machine's Task Scheduler: the stand-in holds this machine's tasks, whatever server is named.</summary>
    public class TaskService
    {
        public TaskService(string targetServer) { }

        public static TaskService Instance { get; } = new TaskService(null);

        private static string Store => Environment.GetEnvironmentVariable("TASK_SCHEDULER_FOLDER") is { Length: > 0 } folder
            ? folder
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TaskScheduler");

        public TaskFolder RootFolder => new TaskFolder(Directory.CreateDirectory(Store).FullName);

        public TaskDefinition NewTask() => new TaskDefinition();
    }

    public class TaskFolder
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(TaskDefinition));
        private readonly string folder;

        internal TaskFolder(string folder) { this.folder = folder; }

        public string Name => Path.GetFileName(folder);

        public IEnumerable<TaskFolder> SubFolders => Directory.GetDirectories(folder).OrderBy(d => d, StringComparer.Ordinal).Select(d => new TaskFolder(d)).ToList();

        public IEnumerable<Task> Tasks => Directory.GetFiles(folder, "*.xml").OrderBy(f => f, StringComparer.Ordinal).Select(Read).ToList();

        public TaskFolder CreateFolder(string subFolderName) => new TaskFolder(Directory.CreateDirectory(Path.Combine(folder, subFolderName)).FullName);

        /// <summary>Registers the definition under the name, replacing a task of that name.</summary>
        public Task RegisterTaskDefinition(string path, TaskDefinition definition)
        {
            using (var writer = new StreamWriter(Path.Combine(folder, path + ".xml")))
                Serializer.Serialize(writer, definition);
            return new Task(this, path, definition);
        }

        public void DeleteTask(string name, bool exceptionOnNotExists)
        {
            string file = Path.Combine(folder, name + ".xml");
            if (File.Exists(file))
                File.Delete(file);
            else if (exceptionOnNotExists)
                throw new FileNotFoundException("There is no task '" + name + "' in " + folder + ".", file);
        }

        private Task Read(string file)
        {
            using (var reader = new StreamReader(file))
                return new Task(this, Path.GetFileNameWithoutExtension(file), (TaskDefinition)Serializer.Deserialize(reader));
        }
    }

    /// <summary>A registered task.</summary>
    public class Task
    {
        private readonly TaskFolder folder;

        internal Task(TaskFolder folder, string name, TaskDefinition definition)
        {
            this.folder = folder;
            Name = name;
            Definition = definition;
        }

        public string Name { get; }

        public TaskDefinition Definition { get; }

        /// <summary>Registers the task's definition again, with the changes made to it.</summary>
        public void RegisterChanges() => folder.RegisterTaskDefinition(Name, Definition);
    }

    [XmlRoot("Task")]
    public class TaskDefinition
    {
        public RegistrationInfo RegistrationInfo { get; set; } = new RegistrationInfo();

        [XmlArrayItem("Exec")]
        public List<ExecAction> Actions { get; } = new List<ExecAction>();

        /// <summary>When the task is to run, as written in its file.</summary>
        [XmlArrayItem("Trigger")]
        public List<string> Triggers { get; } = new List<string>();
    }

    public class RegistrationInfo
    {
        public string Description { get; set; }
    }

    /// <summary>Starts a program: the program's path, its arguments and the folder it starts in.</summary>
    public class ExecAction
    {
        public ExecAction() { }

        public ExecAction(string path, string arguments, string workingDirectory)
        {
            Path = path;
            Arguments = arguments;
            WorkingDirectory = workingDirectory;
        }

        public string Path { get; set; }
        public string Arguments { get; set; }
        public string WorkingDirectory { get; set; }

        /// <summary>The command line the action starts.</summary>
        public override string ToString() => Path + " " + Arguments;
    }
}
