using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;

namespace Draroro.Sage200.Models
{
    /// <summary>
    /// Discovers the available console functions by inspecting the DLLs sitting in a directory and reporting public classes
    /// with a parameterless constructor that inherit from the console function base class. The work is done in a separate
    /// application domain so that none of the assemblies that are inspected remain locked after the scan has finished (and so
    /// that a DLL that fails to load does not bring the caller down with it).
    /// </summary>
    public static class ConsoleFunctionScanner
    {
        /// <summary>
        /// Fully qualified name of the base class that every valid console function inherits from.
        /// </summary>
        public const string BaseTypeFullName = "Draroro.Sage200.ConsoleFunction";

        /// <summary>
        /// File pattern for the assemblies that are inspected when no other pattern is supplied.
        /// </summary>
        public const string FilePattern = "Draroro.Sage200*.dll";

        /// <summary>
        /// Registry key (current user) that holds the install folder used to resolve dependencies.
        /// </summary>
        private const string InstallKey = @"Software\ConsoleFunctions";

        /// <summary>
        /// Registry value under the install key that holds the install folder.
        /// </summary>
        private const string InstallValue = "Folder";

        /// <summary>
        /// Types that should never be returned even when they inherit from the base class.
        /// </summary>
        public static readonly string[] ExcludedTypes = new string[] { BaseTypeFullName };

        /// <summary>
        /// Console functions whose type name ends with any of these (case-insensitive) are never returned.
        /// </summary>
        public static readonly string[] ExcludedNameSuffixes = new string[] {
            "MenuSystemCheck",
            "FixContentManagementProperty",
            "FixPowerpointNotes",
            "FixPowerpointRelationships"
        };

        /// <summary>
        /// True when a type should be suppressed from the console function list purely by its name - anything that ends in
        /// one of the excluded suffixes (case-insensitive).
        /// </summary>
        /// <param name="TypeName"></param>
        /// <returns></returns>
        public static bool IsExcludedName(string TypeName)
        {
            if (String.IsNullOrEmpty(TypeName))
            {
                return false;
            }
            // A name such as "XFixPowerpointNotes" or "xfixpowerpointnotes" is excluded as well.
            return ExcludedNameSuffixes.Any(s => TypeName.EndsWith(s, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Scans every assembly inside the supplied folder (top level only) and returns the console functions that
        /// were discovered along with any diagnostics that were produced.
        /// </summary>
        /// <param name="Folder"></param>
        /// <returns></returns>
        public static ConsoleFunctionScan ScanFolder(string Folder)
        {
            return ScanFolder(Folder, FilePattern);
        }

        /// <summary>
        /// As above but using a caller supplied file pattern (e.g. "Other*.dll") to decide which assemblies to inspect.
        /// </summary>
        /// <param name="Folder"></param>
        /// <param name="Pattern"></param>
        /// <returns></returns>
        public static ConsoleFunctionScan ScanFolder(string Folder, string Pattern)
        {
            if (String.IsNullOrEmpty(Folder) || !Directory.Exists(Folder))
            {
                throw new DirectoryNotFoundException("Cannot find the folder: " + Folder + ".");
            }
            // Sorting makes the order of functions and diagnostics the same on every run. A null
            // Pattern throws here.
            string[] files = Directory.GetFiles(Folder, Pattern).OrderBy(f => f, StringComparer.OrdinalIgnoreCase).ToArray();
            return Scan(Folder, files);
        }

        /// <summary>
        /// Scans a single assembly for console functions. Only that one assembly is inspected; the folder the assembly sits
        /// in is used to resolve its dependencies.
        /// </summary>
        /// <param name="AssemblyPath"></param>
        /// <returns></returns>
        public static ConsoleFunctionScan ScanFile(string AssemblyPath)
        {
            if (String.IsNullOrEmpty(AssemblyPath) || !File.Exists(AssemblyPath))
            {
                throw new FileNotFoundException("Cannot find the assembly: " + AssemblyPath + ".");
            }
            // A full path gives an absolute directory, so InspectFile always finds the file inside
            // the scanned folder.
            AssemblyPath = Path.GetFullPath(AssemblyPath);
            return Scan(Path.GetDirectoryName(AssemblyPath), new string[] { AssemblyPath });
        }

        /// <summary>
        /// The actual scan, where every supplied assembly was already chosen up front. The work is done inside a temporary
        /// application domain so that the use of ReflectionOnlyLoad (which cannot execute any code anyway) and the
        /// resolution of any dependency from the supplied folder(s) does not have an influence on the host process at all.
        /// </summary>
        /// <param name="Folder">The full path to the folder containing the supplied assemblies</param>
        /// <param name="Files">The full path of each assembly to inspect</param>
        /// <returns></returns>
        private static ConsoleFunctionScan Scan(string Folder, string[] Files)
        {
            var setup = new AppDomainSetup();
            // Sharing the host's base folder and configuration lets the new domain find this
            // assembly by the same rules as the host.
            setup.ApplicationBase = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
            setup.ConfigurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            AppDomain domain = AppDomain.CreateDomain("Draroro.Sage200.ConsoleFunctionScan", null, setup);
            try
            {
                Type remoteType = typeof(ScanWorker);
                // ScanWorker derives from MarshalByRefObject, so this is a proxy and Run executes
                // inside the new domain. Its arguments and the returned scan must be able to cross
                // the domain boundary.
                var worker = (ScanWorker)domain.CreateInstanceFromAndUnwrap(remoteType.Assembly.Location, remoteType.FullName);
                // Dependencies are looked for in the scanned folder first and then in the install folder held in the
                // registry (when there is one).
                string[] probeFolders = new string[] { Folder, GetInstallFolder() };
                return worker.Run(Folder, Files, probeFolders, ExcludedTypes);
            }
            finally
            {
                try
                {
                    // Unloading runs even when Run throws. Only a refusal to unload is swallowed.
                    AppDomain.Unload(domain);
                }
                catch (CannotUnloadAppDomainException)
                {
                    // nothing more can be done when the domain refuses to unload
                }
            }
        }

        /// <summary>
        /// Reads the install folder from the current user's registry, null when it is not set or cannot be read.
        /// </summary>
        /// <returns></returns>
        private static string GetInstallFolder()
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(InstallKey))
                {
                    // A value that is not a string, such as a DWORD, yields null.
                    return key == null ? null : key.GetValue(InstallValue) as string;
                }
            }
            catch (Exception)
            {
                // Any registry failure, including missing permission, just leaves the scanned
                // folder as the only probe folder.
                return null;
            }
        }

        /// <summary>
        /// Marshal-by-reference executor that lives inside the inspection domain. Executing the scan itself in that domain
        /// keeps this process from ever loading the assemblies that are being inspected.
        /// </summary>
        private sealed class ScanWorker : MarshalByRefObject
        {
            private readonly Dictionary<string, Assembly> cache = new Dictionary<string, Assembly>(StringComparer.OrdinalIgnoreCase);
            private string[] probeFolders;
            private HashSet<string> excludedTypes;
            private ConsoleFunctionScan result;

            /// <summary>
            /// Inspects the supplied assemblies and returns the console functions that were found inside them.
            /// </summary>
            /// <param name="Folder"></param>
            /// <param name="Files"></param>
            /// <param name="ProbeFolders"></param>
            /// <param name="ExcludedTypes"></param>
            /// <returns></returns>
            public ConsoleFunctionScan Run(string Folder, string[] Files, string[] ProbeFolders, string[] ExcludedTypes)
            {
                // Null or missing folders, such as an unset install folder, are dropped. The order
                // is kept so the scanned folder is still tried first.
                probeFolders = ProbeFolders.Where(f => !String.IsNullOrEmpty(f) && Directory.Exists(f)).ToArray();
                // A null exclusion list becomes an empty set.
                excludedTypes = new HashSet<string>(ExcludedTypes ?? new string[0], StringComparer.OrdinalIgnoreCase);
                result = new ConsoleFunctionScan();
                // The handler must stay attached for the whole loop, because GetTypes and the base
                // type walk resolve dependencies lazily.
                AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve += OnReflectionOnlyAssemblyResolve;
                try
                {
                    foreach (string file in Files)
                    {
                        InspectFile(Folder, file);
                    }
                }
                finally
                {
                    AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve -= OnReflectionOnlyAssemblyResolve;
                }
                return result;
            }

            /// <summary>
            /// Inspects a single assembly for console functions. Anything that cannot be loaded is reported as a diagnostic
            /// instead of causing the whole scan to fail.
            /// </summary>
            /// <param name="Folder"></param>
            /// <param name="File"></param>
            private void InspectFile(string Folder, string File)
            {
                string file = Path.GetFileName(File);
                Assembly assembly;
                try
                {
                    assembly = LoadAssembly(File);
                }
                catch (Exception ex)
                {
                    // Files that are not managed assemblies fail here and are recorded without
                    // stopping the scan.
                    result.Diagnostics.Add(file + ": " + ex.Message);
                    return;
                }
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    // Some of the types will still be usable so keep going with whatever was loaded rather than dropping
                    // every console function from this assembly.
                    types = ex.Types.Where(t => t != null).ToArray();
                    // This takes the first non-null loader message. It may be null, and the
                    // message then ends after the dash.
                    string message = ex.LoaderExceptions == null ? null : ex.LoaderExceptions.Select(l => l == null ? null : l.Message).FirstOrDefault(m => m != null);
                    // With 10 type slots of which 3 are null, this reports "3 type(s) could not be
                    // examined".
                    result.Diagnostics.Add(String.Format("{0}: {1} type(s) could not be examined - {2}", file, ex.Types.Length - types.Length, message));
                }
                catch (Exception ex)
                {
                    result.Diagnostics.Add(file + ": failed to enumerate the types - " + ex.Message);
                    return;
                }
                // This compares folder strings exactly, so a trailing separator or a
                // relative-versus-full difference in Folder records the full path instead of the
                // bare file name.
                bool inScannedFolder = String.Equals(Path.GetDirectoryName(File), Folder, StringComparison.OrdinalIgnoreCase);
                foreach (Type type in types)
                {
                    try
                    {
                        // IsPublic is false for nested types, so even a public nested class is
                        // skipped.
                        if (type.IsAbstract || type.IsInterface || type.IsGenericTypeDefinition || !type.IsPublic)
                        {
                            continue;
                        }
                        if (!IsConsoleFunction(type))
                        {
                            continue;
                        }
                        // Exact exclusions match on the full name, while suffix exclusions match
                        // on the short name.
                        if (excludedTypes.Contains(type.FullName) || ConsoleFunctionScanner.IsExcludedName(type.Name))
                        {
                            continue;
                        }
                        // This finds only a public parameterless instance constructor.
                        if (type.GetConstructor(Type.EmptyTypes) == null)
                        {
                            continue;
                        }
                        result.Functions.Add(new ConsoleFunctionInfo()
                        {
                            AssemblyFile = inScannedFolder ? file : File,
                            TypeFullName = type.FullName,
                            TypeName = type.Name
                        });
                    }
                    catch (Exception ex)
                    {
                        result.Diagnostics.Add(file + ": could not examine the type " + type.FullName + " - " + ex.Message);
                    }
                }
            }

            /// <summary>
            /// Does the given Type ultimately inherit from the console function base class? A base type that cannot be
            /// resolved is simply treated as not being a console function.
            /// </summary>
            /// <param name="type"></param>
            /// <returns></returns>
            private static bool IsConsoleFunction(Type type)
            {
                try
                {
                    Type baseType = type.BaseType;
                    // Walking up the chain can trigger OnReflectionOnlyAssemblyResolve for the
                    // assembly that holds each base type. When that returns null the load surfaces
                    // here as FileNotFoundException or FileLoadException, and any other exception
                    // reaches the per-type catch in InspectFile.
                    while (baseType != null)
                    {
                        // Types are compared by full name rather than by Type identity because a
                        // reflection-only base type is never the same Type object as one loaded
                        // for execution.
                        if (baseType.FullName == BaseTypeFullName)
                        {
                            return true;
                        }
                        baseType = baseType.BaseType;
                    }
                }
                catch (FileNotFoundException)
                {
                    return false;
                }
                catch (FileLoadException)
                {
                    return false;
                }
                return false;
            }

            /// <summary>
            /// Loads the assembly for reflection only, the cache guards against loading the same assembly more than once
            /// (for example when it is also needed as a dependency of another one).
            /// </summary>
            /// <param name="File"></param>
            /// <returns></returns>
            private Assembly LoadAssembly(string File)
            {
                // The key is the file name without extension, matching the simple name used in the
                // resolve handler. A second file with the same simple name gets the assembly
                // cached for the first.
                string key = Path.GetFileNameWithoutExtension(File);
                Assembly assembly;
                if (!cache.TryGetValue(key, out assembly))
                {
                    // Loading from the bytes rather than from the path leaves the file on disk
                    // unlocked. The cached entry then serves both scanned files and dependencies
                    // that share its simple name.
                    assembly = Assembly.ReflectionOnlyLoad(System.IO.File.ReadAllBytes(File));
                    cache[key] = assembly;
                }
                return assembly;
            }

            /// <summary>
            /// ReflectionOnlyLoad will not probe anywhere apart from the GAC and the base folder when it cannot find a
            /// dependency, this resolves the remaining dependencies from the probe folders. The dependency is still only
            /// ever inspected (reflection only) so no code is executed for it either.
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="args"></param>
            /// <returns></returns>
            private Assembly OnReflectionOnlyAssemblyResolve(object sender, ResolveEventArgs args)
            {
                // Only the simple name is used, so version, culture and public key are ignored
                // when matching a probe file.
                string name = new AssemblyName(args.Name).Name;
                Assembly assembly;
                // A scanned file that another scanned file depends on is served from here,
                // whatever order the files are inspected in.
                if (cache.TryGetValue(name, out assembly))
                {
                    return assembly;
                }
                foreach (string folder in probeFolders)
                {
                    // A .dll in a folder is preferred over an .exe of the same name.
                    string candidate = Path.Combine(folder, name + ".dll");
                    if (!System.IO.File.Exists(candidate))
                    {
                        candidate = Path.Combine(folder, name + ".exe");
                    }
                    if (System.IO.File.Exists(candidate))
                    {
                        try
                        {
                            return LoadAssembly(candidate);
                        }
                        catch (Exception ex)
                        {
                            // A failed candidate is recorded and the next probe folder is tried.
                            result.Diagnostics.Add(name + ": could not load the dependency - " + ex.Message);
                        }
                    }
                }
                try
                {
                    // This is the last resort, loading by the full display name. A null return
                    // makes the runtime report the dependency as missing to whoever needed it.
                    return Assembly.ReflectionOnlyLoad(args.Name);
                }
                catch (Exception)
                {
                    result.Diagnostics.Add(name + ": unable to locate the dependency.");
                    return null;
                }
            }
        }
    }
}
