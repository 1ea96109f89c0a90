/*
 * Resolves assemblies the runtime cannot find by serving copies embedded in this assembly's
 * manifest resources. Attach subscribes ResolveAssembly to the AppDomain's AssemblyResolve event
 * once. Each request then checks a cache of earlier misses, then the assemblies already loaded,
 * then the name tables built by the static constructor, which map a lower-case simple name to a
 * resource and optionally to its symbol file. Resources ending in .compressed are inflated with
 * Deflate into memory before Assembly.Load reads the bytes. Names that resolve nowhere are cached,
 * so later requests for them return null at once.
 */
namespace Costura
{
    internal static class AssemblyLoader
    {
        /// <summary>
        /// Guards nullCache, which ResolveAssembly reads and writes from whatever thread raises
        /// AssemblyResolve; a plain Dictionary is not safe for concurrent access.
        /// </summary>
        private static global::System.Object nullCacheLock;

        /// <summary>
        /// Full requested names, as given in ResolveEventArgs.Name, that resolved nowhere. It is
        /// used as a set, since every stored value is true. A hit makes ResolveAssembly return null
        /// without scanning loaded assemblies or resources again.
        /// </summary>
        private static global::System.Collections.Generic.Dictionary<global::System.String, global::System.Boolean> nullCache;

        /// <summary>
        /// Maps a lower-case simple assembly name, optionally prefixed with a culture name and a
        /// dot, to the manifest resource holding that assembly. It is filled only in the static
        /// constructor and only read afterwards, so it is used without a lock.
        /// </summary>
        private static global::System.Collections.Generic.Dictionary<global::System.String, global::System.String> assemblyNames;

        /// <summary>
        /// Uses the same keys as assemblyNames but points at symbol (.pdb) resources. Only some
        /// assemblies have an entry, and a missing entry just means the assembly loads without
        /// symbols.
        /// </summary>
        private static global::System.Collections.Generic.Dictionary<global::System.String, global::System.String> symbolNames;

        /// <summary>
        /// Stays 0 until Attach first runs, then becomes 1; it is an int so Interlocked.Exchange
        /// can set and test it in one atomic step.
        /// </summary>
        private static global::System.Int32 isAttached;

        /// <summary>
        /// Maps a null culture to the empty string, so a missing culture and the invariant
        /// (neutral) culture, whose Name is empty, compare as equal in ReadExistingAssembly.
        /// </summary>
        private static global::System.String CultureToString(global::System.Globalization.CultureInfo culture)
        {
            if (culture == null)
            {
                return "";
            }

            return culture.Name;
        }

        /// <summary>
        /// Scans the assemblies already loaded in the current AppDomain and returns the first whose
        /// simple name and culture name match the request, ignoring case. Version and public key
        /// token are not compared, so a request for Newtonsoft.Json of any version returns
        /// whichever Newtonsoft.Json is loaded. Returns null when nothing matches.
        /// </summary>
        private static global::System.Reflection.Assembly ReadExistingAssembly(global::System.Reflection.AssemblyName name)
        {
            global::System.Reflection.Assembly[] assemblies = global::System.AppDomain.CurrentDomain.GetAssemblies();
            foreach (global::System.Reflection.Assembly assembly in assemblies)
            {
                global::System.Reflection.AssemblyName targetName = assembly.GetName();
                if (global::System.String.Equals(targetName.Name, name.Name, global::System.StringComparison.InvariantCultureIgnoreCase)
                    && global::System.String.Equals(AssemblyLoader.CultureToString(targetName.CultureInfo), AssemblyLoader.CultureToString(name.CultureInfo), global::System.StringComparison.InvariantCultureIgnoreCase))
                {
                    return assembly;
                }
            }
            return null;
        }

        /// <summary>
        /// Copies until Read returns 0, moving at most 81920 bytes per pass. For example, a
        /// 200000-byte inflated assembly is copied as 81920 + 81920 + 36160 bytes when each Read
        /// returns as much as it can; the fourth Read then returns 0 and ends the loop.
        /// </summary>
        private static void CopyTo(global::System.IO.Stream source, global::System.IO.Stream destination)
        {
            int buffRead;
            var buff = new byte[81920];
            while ((buffRead = source.Read(buff, 0, buff.Length)) != 0)
            {
                destination.Write(buff, 0, buffRead);
            }
        }

        /// <summary>
        /// Opens the named manifest resource of the executing assembly. A name ending in
        /// .compressed is treated as Deflate data and fully inflated into a MemoryStream. Any other
        /// name returns the raw resource stream, or null when no such resource exists.
        /// </summary>
        private static global::System.IO.Stream LoadStream(global::System.String fullName)
        {
            global::System.Reflection.Assembly currentAssembly = global::System.Reflection.Assembly.GetExecutingAssembly();
            if (fullName.EndsWith(".compressed"))
            {
                using (global::System.IO.Stream stream = currentAssembly.GetManifestResourceStream(fullName))
                using (global::System.IO.Compression.DeflateStream deflateStream = new global::System.IO.Compression.DeflateStream(stream, global::System.IO.Compression.CompressionMode.Decompress))
                {
                    // The MemoryStream is outside the using blocks, so it survives disposal of the
                    // resource and Deflate streams and passes to the caller, which disposes it.
                    global::System.IO.MemoryStream memoryStream = new global::System.IO.MemoryStream();
                    CopyTo(deflateStream, memoryStream);
                    // Rewinds the stream, because the copy left the position at the end; without
                    // this, ReadStream would read nothing and hand Assembly.Load a zero-filled
                    // buffer.
                    memoryStream.Position = 0;
                    return memoryStream;
                }
            }
            return currentAssembly.GetManifestResourceStream(fullName);
        }

        /// <summary>
        /// Looks the key up in the given name table and opens the mapped resource. A key without an
        /// entry yields null, which callers treat as no embedded copy or no symbols.
        /// </summary>
        private static global::System.IO.Stream LoadStream(global::System.Collections.Generic.Dictionary<global::System.String, global::System.String> resourceNames, global::System.String name)
        {
            string resourceName;
            if (resourceNames.TryGetValue(name, out resourceName))
            {
                return LoadStream(resourceName);
            }
            return null;
        }

        /// <summary>
        /// Allocates a buffer of the stream's full Length and fills it with one Read call from the
        /// current position, so the stream must support Length and be positioned at its start.
        /// </summary>
        private static byte[] ReadStream(global::System.IO.Stream stream)
        {
            byte[] buffer = new byte[stream.Length];
            stream.Read(buffer, 0, buffer.Length);
            return buffer;
        }

        /// <summary>
        /// Builds the lookup key from the request and returns the embedded assembly. It loads the
        /// assembly with its symbols when a symbol resource is registered under the same key, and
        /// returns null when the key has no assembly resource.
        /// </summary>
        private static global::System.Reflection.Assembly ReadFromEmbeddedResources(global::System.Collections.Generic.Dictionary<global::System.String, global::System.String> assemblyNames, global::System.Collections.Generic.Dictionary<global::System.String, global::System.String> symbolNames, global::System.Reflection.AssemblyName requestedAssemblyName)
        {
            string keyName = requestedAssemblyName.Name.ToLowerInvariant();
            // Neutral requests use the lower-cased simple name alone: DevExpress.Data.v20.1 gives
            // devexpress.data.v20.1 and so costura.devexpress.data.v20.1.dll.compressed. A request
            // with culture de gives de.devexpress.data.v20.1. The culture part is not lower-cased,
            // and no key in the static constructor carries a culture prefix, so such requests find
            // nothing here.
            if (requestedAssemblyName.CultureInfo != null && !string.IsNullOrEmpty(requestedAssemblyName.CultureInfo.Name))
            {
                keyName = requestedAssemblyName.CultureInfo.Name + "." + keyName;
            }

            byte[] assemblyData;
            // A using block accepts a null stream, so the null check inside decides whether an
            // embedded copy exists; the bytes are read before the stream is disposed.
            using (global::System.IO.Stream stream = LoadStream(assemblyNames, keyName))
            {
                if (stream == null)
                {
                    return null;
                }
                assemblyData = ReadStream(stream);
            }

            // Symbols are optional. With a registered .pdb resource, both byte arrays go to
            // Assembly.Load so the loaded code has its debug symbols; otherwise the assembly loads
            // from its bytes alone.
            using (global::System.IO.Stream stream = LoadStream(symbolNames, keyName))
            {
                if (stream != null)
                {
                    var symbolData = ReadStream(stream);
                    return global::System.Reflection.Assembly.Load(assemblyData, symbolData);
                }
            }

            return global::System.Reflection.Assembly.Load(assemblyData);
        }

        /// <summary>
        /// Handles AssemblyResolve by trying, in order, the miss cache, the assemblies already
        /// loaded and the embedded resources. It returns null when all of these fail, so the
        /// runtime reports its usual load failure. Loaded assemblies are checked first because each
        /// Assembly.Load of a byte array yields a new, distinct assembly. Serving the embedded copy
        /// again would put two separate copies of the same types in the process.
        /// </summary>
        public static global::System.Reflection.Assembly ResolveAssembly(global::System.Object sender, global::System.ResolveEventArgs e)
        {
            // The cache is read only under the lock, and the lock is released before the slower
            // lookups, so other threads are not held up while resources are inflated.
            lock (nullCacheLock)
            {
                if (nullCache.ContainsKey(e.Name))
                {
                    return null;
                }
            }

            // Parsing the display name yields the simple name, culture and flags used by the steps
            // below.
            var requestedAssemblyName = new global::System.Reflection.AssemblyName(e.Name);
            global::System.Reflection.Assembly assembly = ReadExistingAssembly(requestedAssemblyName);
            if (assembly != null)
            {
                return assembly;
            }

            assembly = ReadFromEmbeddedResources(assemblyNames, symbolNames, requestedAssemblyName);
            if (assembly == null)
            {
                // The miss is recorded before the Retargetable fallback. If Assembly.Load below
                // raises AssemblyResolve again for the same name, the nested call therefore
                // returns null at once instead of recursing.
                lock (nullCacheLock)
                {
                    nullCache[e.Name] = true;
                }

                // This is needed for loading assemblies compiled for .NET Core
                // for details see: https://github.com/Fody/Costura/issues/259
                if ((requestedAssemblyName.Flags & global::System.Reflection.AssemblyNameFlags.Retargetable) != 0)
                {
                    assembly = global::System.Reflection.Assembly.Load(requestedAssemblyName);
                }
            }
            // Null here tells the runtime that this handler could not supply the assembly.
            return assembly;
        }

        /// <summary>
        /// Runs once, before the first use of any AssemblyLoader member, and fills the two name
        /// tables. Keys must be lower-case, because ReadFromEmbeddedResources lower-cases the
        /// requested name and the dictionaries use the default case-sensitive comparer. Values must
        /// match the embedded resource names exactly. Adding a key twice throws, which would make
        /// every later use of this class fail with a TypeInitializationException.
        /// </summary>
        static AssemblyLoader()
        {
            nullCacheLock = new global::System.Object();
            nullCache = new global::System.Collections.Generic.Dictionary<global::System.String, global::System.Boolean>();
            assemblyNames = new global::System.Collections.Generic.Dictionary<global::System.String, global::System.String>();
            symbolNames = new global::System.Collections.Generic.Dictionary<global::System.String, global::System.String>();
            // Each resource name is costura. plus the key plus .dll.compressed, so LoadStream
            // always takes its Deflate path for these entries.
            assemblyNames.Add("antixsslibrary", "costura.antixsslibrary.dll.compressed");
            assemblyNames.Add("costura", "costura.costura.dll.compressed");
            assemblyNames.Add("devexpress.charts.v20.1.core", "costura.devexpress.charts.v20.1.core.dll.compressed");
            assemblyNames.Add("devexpress.codeparser.v20.1", "costura.devexpress.codeparser.v20.1.dll.compressed");
            assemblyNames.Add("devexpress.data.desktop.v20.1", "costura.devexpress.data.desktop.v20.1.dll.compressed");
            assemblyNames.Add("devexpress.data.v20.1", "costura.devexpress.data.v20.1.dll.compressed");
            assemblyNames.Add("devexpress.dataaccess.v20.1", "costura.devexpress.dataaccess.v20.1.dll.compressed");
            assemblyNames.Add("devexpress.diagram.v20.1.core", "costura.devexpress.diagram.v20.1.core.dll.compressed");
            assemblyNames.Add("devexpress.images.v20.1", "costura.devexpress.images.v20.1.dll.compressed");
            assemblyNames.Add("devexpress.map.v20.1.core", "costura.devexpress.map.v20.1.core.dll.compressed");
            assemblyNames.Add("devexpress.mvvm.v20.1", "costura.devexpress.mvvm.v20.1.dll.compressed");
            assemblyNames.Add("devexpress.office.v20.1.core", "costura.devexpress.office.v20.1.core.dll.compressed");
            assemblyNames.Add("devexpress.pdf.v20.1.core", "costura.devexpress.pdf.v20.1.core.dll.compressed");
            assemblyNames.Add("devexpress.pdf.v20.1.drawing", "costura.devexpress.pdf.v20.1.drawing.dll.compressed");
            assemblyNames.Add("devexpress.pivotgrid.v20.1.core", "costura.devexpress.pivotgrid.v20.1.core.dll.compressed");
            assemblyNames.Add("devexpress.printing.v20.1.core", "costura.devexpress.printing.v20.1.core.dll.compressed");
            assemblyNames.Add("devexpress.richedit.v20.1.core", "costura.devexpress.richedit.v20.1.core.dll.compressed");
            assemblyNames.Add("devexpress.richedit.v20.1.export", "costura.devexpress.richedit.v20.1.export.dll.compressed");
            assemblyNames.Add("devexpress.sparkline.v20.1.core", "costura.devexpress.sparkline.v20.1.core.dll.compressed");
            assemblyNames.Add("devexpress.spellchecker.v20.1.core", "costura.devexpress.spellchecker.v20.1.core.dll.compressed");
            assemblyNames.Add("devexpress.spreadsheet.v20.1.core", "costura.devexpress.spreadsheet.v20.1.core.dll.compressed");
            assemblyNames.Add("devexpress.treemap.v20.1.core", "costura.devexpress.treemap.v20.1.core.dll.compressed");
            assemblyNames.Add("devexpress.utils.v20.1", "costura.devexpress.utils.v20.1.dll.compressed");
            assemblyNames.Add("devexpress.xpf.accordion.v20.1", "costura.devexpress.xpf.accordion.v20.1.dll.compressed");
            assemblyNames.Add("devexpress.xpf.carousel.v20.1", "costura.devexpress.xpf.carousel.v20.1.dll.compressed");
            assemblyNames.Add("devexpress.xpf.charts.v20.1", "costura.devexpress.xpf.charts.v20.1.dll.compressed");
            assemblyNames.Add("devexpress.xpf.codeview.v20.1", "costura.devexpress.xpf.codeview.v20.1.dll.compressed");
            assemblyNames.Add("devexpress.xpf.controls.v20.1", "costura.devexpress.xpf.controls.v20.1.dll.compressed");
            assemblyNames.Add("devexpress.xpf.core.v20.1", "costura.devexpress.xpf.core.v20.1.dll.compressed");
            assemblyNames.Add("devexpress.xpf.core.v20.1.extensions", "costura.devexpress.xpf.core.v20.1.extensions.dll.compressed");
            assemblyNames.Add("devexpress.xpf.dataaccess.v20.1", "costura.devexpress.xpf.dataaccess.v20.1.dll.compressed");
            assemblyNames.Add("devexpress.xpf.diagram.v20.1", "costura.devexpress.xpf.diagram.v20.1.dll.compressed");
            assemblyNames.Add("devexpress.xpf.docking.v20.1", "costura.devexpress.xpf.docking.v20.1.dll.compressed");
            assemblyNames.Add("devexpress.xpf.documentviewer.v20.1.core", "costura.devexpress.xpf.documentviewer.v20.1.core.dll.compressed");
            assemblyNames.Add("devexpress.xpf.expressioneditor.v20.1", "costura.devexpress.xpf.expressioneditor.v20.1.dll.compressed");
            assemblyNames.Add("devexpress.xpf.grid.v20.1.core", "costura.devexpress.xpf.grid.v20.1.core.dll.compressed");
            assemblyNames.Add("devexpress.xpf.grid.v20.1", "costura.devexpress.xpf.grid.v20.1.dll.compressed");
            assemblyNames.Add("devexpress.xpf.grid.v20.1.extensions", "costura.devexpress.xpf.grid.v20.1.extensions.dll.compressed");
            assemblyNames.Add("devexpress.xpf.layout.v20.1.core", "costura.devexpress.xpf.layout.v20.1.core.dll.compressed");
            assemblyNames.Add("devexpress.xpf.layoutcontrol.v20.1", "costura.devexpress.xpf.layoutcontrol.v20.1.dll.compressed");
            assemblyNames.Add("devexpress.xpf.map.v20.1", "costura.devexpress.xpf.map.v20.1.dll.compressed");
            assemblyNames.Add("devexpress.xpf.navbar.v20.1", "costura.devexpress.xpf.navbar.v20.1.dll.compressed");
            assemblyNames.Add("devexpress.xpf.office.v20.1", "costura.devexpress.xpf.office.v20.1.dll.compressed");
            assemblyNames.Add("devexpress.xpf.pdfviewer.v20.1", "costura.devexpress.xpf.pdfviewer.v20.1.dll.compressed");
            assemblyNames.Add("devexpress.xpf.pivotgrid.v20.1", "costura.devexpress.xpf.pivotgrid.v20.1.dll.compressed");
            assemblyNames.Add("devexpress.xpf.printing.v20.1", "costura.devexpress.xpf.printing.v20.1.dll.compressed");
            assemblyNames.Add("devexpress.xpf.propertygrid.v20.1", "costura.devexpress.xpf.propertygrid.v20.1.dll.compressed");
            assemblyNames.Add("devexpress.xpf.reportdesigner.v20.1", "costura.devexpress.xpf.reportdesigner.v20.1.dll.compressed");
            assemblyNames.Add("devexpress.xpf.ribbon.v20.1", "costura.devexpress.xpf.ribbon.v20.1.dll.compressed");
            assemblyNames.Add("devexpress.xpf.richedit.v20.1", "costura.devexpress.xpf.richedit.v20.1.dll.compressed");
            assemblyNames.Add("devexpress.xpf.scheduling.v20.1", "costura.devexpress.xpf.scheduling.v20.1.dll.compressed");
            assemblyNames.Add("devexpress.xpf.spellchecker.v20.1", "costura.devexpress.xpf.spellchecker.v20.1.dll.compressed");
            assemblyNames.Add("devexpress.xpf.spreadsheet.v20.1", "costura.devexpress.xpf.spreadsheet.v20.1.dll.compressed");
            assemblyNames.Add("devexpress.xpf.themes.office2019colorful.v20.1", "costura.devexpress.xpf.themes.office2019colorful.v20.1.dll.compressed");
            assemblyNames.Add("devexpress.xpf.treemap.v20.1", "costura.devexpress.xpf.treemap.v20.1.dll.compressed");
            assemblyNames.Add("devexpress.xpf.typedstyles.v20.1", "costura.devexpress.xpf.typedstyles.v20.1.dll.compressed");
            assemblyNames.Add("devexpress.xpo.v20.1", "costura.devexpress.xpo.v20.1.dll.compressed");
            assemblyNames.Add("devexpress.xtrabars.v20.1", "costura.devexpress.xtrabars.v20.1.dll.compressed");
            assemblyNames.Add("devexpress.xtracharts.v20.1", "costura.devexpress.xtracharts.v20.1.dll.compressed");
            assemblyNames.Add("devexpress.xtraeditors.v20.1", "costura.devexpress.xtraeditors.v20.1.dll.compressed");
            assemblyNames.Add("devexpress.xtragauges.v20.1.core", "costura.devexpress.xtragauges.v20.1.core.dll.compressed");
            assemblyNames.Add("devexpress.xtragrid.v20.1", "costura.devexpress.xtragrid.v20.1.dll.compressed");
            assemblyNames.Add("devexpress.xtralayout.v20.1", "costura.devexpress.xtralayout.v20.1.dll.compressed");
            assemblyNames.Add("devexpress.xtranavbar.v20.1", "costura.devexpress.xtranavbar.v20.1.dll.compressed");
            assemblyNames.Add("devexpress.xtrapivotgrid.v20.1", "costura.devexpress.xtrapivotgrid.v20.1.dll.compressed");
            assemblyNames.Add("devexpress.xtraprinting.v20.1", "costura.devexpress.xtraprinting.v20.1.dll.compressed");
            assemblyNames.Add("devexpress.xtrareports.v20.1", "costura.devexpress.xtrareports.v20.1.dll.compressed");
            assemblyNames.Add("devexpress.xtrascheduler.v20.1.core", "costura.devexpress.xtrascheduler.v20.1.core.dll.compressed");
            assemblyNames.Add("devexpress.xtratreelist.v20.1", "costura.devexpress.xtratreelist.v20.1.dll.compressed");
            assemblyNames.Add("devexpress.xtraverticalgrid.v20.1", "costura.devexpress.xtraverticalgrid.v20.1.dll.compressed");
            assemblyNames.Add("devexpress.xtrawizard.v20.1", "costura.devexpress.xtrawizard.v20.1.dll.compressed");
            assemblyNames.Add("dotnetzip", "costura.dotnetzip.dll.compressed");
            // A symbolNames entry sits under the same key as its assembly entry; the .pdb resource
            // is compressed too and is inflated the same way.
            symbolNames.Add("dotnetzip", "costura.dotnetzip.pdb.compressed");
            assemblyNames.Add("jhsoftware.dnsclient", "costura.jhsoftware.dnsclient.dll.compressed");
            assemblyNames.Add("log4net", "costura.log4net.dll.compressed");
            assemblyNames.Add("microsoft.codeanalysis.csharp.desktop", "costura.microsoft.codeanalysis.csharp.desktop.dll.compressed");
            assemblyNames.Add("microsoft.codeanalysis.csharp", "costura.microsoft.codeanalysis.csharp.dll.compressed");
            assemblyNames.Add("microsoft.codeanalysis.csharp.workspaces.desktop", "costura.microsoft.codeanalysis.csharp.workspaces.desktop.dll.compressed");
            assemblyNames.Add("microsoft.codeanalysis.csharp.workspaces", "costura.microsoft.codeanalysis.csharp.workspaces.dll.compressed");
            assemblyNames.Add("microsoft.codeanalysis.desktop", "costura.microsoft.codeanalysis.desktop.dll.compressed");
            assemblyNames.Add("microsoft.codeanalysis", "costura.microsoft.codeanalysis.dll.compressed");
            assemblyNames.Add("microsoft.codeanalysis.visualbasic.desktop", "costura.microsoft.codeanalysis.visualbasic.desktop.dll.compressed");
            assemblyNames.Add("microsoft.codeanalysis.visualbasic", "costura.microsoft.codeanalysis.visualbasic.dll.compressed");
            assemblyNames.Add("microsoft.codeanalysis.visualbasic.workspaces.desktop", "costura.microsoft.codeanalysis.visualbasic.workspaces.desktop.dll.compressed");
            assemblyNames.Add("microsoft.codeanalysis.visualbasic.workspaces", "costura.microsoft.codeanalysis.visualbasic.workspaces.dll.compressed");
            assemblyNames.Add("microsoft.codeanalysis.workspaces.desktop", "costura.microsoft.codeanalysis.workspaces.desktop.dll.compressed");
            assemblyNames.Add("microsoft.codeanalysis.workspaces", "costura.microsoft.codeanalysis.workspaces.dll.compressed");
            assemblyNames.Add("microsoft.diagnostics.tracing.eventsource", "costura.microsoft.diagnostics.tracing.eventsource.dll.compressed");
            assemblyNames.Add("microsoft.web.administration", "costura.microsoft.web.administration.dll.compressed");
            assemblyNames.Add("microsoft.web.infrastructure", "costura.microsoft.web.infrastructure.dll.compressed");
            assemblyNames.Add("newtonsoft.json", "costura.newtonsoft.json.dll.compressed");
            assemblyNames.Add("openhtmltopdf", "costura.openhtmltopdf.dll.compressed");
            assemblyNames.Add("razorengine", "costura.razorengine.dll.compressed");
            assemblyNames.Add("razorengine.roslyn", "costura.razorengine.roslyn.dll.compressed");
            assemblyNames.Add("securityassessmenttool.common", "costura.securityassessmenttool.common.dll.compressed");
            symbolNames.Add("securityassessmenttool.common", "costura.securityassessmenttool.common.pdb.compressed");
            assemblyNames.Add("securityassessmenttool.configmanager", "costura.securityassessmenttool.configmanager.dll.compressed");
            symbolNames.Add("securityassessmenttool.configmanager", "costura.securityassessmenttool.configmanager.pdb.compressed");
            assemblyNames.Add("securityassessmenttool.indicatorsstore", "costura.securityassessmenttool.indicatorsstore.dll.compressed");
            symbolNames.Add("securityassessmenttool.indicatorsstore", "costura.securityassessmenttool.indicatorsstore.pdb.compressed");
            assemblyNames.Add("securityassessmenttool.model", "costura.securityassessmenttool.model.dll.compressed");
            symbolNames.Add("securityassessmenttool.model", "costura.securityassessmenttool.model.pdb.compressed");
            assemblyNames.Add("securityassessmenttool.posh", "costura.securityassessmenttool.posh.dll.compressed");
            symbolNames.Add("securityassessmenttool.posh", "costura.securityassessmenttool.posh.pdb.compressed");
            assemblyNames.Add("securityassessmenttool.resultsstore", "costura.securityassessmenttool.resultsstore.dll.compressed");
            symbolNames.Add("securityassessmenttool.resultsstore", "costura.securityassessmenttool.resultsstore.pdb.compressed");
            assemblyNames.Add("solbetec.ad.common", "costura.solbetec.ad.common.dll.compressed");
            symbolNames.Add("solbetec.ad.common", "costura.solbetec.ad.common.pdb.compressed");
            assemblyNames.Add("solbetec.ad", "costura.solbetec.ad.dll.compressed");
            symbolNames.Add("solbetec.ad", "costura.solbetec.ad.pdb.compressed");
            assemblyNames.Add("solbetec.certificatecompatibility", "costura.solbetec.certificatecompatibility.dll.compressed");
            symbolNames.Add("solbetec.certificatecompatibility", "costura.solbetec.certificatecompatibility.pdb.compressed");
            assemblyNames.Add("solbetec.infrastructure", "costura.solbetec.infrastructure.dll.compressed");
            symbolNames.Add("solbetec.infrastructure", "costura.solbetec.infrastructure.pdb.compressed");
            assemblyNames.Add("solbetec.pshandler", "costura.solbetec.pshandler.dll.compressed");
            symbolNames.Add("solbetec.pshandler", "costura.solbetec.pshandler.pdb.compressed");
            assemblyNames.Add("solbetec.pssecurityindicatorresult", "costura.solbetec.pssecurityindicatorresult.dll.compressed");
            symbolNames.Add("solbetec.pssecurityindicatorresult", "costura.solbetec.pssecurityindicatorresult.pdb.compressed");
            assemblyNames.Add("system.collections.immutable", "costura.system.collections.immutable.dll.compressed");
            assemblyNames.Add("system.reflection.metadata", "costura.system.reflection.metadata.dll.compressed");
            assemblyNames.Add("system.web.helpers", "costura.system.web.helpers.dll.compressed");
            assemblyNames.Add("system.web.mvc", "costura.system.web.mvc.dll.compressed");
            assemblyNames.Add("system.web.razor", "costura.system.web.razor.dll.compressed");
            assemblyNames.Add("system.web.webpages.deployment", "costura.system.web.webpages.deployment.dll.compressed");
            assemblyNames.Add("system.web.webpages", "costura.system.web.webpages.dll.compressed");
            assemblyNames.Add("system.web.webpages.razor", "costura.system.web.webpages.razor.dll.compressed");
            assemblyNames.Add("trinet.core.io.ntfs", "costura.trinet.core.io.ntfs.dll.compressed");
            assemblyNames.Add("wpfanimatedgif", "costura.wpfanimatedgif.dll.compressed");
            symbolNames.Add("wpfanimatedgif", "costura.wpfanimatedgif.pdb.compressed");
        }

        /// <summary>
        /// Registers ResolveAssembly with the current AppDomain. Embedded assemblies can only be
        /// resolved after this has run, so it has to be called before code first touches a type
        /// from one of them. Repeated calls are harmless.
        /// </summary>
        public static void Attach()
        {
            // Exchange writes 1 and returns the previous value in one atomic step, so of any
            // number of concurrent or repeated calls only the first sees 0 and subscribes. Without
            // this, the handler could be added twice and run twice for each failed lookup.
            if (global::System.Threading.Interlocked.Exchange(ref isAttached, 1) == 1)
            {
                return;
            }

            global::System.AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
        }
    }
}
