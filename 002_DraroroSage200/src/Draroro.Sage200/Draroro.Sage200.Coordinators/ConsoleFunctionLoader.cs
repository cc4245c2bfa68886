using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
namespace Draroro.Sage200.Coordinators
{
	public static class ConsoleFunctionLoader
	{
		///<summary>
		///   Folder of the job bag item currently being run. Assembly resolution failures
		///   look for the missing assembly here first, then in the application folder.
		///   Set by <see cref="Draroro.Sage200.Coordinators.JobBagRun"/> from the item's
		///   resolved assembly folder and cleared again once the item has run.
		///</summary>
		public static String CurrentItemFolder;

		/// <summary>
		///   Wires up the sidecar resolver — see <see cref="CurrentItemFolder"/>.
		/// </summary>
		static ConsoleFunctionLoader()
		{
			AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
			{
				String simple = new AssemblyName(args.Name).Name + ".dll";
				String[] folders = new[] { CurrentItemFolder, AppDomain.CurrentDomain.BaseDirectory };
				foreach(String folder in folders)
				{
					if(String.IsNullOrEmpty(folder)) { continue; }
					String candidate = Path.Combine(folder, simple);
					if(File.Exists(candidate))
					{
						return Assembly.LoadFrom(candidate);
					}
				}
				return null;
			};
		}

		/// <summary>
		///   Loads a script assembly from its resolved full path. If the same assembly
		///   (by simple name) is already loaded, the one already loaded is returned so
		///   types stay compatible, and a differing path is logged.
		///</summary>
		public static Assembly Load(String Path)
		{
			if(!File.Exists(Path))
			{
				throw new FileNotFoundException("Assembly not found at resolved path: " + Path, Path);
			}
			AssemblyName target = AssemblyName.GetAssemblyName(Path);
			Assembly[] loadedArray = AppDomain.CurrentDomain.GetAssemblies();
			for(int i = 0; i < loadedArray.Length; i++)
			{
				Assembly loaded = loadedArray[i];
				if(loaded.IsDynamic || loaded.ReflectionOnly) { continue; }
				if(!String.Equals(loaded.GetName().Name, target.Name, StringComparison.OrdinalIgnoreCase)) { continue; }
				String loadedPath = AssemblyLocationOf(loaded);
				if(!String.IsNullOrEmpty(loadedPath) && !String.Equals(loadedPath, Path, StringComparison.OrdinalIgnoreCase))
				{
					if(String.Equals(System.IO.Path.GetFileName(loadedPath), System.IO.Path.GetFileName(Path), StringComparison.OrdinalIgnoreCase))
					{
						Log.Info("'" + target.Name + "' already loaded as '" + loadedPath + "'; using it even though '" + Path + "' was requested (path-case only difference).");
					}
					else
					{
						Log.Warn("'" + target.Name + "' already loaded as '" + loadedPath + "'. Using it even though '" + Path + "'");
					}
				}
				return loaded;
			}
			try
			{
				return Assembly.Load(target); // resolves via the app bin when present there
			}
			catch(FileNotFoundException) { /* fall through to path load */ }
			catch(FileLoadException) { /* fall through to path load */ }
			return Assembly.LoadFrom(Path);
		}
		private static String AssemblyLocationOf(Assembly Assembly)
		{
			try
			{
				return Assembly.Location;
			}
			catch(Exception)
			{
				return null;
			}
		}
		public static Boolean IsConsoleFunction(Type Type)
		{
			if(typeof(ConsoleFunction).IsAssignableFrom(Type))
			{
				return true;
			}
			// assignability fails when the function is compiled against a ConsoleFunction
			// type loaded from a different assembly binding: fall back to matching by full
			// type name somewhere in the base-type chain
			for(Type t = Type.BaseType; t != null; t = t.BaseType)
			{
				// ReSharper disable once InvertIf
				if(t.FullName == typeof(ConsoleFunction).FullName)
				{
					return true;
				}
			}
			return false;
		}
		public static Object CreateInstance(Type Type)
		{
			var instance = Activator.CreateInstance(Type);
			// ReSharper disable once InvertIf
			if(instance == null)
			{
				throw new ApplicationException("Activator.CreateInstance returned null for console function type '" + Type.FullName + "'. Is its constructor public and parameterless?");
			}
			return instance;
		}
		public static void Invoke(Object Function, String[] Arguments)
		{
			// a compile-time ConsoleFunction is invoked directly
			if(Function is ConsoleFunction cf)
			{
				cf.Start(Arguments);
				return;
			}
			// a console function compiled against a different ConsoleFunction type can't be
			// cast to the loader's own type, so invoke its public Start(string[]) reflectively
			Type t = Function.GetType();
			Log.Warn("Type '" + t.FullName + "' derives from a differently-loaded ConsoleFunction (" + ConsoleFunctionLoader.AssemblyLocationOf(t.BaseType.Assembly) + " vs " + ConsoleFunctionLoader.AssemblyLocationOf(typeof(ConsoleFunction).Assembly) + " loaded here). Invoking its Start(string[]) via reflection.");
			MethodInfo start = t.GetMethod("Start", new Type[] { typeof(String[]) });
			if(start == null)
			{
				throw new ApplicationException("Type '" + t.FullName + "' has no public Start(string[]) to invoke - is it a console function?");
			}
			try
			{
				start.Invoke(Function, new Object[] { Arguments });
			}
			catch(TargetInvocationException tie) when(tie.InnerException != null)
			{
				// surface the real failure instead of a TargetInvocationException wrapper, just
				// as a direct Start(...) call would have thrown it
				ExceptionDispatchInfo.Capture(tie.InnerException).Throw();
			}
		}
	}
}
