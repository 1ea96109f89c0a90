/*
 * Builds the assembly references passed to the Razor compiler. GetLoadedAssemblies collects the
 * file paths of the currently loaded assemblies plus any extra references. GetReferences then
 * appends the runtime directory's DLLs, picks five framework assemblies from that pool by file
 * name through FindLoaded, and adds fixed assemblies from this assembly's folder and this assembly
 * itself. References are yielded lazily, so a missing one only fails when enumeration reaches it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using RazorEngine;
using RazorEngine.Compilation;
using RazorEngine.Compilation.ReferenceResolver;
using Solbetec;

namespace SecurityAssessmentTool.ReportSummary
{
    /// <summary>
    /// Supplies the references Razor templates compile against: framework assemblies found among
    /// those already loaded or in the runtime's folder, plus the required assemblies shipped beside
    /// this one.
    /// </summary>
    public class EmbeddedReferenceResolver : IReferenceResolver
    {
        /// <summary>
        /// Bare file names, combined with the executing assembly's directory in GetReferences;
        /// their existence is not checked there.
        /// </summary>
        private List<String> requiredAssemblies = new List<string>
        {
            "RazorEngine.dll",
            "SecurityAssessmentTool.ResultsStore.dll",
            "SecurityAssessmentTool.IndicatorsStore.dll",
            "Solbetec.PSSecurityIndicatorResult.dll",
            "SecurityAssessmentTool.Common.dll"
        };
        /// <summary>
        /// Matches on a leading directory separator plus the name, ignoring case, so "System.dll"
        /// does not match "MySystem.dll". The first match wins. When nothing matches, First throws,
        /// and the failure is logged and rethrown.
        /// </summary>
        public string FindLoaded(IEnumerable<string> refs, string find)
        {
            try
            {
                return refs.First((r => r.EndsWith(Path.DirectorySeparatorChar + find, StringComparison.CurrentCultureIgnoreCase)));
            }
            catch (Exception e)
            {
                Logger.TraceWarning($"failed to find: {find}");
                throw e;
            }
        }
        
        public IEnumerable<CompilerReference> GetReferences(
            TypeContext context,
            IEnumerable<CompilerReference> includeAssemblies = null)
        {
            var baseLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // Loaded assemblies come before the runtime folder's files in this sequence, so
            // FindLoaded prefers an already loaded copy over the runtime directory copy.
            IEnumerable<string> loadedAssemblies = GetLoadedAssemblies(includeAssemblies).Concat(Directory.GetFiles(RuntimeEnvironment.GetRuntimeDirectory(), "*.dll"));

            // As this is an iterator, each lookup runs only when the caller enumerates this far.
            yield return CompilerReference.From(FindLoaded(loadedAssemblies, "mscorlib.dll"));
            yield return CompilerReference.From(FindLoaded(loadedAssemblies, "System.dll"));
            yield return CompilerReference.From(FindLoaded(loadedAssemblies, "System.Core.dll"));
            yield return CompilerReference.From(FindLoaded(loadedAssemblies, "Microsoft.CSharp.dll"));
            yield return CompilerReference.From(FindLoaded(loadedAssemblies, "System.Management.Automation.dll"));

            foreach (String path in requiredAssemblies)
            {
                yield return CompilerReference.From(Path.Combine(baseLocation, path));
            }

            yield return CompilerReference.From(typeof(EmbeddedReferenceResolver).Assembly);
        }

        public virtual IEnumerable<string> GetLoadedAssemblies(IEnumerable<CompilerReference> includeAssemblies = null)
        {
            return CompilerServicesUtility.GetLoadedAssemblies()
                .Where(a => !a.IsDynamic && !a.FullName.Contains("Version=0.0.0.0") &&
                            File.Exists(a.Location) && !a.Location.Contains("CompiledRazorTemplates.Dynamic"))
                .GroupBy(a => a.GetName().Name)
                .Select(grp => grp.First(y => y.GetName().Version == grp.Max(x => x.GetName().Version)))
                .Select(a => CompilerReference.From(a))
                .Concat(includeAssemblies ?? Enumerable.Empty<CompilerReference>())
                .Select(r => r.GetFile()).ToArray();
        }
    }
}
