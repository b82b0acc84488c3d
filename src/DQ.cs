namespace Subassembly
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.CodeDom.Compiler;
    using Microsoft.CSharp;
    using System.Windows.Forms;
    /// <summary>
    /// Every instance shares one static proxy, built once in the type initializer.
    /// </summary>
    internal class DQ
    {
        private static object _subassemblyProxy;
        private static MethodInfo _DrawMethod;
        private static MethodInfo _GetLogicalNamesMethod;
        private static MethodInfo _GetInputParametersMethod;
        private static MethodInfo _GetOutputParametersMethod;
        static DQ()
        {
            _subassemblyProxy = null;
            _DrawMethod = null;
            _GetLogicalNamesMethod = null;
            _GetInputParametersMethod = null;
            _GetOutputParametersMethod = null;
            string thisAssemblyFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string dllFile = Path.Combine(thisAssemblyFolder, "028f092bcfed472a9fdeaf7ce197a41c_Proxy.dll");
            string exeAssemblyPath = Path.GetDirectoryName(Application.ExecutablePath);
            string templateFile = Path.Combine(exeAssemblyPath, @"ProxyDllTemplate.tpl");
            bool recompile = false;
            // Recompile when the DLL is absent, or when the template was written after the DLL, e.g.
            // template at 10:05 and DLL at 10:00.
            if(!File.Exists(dllFile))
            {
                recompile = true;
            }
            else if(File.Exists(templateFile))
            {
                DateTime dllDate = File.GetLastWriteTime(dllFile);
                DateTime templateDate = File.GetLastWriteTime(templateFile);
                if(dllDate < templateDate)
                {
                    recompile = true;
                }
            }
            if(recompile)
            {
                // Reached without the template when the DLL is missing, in which case this read
                // throws.
                string templateText = File.ReadAllText(templateFile);
                string sourceCodes = templateText.Replace("%SubassemblyClassName_Proxy%", "DQ");
                sourceCodes = sourceCodes.Replace("%XamlFileName_Proxy%", "028f092bcfed472a9fdeaf7ce197a41c");
                sourceCodes = sourceCodes.Replace("%Version_Proxy%", "12.0.842.0");
                string winforms_assembly = @"System.Windows.Forms.dll";
                string csharp_assembly = @"Microsoft.CSharp.dll";
                string system_assembly = @"System.dll";
                string[] assembliesReferenced = {
                    winforms_assembly,
                    csharp_assembly,
                    system_assembly
                };
                // The old DLL is deleted before compiling so a failed compile leaves no stale helper
                // behind; CompileCodes then throws out of the static constructor.
                if(File.Exists(dllFile))
                {
                    File.Delete(dllFile);
                }
                CompileCodes(sourceCodes, assembliesReferenced, dllFile);
            }
            InitializeMethods(dllFile);
        }
        /// <summary>
        /// Any load, type lookup or construction failure is thrown on with its cause, so the type
        /// initializer fails rather than leaving the method fields and proxy null or partly set.
        /// </summary>
        private static void InitializeMethods(string dllFile)
        {
            try
            {
                Assembly dll = Assembly.LoadFrom(dllFile);
                // Passing true makes a missing type throw rather than return null.
                Type proxyType = dll.GetType("Autodesk.SubassemblyComposer.CivilRuntime.DQ", true);
                _DrawMethod = proxyType.GetMethod("Draw");
                _GetLogicalNamesMethod = proxyType.GetMethod("GetLogicalNames");
                _GetInputParametersMethod = proxyType.GetMethod("GetInputParameters");
                _GetOutputParametersMethod = proxyType.GetMethod("GetOutputParameters");
                _subassemblyProxy = Activator.CreateInstance(proxyType);
            }
            catch(Exception e)
            {
                throw new ApplicationException("Failed to load the proxy from " + dllFile + "!", e);
            }
        }
        private static void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath)
        {
            // The third argument asks for debug information in the output.
            CompilerParameters parameters = new CompilerParameters(assembliesReferenced, outputDLLPath, true);
            parameters.GenerateExecutable = false;
            CompilerResults results;
            using(CSharpCodeProvider codeProvider = new CSharpCodeProvider())
            {
                results = codeProvider.CompileAssemblyFromSource(parameters, sourceCodes);
                if(results.Errors.HasErrors)
                {
                    throw new ApplicationException("Failed to compile assembly from source!" + string.Join(Environment.NewLine, results.Errors.Cast<CompilerError>()));
                }
            }
        }

        /// <summary>
        /// Not reached if initialization failed, because the type initializer has thrown.
        /// </summary>
        public void Draw()
        {
            _DrawMethod.Invoke(_subassemblyProxy, null);
        }

        public void GetLogicalNames()
        {
            _GetLogicalNamesMethod.Invoke(_subassemblyProxy, null);
        }

        public void GetOutputParameters()
        {
            _GetOutputParametersMethod.Invoke(_subassemblyProxy, null);
        }

        public void GetInputParameters()
        {
            _GetInputParametersMethod.Invoke(_subassemblyProxy, null);
        }

    }
}
