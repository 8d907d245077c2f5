// Stands in for the Visual Studio IDE (written from this package's calls): the program. Usage:
// IDE.exe PACKAGE.dll [SOLUTION.sln]; the package loads once a solution is open.
using System;
using System.Windows.Forms;

namespace IdeHost
{
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length < 1 || args.Length > 2)
            {
                Console.Error.WriteLine("usage: IDE.exe PACKAGE.dll [SOLUTION.sln]");
                return 2;
            }
            Application.EnableVisualStyles();
            using (var ide = new Ide(args[0]))
            {
                if (args.Length == 2)
                    ide.OpenSolution(args[1]);
                Application.Run(ide.Window);
            }
            return 0;
        }
    }
}
