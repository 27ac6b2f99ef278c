using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Microsoft.CSharp;

namespace Subassembly {
    /// <summary>
    /// Forwards calls to the 'DroppedKerb - K2D' subassembly held in a proxy library that is compiled from a template.
    /// </summary>
    internal class DroppedKerb_K2D {
        private static object _subassemblyProxy;
        private static MethodInfo _DrawMethod;
        private static MethodInfo _GetLogicalNamesMethod;
        private static MethodInfo _GetInputParametersMethod;
        private static MethodInfo _GetOutputParametersMethod;

        /// <summary>
        /// Runs once per AppDomain before first use; the proxy is built if needed and loaded here,
        /// so every instance shares one proxy object.
        /// </summary>
        static DroppedKerb_K2D() {
            _subassemblyProxy = null;
            _DrawMethod = null;
            _GetLogicalNamesMethod = null;
            _GetInputParametersMethod = null;
            _GetOutputParametersMethod = null;

            string assemblyFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string proxyDllPath = Path.Combine(assemblyFolder, "ac2d1464392446e98ce54a71f14de4c5_Proxy.dll");
            string applicationFolder = Path.GetDirectoryName(Application.ExecutablePath);
            string templatePath = Path.Combine(applicationFolder, "ProxyDllTemplate.tpl");

            // A missing library is always compiled, even without a template, so ReadAllText below
            // throws FileNotFoundException and the type initializer fails.
            bool needsCompile = false;
            if (!File.Exists(proxyDllPath)) {
                needsCompile = true;
            } else if (File.Exists(templatePath)) {
                // The age is compared only when a template is there; without one the library is loaded as it is.
                DateTime proxyWriteTime = File.GetLastWriteTime(proxyDllPath);
                DateTime templateWriteTime = File.GetLastWriteTime(templatePath);
                // Only a library strictly older than the template is rebuilt; equal timestamps
                // keep the existing file.
                if (proxyWriteTime < templateWriteTime) {
                    needsCompile = true;
                }
            }

            if (needsCompile) {
                string template = File.ReadAllText(templatePath);
                // Placeholder tokens in the template are replaced verbatim; a token absent from
                // the template is left untouched without error.
                string sourceCode = template.Replace("%SubassemblyClassName_Proxy%", "DroppedKerb_K2D");
                sourceCode = sourceCode.Replace("%XamlFileName_Proxy%", "ac2d1464392446e98ce54a71f14de4c5");
                sourceCode = sourceCode.Replace("%Version_Proxy%", "13.4.1358.0");
                string[] references = new string[] {
                    "System.Windows.Forms.dll",
                    "Microsoft.CSharp.dll",
                    "System.dll"
                };
                // The old library is removed first so a failed compile does not leave a stale file
                // that would pass the timestamp test on the next start.
                if (File.Exists(proxyDllPath)) {
                    File.Delete(proxyDllPath);
                }
                CompileCodes(sourceCode, references, proxyDllPath);
            }

            InitializeMethods(proxyDllPath);
        }

        private static void InitializeMethods(string dllFile) {
            // Any load or lookup failure fails the type initializer with its cause.
            try {
                Assembly proxyAssembly = Assembly.LoadFrom(dllFile);
                // Passing true makes a missing type throw here rather than return null.
                Type proxyType = proxyAssembly.GetType("Autodesk.SubassemblyComposer.CivilRuntime.DroppedKerb_K2D", true);
                _DrawMethod = proxyType.GetMethod("Draw");
                _GetLogicalNamesMethod = proxyType.GetMethod("GetLogicalNames");
                _GetInputParametersMethod = proxyType.GetMethod("GetInputParameters");
                _GetOutputParametersMethod = proxyType.GetMethod("GetOutputParameters");
                _subassemblyProxy = Activator.CreateInstance(proxyType);
            } catch (Exception ex) {
                throw new ApplicationException("Failed to load proxy library " + dllFile, ex);
            }
        }

        private static void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath) {
            // The third argument asks the compiler to include debug information.
            CompilerParameters parameters = new CompilerParameters(assembliesReferenced, outputDLLPath, true);
            parameters.GenerateExecutable = false;
            using (CSharpCodeProvider provider = new CSharpCodeProvider()) {
                CompilerResults results = provider.CompileAssemblyFromSource(parameters, new string[] { sourceCodes });
                if (results.Errors.HasErrors) {
                    StringBuilder messages = new StringBuilder();
                    foreach (CompilerError error in results.Errors) {
                        messages.AppendLine(error.ToString());
                    }
                    // All compiler errors are joined into one message so the type initializer
                    // failure shows every error.
                    throw new ApplicationException("Failed to compile assembly from source!" + messages.ToString());
                }
            }
        }

        public void Draw() {
            _DrawMethod.Invoke(_subassemblyProxy, null);
        }

        public void GetLogicalNames() {
            _GetLogicalNamesMethod.Invoke(_subassemblyProxy, null);
        }

        public void GetOutputParameters() {
            _GetOutputParametersMethod.Invoke(_subassemblyProxy, null);
        }

        public void GetInputParameters() {
            _GetInputParametersMethod.Invoke(_subassemblyProxy, null);
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public DroppedKerb_K2D() {
        }
    }
}
