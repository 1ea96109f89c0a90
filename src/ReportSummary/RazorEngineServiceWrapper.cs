/*
 * Wraps a RazorEngine service configured with a namespace set and a reference resolver.
 * CreateEngine must run first; until then CompileEngine and RunCompileEngine log an error and
 * throw ArgumentNullException. Templates are resolved as embedded resources relative to
 * ReportModel's type and compiled with Roslyn. DisposeEngine releases the engine.
 */
using RazorEngine;
using RazorEngine.Compilation.ReferenceResolver;
using RazorEngine.Templating;
using System;
using System.Collections.Generic;
using RazorEngine.Configuration;
using RazorEngine.Roslyn;

namespace SecurityAssessmentTool.ReportSummary
{
    public class RazorEngineServiceWrapper
    {
        private readonly ISet<string> myNamespaces;
        private readonly IReferenceResolver referenceResolver;

        /// <summary>
        /// Namespaces imported into every template. The same static set instance is shared by all
        /// wrappers built with the default constructor.
        /// </summary>
        private static ISet<string> namespaces = new HashSet<string>
        {
            "System",
            "System.Collections.Generic",
            "RazorEngine",
            "SecurityAssessmentTool",
            "SecurityAssessmentTool.ResultsStore",
            "SecurityAssessmentTool.ReportSummary",
            "Solbetec.PSSecurityIndicatorResult",
            "SecurityAssessmentTool.IndicatorsStore"
        };

        /// <summary>
        /// Uses the default namespace set and a new EmbeddedReferenceResolver for each wrapper.
        /// </summary>
        public RazorEngineServiceWrapper() : this(namespaces, new EmbeddedReferenceResolver()) { }

        public RazorEngineServiceWrapper(ISet<string> myNamespaces, IReferenceResolver referenceResolver)
        {
            this.myNamespaces = myNamespaces;
            this.referenceResolver = referenceResolver;
        }

        public IRazorEngineService DefaultEngine { get; private set; }

        /// <summary>
        /// Each call builds a new engine from the stored resolver and namespaces and replaces
        /// DefaultEngine.
        /// </summary>
        public void CreateEngine()
        {
            var razorConfiguration = GetRazorEngineConfiguration(referenceResolver, myNamespaces);
            DefaultEngine = RazorEngineService.Create(razorConfiguration);
        }

        public void CompileEngine(String template)
        {
            if (DefaultEngine == null)
            {
                Solbetec.Logger.TraceError("DefaultEngine is not created.");
                throw new ArgumentNullException("DefaultEngine");
            }
            DefaultEngine.Compile(template);
        }

        /// <summary>
        /// The template argument is a name resolved by the embedded-resource template manager. It
        /// is compiled on first use and then run, with the given model, or with no model when model
        /// is null.
        /// </summary>
        public String RunCompileEngine(String template, Object model = null)
        {
            if (DefaultEngine == null)
            {
                Solbetec.Logger.TraceError("DefaultEngine is not created.");
                throw new ArgumentNullException("DefaultEngine");
            }
            return model == null ? DefaultEngine.RunCompile(template, (Type)null, null) : DefaultEngine.RunCompile(template, (Type)null, model);
        }

        /// <summary>
        /// Virtual so a subclass can supply a different configuration. The namespaces parameter
        /// shadows the static field of the same name.
        /// </summary>
        public virtual TemplateServiceConfiguration GetRazorEngineConfiguration(IReferenceResolver refResolver, ISet<string> namespaces)
        {
            return new TemplateServiceConfiguration
            {
                TemplateManager = new EmbeddedResourceTemplateManager(typeof(ReportModel)),
                CompilerServiceFactory = new RoslynCompilerServiceFactory(),
                ReferenceResolver = refResolver,
                CachingProvider = new DefaultCachingProvider(t => { }),
                Language = Language.CSharp,
                DisableTempFileLocking = true,
                Namespaces = namespaces
            };
        }
        /// <summary>
        /// Does nothing when no engine was created. DefaultEngine keeps pointing at the disposed
        /// engine afterwards.
        /// </summary>
        public void DisposeEngine()
        {
            DefaultEngine?.Dispose();
        }
    }
}
