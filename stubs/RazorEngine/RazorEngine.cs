// Stand-in for RazorEngine: written from this project's callers, compiles and renders the templates with RazorLight.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.CodeAnalysis;
using RazorLight;
using RazorLight.Caching;
using RazorLight.Razor;
using RazorEngine.Compilation.ReferenceResolver;
using RazorEngine.Configuration;
using RazorEngine.Roslyn;
using RazorEngine.Templating;

namespace RazorEngine
{
    public enum Language
    {
        CSharp
    }
}

namespace RazorEngine.Compilation
{
    /// <summary>
    /// Context of the template being compiled; RazorLight gives none, so resolvers get null.
    /// </summary>
    public class TypeContext
    {
    }

    public static class CompilerServicesUtility
    {
        public static IEnumerable<Assembly> GetLoadedAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }
    }
}

namespace RazorEngine.Compilation.ReferenceResolver
{
    public interface IReferenceResolver
    {
        IEnumerable<CompilerReference> GetReferences(TypeContext context, IEnumerable<CompilerReference> includeAssemblies = null);
    }

    public class CompilerReference
    {
        private readonly string file;

        private CompilerReference(string file)
        {
            this.file = file;
        }

        public static CompilerReference From(string file)
        {
            return new CompilerReference(file);
        }

        public static CompilerReference From(Assembly assembly)
        {
            return new CompilerReference(assembly.Location);
        }

        public string GetFile()
        {
            return file;
        }
    }
}

namespace RazorEngine.Roslyn
{
    /// <summary>
    /// RazorLight always compiles with Roslyn, so this only marks the choice.
    /// </summary>
    public class RoslynCompilerServiceFactory
    {
    }
}

namespace RazorEngine.Configuration
{
    public class TemplateServiceConfiguration
    {
        public EmbeddedResourceTemplateManager TemplateManager { get; set; }
        public IReferenceResolver ReferenceResolver { get; set; }
        public ICachingProvider CachingProvider { get; set; }
        public ISet<string> Namespaces { get; set; }

        // Kept for the callers: RazorLight compiles C# with Roslyn in memory, leaving no temp files to lock.
        public RoslynCompilerServiceFactory CompilerServiceFactory { get; set; }
        public Language Language { get; set; }
        public bool DisableTempFileLocking { get; set; }
    }
}

namespace RazorEngine.Templating
{
    /// <summary>
    /// Finds template "name" as the resource {rootType.Namespace}.{name}.cshtml of rootType's assembly.
    /// </summary>
    public class EmbeddedResourceTemplateManager : EmbeddedRazorProject
    {
        public EmbeddedResourceTemplateManager(Type rootType) : base(rootType)
        {
        }
    }

    public class DefaultCachingProvider : MemoryCachingProvider
    {
        /// <summary>
        /// RazorLight compiles in memory, so there are no files to register for cleanup.
        /// </summary>
        public DefaultCachingProvider(Action<string> registerForCleanup)
        {
        }
    }

    /// <summary>
    /// Base class for templates (@inherits); the model is set before rendering.
    /// </summary>
    public class TemplateBase<T> : TemplatePage<T>
    {
        /// <summary>
        /// A template without a body renders nothing; compiled templates override this.
        /// </summary>
        public override Task ExecuteAsync()
        {
            return Task.CompletedTask;
        }
    }

    public interface IRazorEngineService : IDisposable
    {
        void Compile(string name);
        string RunCompile(string name, Type modelType, object model);
    }

    public class RazorEngineService : IRazorEngineService
    {
        private Lazy<RazorLightEngine> engine;

        private RazorEngineService(TemplateServiceConfiguration config)
        {
            // Built on first use, as references are resolved when the first template compiles.
            engine = new Lazy<RazorLightEngine>(() => new RazorLightEngineBuilder()
                .UseProject(config.TemplateManager)
                // This assembly has no deps file, so RazorLight references what it references (framework, RazorLight)
                // and the reference resolver adds the app's assemblies.
                .SetOperatingAssembly(typeof(RazorEngineService).Assembly)
                .UseCachingProvider(config.CachingProvider)
                .AddDefaultNamespaces(config.Namespaces.ToArray())
                .AddMetadataReferences(config.ReferenceResolver.GetReferences(null)
                    .Select(r => (MetadataReference)MetadataReference.CreateFromFile(r.GetFile())).ToArray())
                .Build());
        }

        public static IRazorEngineService Create(TemplateServiceConfiguration config)
        {
            return new RazorEngineService(config);
        }

        public void Compile(string name)
        {
            engine.Value.CompileTemplateAsync(name).GetAwaiter().GetResult();
        }

        /// <summary>
        /// The template's @model (or @inherits) sets the model type, so modelType is not needed.
        /// </summary>
        public string RunCompile(string name, Type modelType, object model)
        {
            return engine.Value.CompileRenderAsync(name, model).GetAwaiter().GetResult();
        }

        public void Dispose()
        {
            engine = null;
        }
    }
}
