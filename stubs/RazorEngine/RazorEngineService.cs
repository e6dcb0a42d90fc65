// Stand-in for RazorEngine (no registry here serves it): templates parsed by System.Web.Razor, compiled with the
// framework's C# CodeDom compiler against the assemblies the process has loaded, cached by name, then run.
// Compiler files go to %TEMP%/RazorEngine_* folders, removed when the service is disposed.
using System;
using System.CodeDom.Compiler;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web.Razor;
using System.Web.Razor.Generator;
using Microsoft.CSharp;
using RazorEngine.Configuration;
using RazorEngine.Templating;

namespace RazorEngine.Configuration
{
    public interface ITemplateServiceConfiguration
    {
        ISet<string> Namespaces { get; }
    }

    public class TemplateServiceConfiguration : ITemplateServiceConfiguration
    {
        public ISet<string> Namespaces { get; set; } = new HashSet<string> { "System", "System.Collections.Generic", "System.Linq" };
    }
}

namespace RazorEngine.Templating
{
    public interface IRazorEngineService : IDisposable
    {
        /// <summary>Compiles the template under <paramref name="name"/> unless that name is compiled already, and runs it.</summary>
        string RunCompile(string templateSource, string name, Type modelType, object model);
    }

    public static class RazorEngineService
    {
        public static IRazorEngineService Create(ITemplateServiceConfiguration config)
        {
            return new CompilingService(config);
        }
    }

    public static class RazorEngineServiceExtensions
    {
        /// <summary>
        /// Without "this" on the first parameter, this is a plain static method and not an
        /// extension method, unlike RazorEngine's RunCompile, which also takes an optional view
        /// bag.
        /// </summary>
        public static string RunCompile(IRazorEngineService service, string templateSource, string name, Type modelType = null, object model = null)
        {
            return service.RunCompile(templateSource, name, modelType, model);
        }
    }

    internal sealed class CompilingService : IRazorEngineService
    {
        private readonly ITemplateServiceConfiguration config;
        private readonly ConcurrentDictionary<string, Type> compiled = new ConcurrentDictionary<string, Type>();
        private readonly List<string> tempFolders = new List<string>();

        public CompilingService(ITemplateServiceConfiguration config)
        {
            this.config = config;
        }

        public string RunCompile(string templateSource, string name, Type modelType, object model)
        {
            // The cache is keyed by name alone, so a later call under the same name with another
            // model type reuses the first compilation, whereas RazorEngine's default cache also
            // keys by model type.
            Type template = compiled.GetOrAdd(name, _ => Compile(templateSource, modelType));
            object instance = Activator.CreateInstance(template);
            // The model reaches Run unchanged. RazorEngine wraps an anonymous model so that a
            // dynamic Model can read it, but here a dynamic Model cannot reach the internal
            // members of an anonymous type from another assembly.
            return (string)template.GetMethod("Run", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(instance, new[] { model });
        }

        /// <summary>A null model type makes Model dynamic, as for an anonymous or unknown model.</summary>
        private Type Compile(string templateSource, Type modelType)
        {
            string modelName = modelType == null ? "dynamic" : CSharpName(modelType);
            var host = new RazorEngineHost(new CSharpRazorCodeLanguage())
            {
                DefaultNamespace = "RazorEngine.Compiled",
                DefaultClassName = "Template",
                DefaultBaseClass = "RazorEngine.Templating.TemplateBase<" + modelName + ">",
                GeneratedClassContext = new GeneratedClassContext("Execute", "Write", "WriteLiteral", "WriteTo", "WriteLiteralTo",
                    "RazorEngine.Templating.RawString", "DefineSection"),
            };
            foreach (string ns in config.Namespaces)
                host.NamespaceImports.Add(ns);

            GeneratorResults razor;
            using (var reader = new StringReader(templateSource))
                razor = new RazorTemplateEngine(host).GenerateCode(reader);
            if (!razor.Success)
                throw new InvalidOperationException("Template cannot be parsed: " + string.Join("; ", razor.ParserErrors.Select(e => e.Message + " " + e.Location)));

            string folder = Path.Combine(Path.GetTempPath(), "RazorEngine_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            lock (tempFolders)
                tempFolders.Add(folder);
            var parameters = new CompilerParameters { GenerateInMemory = true, TempFiles = new TempFileCollection(folder, false) };
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                if (!assembly.IsDynamic && !string.IsNullOrEmpty(assembly.Location) && !parameters.ReferencedAssemblies.Cast<string>().Any(
                        a => Path.GetFileName(a).Equals(Path.GetFileName(assembly.Location), StringComparison.OrdinalIgnoreCase)))
                    parameters.ReferencedAssemblies.Add(assembly.Location);
            if (modelType == null && !parameters.ReferencedAssemblies.Cast<string>().Any(a => a.EndsWith("Microsoft.CSharp.dll", StringComparison.OrdinalIgnoreCase)))
                parameters.ReferencedAssemblies.Add(typeof(Microsoft.CSharp.RuntimeBinder.Binder).Assembly.Location);

            using (var compiler = new CSharpCodeProvider())
            {
                CompilerResults results = compiler.CompileAssemblyFromDom(parameters, razor.GeneratedCode);
                if (results.Errors.HasErrors)
                    throw new InvalidOperationException("Template cannot be compiled: " + string.Join("; ",
                        results.Errors.Cast<CompilerError>().Where(e => !e.IsWarning).Select(e => e.ErrorText + " (line " + e.Line + ")")));
                return results.CompiledAssembly.GetType("RazorEngine.Compiled.Template");
            }
        }

        private static string CSharpName(Type type)
        {
            if (!type.IsGenericType)
                return type.FullName.Replace('+', '.');
            string name = type.GetGenericTypeDefinition().FullName;
            return name.Substring(0, name.IndexOf('`')).Replace('+', '.') + "<" + string.Join(", ", type.GetGenericArguments().Select(CSharpName)) + ">";
        }

        public void Dispose()
        {
            compiled.Clear();
            lock (tempFolders)
            {
                foreach (string folder in tempFolders)
                    try { Directory.Delete(folder, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
                tempFolders.Clear();
            }
        }
    }
}

namespace RazorEngine
{
    /// <summary>The default service.</summary>
    public static class Engine
    {
        private static IRazorEngineService razor = RazorEngineService.Create(new TemplateServiceConfiguration());

        public static IRazorEngineService Razor
        {
            get { return razor; }
            set { razor = value; }
        }
    }

    /// <summary>Runs a template at once, compiled once per template text, with the default service.</summary>
    public static class Razor
    {
        public static string Parse(string razorTemplate)
        {
            return Engine.Razor.RunCompile(razorTemplate, Key(razorTemplate), null, null);
        }

        public static string Parse<T>(string razorTemplate, T model)
        {
            return Engine.Razor.RunCompile(razorTemplate, Key(razorTemplate) + "|" + typeof(T).FullName, typeof(T), model);
        }

        private static string Key(string template)
        {
            using (var sha = System.Security.Cryptography.SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(template)));
        }
    }
}
