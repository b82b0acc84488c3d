namespace Subassembly
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using Xunit;
    public class DQTests : IDisposable
    {
        private const string Tail = " 028f092bcfed472a9fdeaf7ce197a41c.xaml 12.0.842.0";
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private string Dll => Path.Combine(_folder, "028f092bcfed472a9fdeaf7ce197a41c_Proxy.dll");
        private string Template => Path.Combine(_folder, "ProxyDllTemplate.tpl");

        public DQTests()
        {
            Directory.CreateDirectory(_folder);
            foreach(string file in new[] { "Host.exe", "Subassembly.dll", "ProxyDllTemplate.tpl" })
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(_folder, file));
            }
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private string Run(string methods, int exitCode = 0)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(_folder, "Host.exe") + "\" " + methods);
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            using(Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                Assert.True(exitCode == process.ExitCode, output);
                return output;
            }
        }

        [Fact]
        public void FirstRunBuildsTheProxyAndForwardsEachCall()
        {
            string output = Run("GetLogicalNames GetInputParameters GetOutputParameters Draw");
            Assert.Equal("DQ.GetLogicalNames" + Tail + "\nDQ.GetInputParameters" + Tail + "\nDQ.GetOutputParameters" + Tail + "\nDQ.Draw" + Tail + "\n", output);
            Assert.True(File.Exists(Dll));
        }

        [Fact]
        public void ProxyIsRebuiltOnlyWhenTheTemplateIsNewer()
        {
            Run("Draw");
            File.WriteAllText(Template, File.ReadAllText(Template).Replace("%Version_Proxy%", "changed"));
            File.SetLastWriteTime(Template, File.GetLastWriteTime(Dll).AddMinutes(-1));
            Assert.Equal("DQ.Draw" + Tail + "\n", Run("Draw"));
            File.SetLastWriteTime(Template, File.GetLastWriteTime(Dll).AddMinutes(1));
            Assert.Equal("DQ.Draw 028f092bcfed472a9fdeaf7ce197a41c.xaml changed\n", Run("Draw"));
        }

        [Fact]
        public void BuiltProxyIsLoadedWithoutTheTemplate()
        {
            Run("Draw");
            File.Delete(Template);
            Assert.Equal("DQ.Draw" + Tail + "\nDQ.GetLogicalNames" + Tail + "\n", Run("Draw GetLogicalNames"));
        }

        [Fact]
        public void TemplateThatDoesNotCompileFailsAndLeavesNoProxy()
        {
            File.WriteAllText(Template, "not C#");
            string output = Run("Draw", 1);
            Assert.Contains("Failed to compile assembly from source!", output);
            Assert.Contains("error CS", output);
            Assert.False(File.Exists(Dll));
        }
    }
}
