/*
 * Launches the file named by the first command-line argument, passing an optional second argument
 * to it, and shows a message box on any failure. Main checks the argument count, builds a
 * BatchRunner, then calls Run without waiting for the started process.
 */
using System;
using System.Windows.Forms;

namespace CopyObleDexFilesLauncher
{
    class Program
    {
        private const string _errorInsufficientArguments =
            "You must run this launcher program with one or two arguments, with "
          + "the first argument being the batch file to start.";

        private const string _errorOnRunning =
            "Could not open {0} to copy your files.  Please make sure that {0} and "
          + "this launcher program are in the same directory as your ObleDex menu, "
          + "and try again.";
        private const string _errorCaption = "Error -- Could Not Find Batch File";

        static void Main(string[] args)
        {
            if (args.Length < 1 || args.Length > 2)
            {
                MessageBox.Show(_errorInsufficientArguments, _errorCaption);
                return;
            }

            BriraLia.BatchRunner runner = null;
            try
            {
                // A missing or blank path raises ArgumentException and an extension other than
                // .exe, .com or .bat raises CannotRunFileException; both show the same message.
                runner = new BriraLia.BatchRunner(args[0]);
            }
            catch (ArgumentException)
            {
                MessageBox.Show(string.Format(_errorOnRunning, args[0]), _errorCaption);
                return;
            }
            catch (BriraLia.CannotRunFileException)
            {
                MessageBox.Show(string.Format(_errorOnRunning, args[0]), _errorCaption);
                return;
            }

            if (args.Length == 2)
            {
                // BatchRunner strips double quotes from this argument and wraps it in quotes, so
                // the batch file receives it as one argument.
                runner.AddArgument(args[1]);
            }

            try
            {
                runner.Run();
            }
            catch (BriraLia.CannotRunFileException)
            {
                MessageBox.Show(string.Format(_errorOnRunning, args[0]), _errorCaption);
                return;
            }
        }
    }
}
