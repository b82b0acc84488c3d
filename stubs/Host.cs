// Stand-in for the host CAD program: it loads Subassembly.dll, creates DQ and calls the methods named by its arguments.
namespace Subassembly
{
    using System;
    using System.IO;
    using System.Reflection;
    internal static class Host
    {
        private static void Main(string[] args)
        {
            string folder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            Type dqType = Assembly.LoadFrom(Path.Combine(folder, "Subassembly.dll")).GetType("Subassembly.DQ", true);
            object dq = Activator.CreateInstance(dqType);
            foreach(string method in args)
            {
                dqType.GetMethod(method).Invoke(dq, null);
            }
        }
    }
}
