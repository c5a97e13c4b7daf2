// Stand-in for CS-Script (CSScriptLibrary), which the package registry does not serve. It implements
// only the members this project calls (TELVOVIO.OpenCloudPrint.PrintClient/Processd/ProcessData.cs),
// and works on the framework's CodeDom C# compiler (Microsoft.CSharp.CSharpCodeProvider, which Mono
// runs through mcs): LoadCode compiles the text in memory against System and System.Core, and
// AsmHelper.Invoke calls a static method of the compiled assembly by name.
using System;
using System.CodeDom.Compiler;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Microsoft.CSharp;

namespace CSScriptLibrary
{
    public static class CSScript
    {
        // Each call compiles and loads a new assembly, which stays loaded; the caller keeps what it reuses.
        public static Assembly LoadCode(string code)
        {
            if (code == null) throw new ArgumentNullException(nameof(code));
            return Compile(code);
        }

        private static Assembly Compile(string code)
        {
            var options = new CompilerParameters(new[] { "System.dll", "System.Core.dll" })
            {
                GenerateInMemory = true,
                GenerateExecutable = false,
            };
            using (var compiler = new CSharpCodeProvider())
            {
                var results = compiler.CompileAssemblyFromSource(options, code);
                var errors = results.Errors.Cast<CompilerError>().Where(e => !e.IsWarning).ToList();
                if (errors.Count > 0)
                    throw new InvalidOperationException("The script does not compile:" + Environment.NewLine +
                        string.Join(Environment.NewLine, errors.Select(e => $"({e.Line},{e.Column}) {e.ErrorNumber}: {e.ErrorText}")));
                return results.CompiledAssembly;
            }
        }
    }

    public class AsmHelper
    {
        private readonly Assembly _assembly;

        public AsmHelper(Assembly assembly) { _assembly = assembly ?? throw new ArgumentNullException(nameof(assembly)); }

        /// <summary>Calls the static method "Class.Method" (or "Namespace.Class.Method"; "*.Method" or
        /// "Method" for any class) whose parameters take <paramref name="args"/>.</summary>
        public object Invoke(string methodName, params object[] args)
        {
            if (string.IsNullOrEmpty(methodName)) throw new ArgumentNullException(nameof(methodName));
            args = args ?? new object[0];
            int dot = methodName.LastIndexOf('.');
            string typeName = dot < 0 ? "*" : methodName.Substring(0, dot);
            string name = methodName.Substring(dot + 1);

            var methods = _assembly.GetTypes()
                .Where(t => typeName == "*" || t.FullName == typeName || t.Name == typeName)
                .SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.DeclaredOnly))
                .Where(m => m.Name == name && Takes(m.GetParameters(), args))
                .ToList();
            if (methods.Count == 0) throw new MissingMethodException("No static method " + methodName + " takes these arguments.");
            if (methods.Count > 1) throw new AmbiguousMatchException("More than one static method " + methodName + " takes these arguments.");
            try
            {
                return methods[0].Invoke(null, args);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        private static bool Takes(ParameterInfo[] parameters, object[] args) =>
            parameters.Length == args.Length && parameters.Zip(args, (p, a) => a == null
                ? !p.ParameterType.IsValueType || Nullable.GetUnderlyingType(p.ParameterType) != null
                : p.ParameterType.IsInstanceOfType(a)).All(fits => fits);
    }
}
