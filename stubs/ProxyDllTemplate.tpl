// Stand-in for the host program's ProxyDllTemplate.tpl: each method only prints the call forwarded to it.
namespace Autodesk.SubassemblyComposer.CivilRuntime
{
    using System;
    public class %SubassemblyClassName_Proxy%
    {
        public void Draw()
        {
            Print("Draw");
        }

        public void GetLogicalNames()
        {
            Print("GetLogicalNames");
        }

        public void GetInputParameters()
        {
            Print("GetInputParameters");
        }

        public void GetOutputParameters()
        {
            Print("GetOutputParameters");
        }

        private static void Print(string method)
        {
            Console.WriteLine("%SubassemblyClassName_Proxy%." + method + " %XamlFileName_Proxy%.xaml %Version_Proxy%");
        }
    }
}
