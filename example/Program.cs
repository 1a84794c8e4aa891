/*
 * Arguments are read by position: the docType, which is required and parsed as an int, then an
 * optional version, then an optional file. Handlers are attached to the factory's static events
 * first, then the installed versions are queried, then CreateController runs. A null controller
 * reports the factory's static error, and a failed OpenFile reports the controller's own.
 * DisconnectAll runs after either outcome.
 */
using System;
using ESCaxController;

namespace Example
{
    /// <summary>
    /// Does the caller's part: prints the CAD plug-in's events and the installed versions, connects
    /// to the CAD program of docType and opens the file given in it.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("Usage: Example.exe <docType> [version] [file]");
                return;
            }
            // int.Parse throws on a first argument that is not a whole number, so such input ends
            // the run with an exception rather than the usage text.
            int docType = int.Parse(args[0]);

            CaxControllerFactory.ClickMenu += (handleOfCaxApp, filePathName, menuClicked) => Console.WriteLine("ClickMenu {0} {1} {2}", handleOfCaxApp, filePathName, menuClicked);
            CaxControllerFactory.AppQuit += handleOfCaxApp => Console.WriteLine("AppQuit {0}", handleOfCaxApp);
            CaxControllerFactory.FileNew += handleOfCaxApp => Console.WriteLine("FileNew {0}", handleOfCaxApp);
            CaxControllerFactory.FileOpen += (handleOfCaxApp, filePathName) => Console.WriteLine("FileOpen {0} {1}", handleOfCaxApp, filePathName);

            Console.WriteLine("GetVers: " + CaxControllerFactory.GetVers());
            Console.WriteLine("GetCurVer: " + CaxControllerFactory.GetCurVer(docType));

            // A missing version argument is passed as an empty string, and the current directory
            // is the last argument.
            ICaxController ctrl = CaxControllerFactory.CreateController(true, docType, args.Length > 1 ? args[1] : "", "", Environment.CurrentDirectory);
            if (ctrl == null)
            {
                Console.WriteLine("CreateController: {0} {1}", CaxControllerFactory.ErrNumber, CaxControllerFactory.ErrDesc);
            }
            else if (args.Length > 2 && !ctrl.OpenFile(args[2]))
            {
                Console.WriteLine("OpenFile: " + ctrl.ErrDesc);
            }

            CaxControllerFactory.DisconnectAll();
        }
    }
}
