/*
 * Compiles C# source text into an in-memory assembly and runs it as a script. CompileCode builds
 * the assembly, records compiler error texts in the shared static lastErrors list, and returns
 * null on failure. RunScript then scans the assembly's public types for IScriptType
 * implementations and invokes each one. Call CompileCode first and pass its non-null result to
 * RunScript.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.CSharp;
using System.Windows.Forms;
using Sage.Accounting.Financials;
using Sage.Accounting.PersistentObjects;
using Sage.Utils;
using Sage.Common.Controls.Controls.Web;
using Sage.Common.Controls;
using Sage.Common.IO;

namespace Draroro.Sage200
{
    public class Compiler
    {
        public static List<string>? lastErrors;

        public static List<string>? LastErrors
        {
            get { return lastErrors; }
        }

        public static Assembly? CompileCode(string code)
        {
            // A new list is made on each call, so LastErrors reflects only the most recent
            // compile.
            lastErrors = new List<string>();

            var codeProvider = new CSharpCodeProvider();

            var cp = new CompilerParameters();
            cp.GenerateExecutable = false;
            cp.GenerateInMemory = true;
            // Referencing the running assembly lets script code implement Compiler.IScriptType.
            cp.ReferencedAssemblies.Add(Assembly.GetExecutingAssembly().Location);

            // The submitted code is placed between two strings before compiling.
            string fullCode = global::ma.egt(25801) + code + global::ma.egt(25724);

            CompilerResults results = codeProvider.CompileAssemblyFromSource(cp, fullCode);

            if (results.Errors.HasErrors)
            {
                foreach (CompilerError error in results.Errors)
                    lastErrors.Add(error.ErrorText);
                return null;
            }

            return results.CompiledAssembly;
        }

        public static string? RunScript(Assembly script)
        {
            // If several types qualify, each runs but only the last one's output is returned. The
            // result is null when none match.
            string? result = null;

            foreach (Type type in script.GetExportedTypes())
            {
                foreach (Type iface in type.GetInterfaces())
                {
                    if (iface == typeof(IScriptType))
                    {
                        var constructor = type.GetConstructor(Type.EmptyTypes);
                        // Types without a public parameterless constructor are skipped.
                        if (constructor != null && constructor.IsPublic)
                        {
                            IScriptType? s = constructor.Invoke(null) as IScriptType;
                            if (s != null)
                                result = s.RunScript();
                        }
                    }
                }
            }

            return result;
        }

        public interface IScriptType
        {
            string RunScript();
        }
    }
}
