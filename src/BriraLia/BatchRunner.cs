using System;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;


namespace BriraLia
{
    /// <summary>
    /// Allows a program to launch a batch file.
    /// </summary>
    public class BatchRunner
    {
        private const string invalidFileNameErrorText = "Filename must be valid file name.";
        private const string cannotRunFileErrorText = "File must be executable.";

        #region Private Members

        /// <summary>
        /// Stays empty only until the constructor's assignment through Target succeeds; a rejected
        /// name makes the constructor throw, so a built instance always holds an existing file with
        /// an allowed extension.
        /// </summary>
        private string _fileName = string.Empty;
        private List<string> _arguments;
        /// <summary>
        /// Null until Run is called; ProcessID and ReadOutput use this to tell whether Run has been
        /// called. Each Run disposes and replaces it, so only the latest process is reachable.
        /// </summary>
        private Process _mainProgram;

        #endregion

        #region Construction

        /// <summary>
        /// Creates an instance of the BatchRunner which is intended to launch the specified batch file.
        /// </summary>
        /// <param name="fileName">Target file to be run by this instance.</param>
        public BatchRunner(string fileName)
        {
            // Goes through the Target setter so the existence and extension checks also apply at
            // construction; _arguments is created afterwards, so a rejected name throws before the
            // list exists.
            Target = fileName;
            _arguments = new List<string>();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Launches the target batch file.
        /// </summary>
        public void Run()
        {
            //debugging is off by default
            this.Run(false);
        }

        /// <summary>
        /// Launches the target batch file, allowing for much more in-depth debugging than a regular Run() call.
        /// </summary>
        /// <param name="allowDebugging">Indicates whether or not the standard output of the batch file is redirected so it can be read.</param>
        public void Run(bool allowDebugging)
        {
            if (_mainProgram != null)
                _mainProgram.Dispose();
            _mainProgram = new Process();
            _mainProgram.StartInfo.FileName = this.Target;

            //must be set before launching the process, but only if debugging is on
            if (allowDebugging)
                _mainProgram.StartInfo.RedirectStandardOutput = true;

            //must be set for BatchRunner to capture commands at all
            _mainProgram.StartInfo.UseShellExecute = false;

            //create the command line argument string
            string argString = string.Empty;
            foreach (string s in _arguments)
            {
                // Null entries are skipped rather than passed on, so AddArgument(null) is accepted
                // but has no effect on the command line.
                if (s != null)
                {
                    argString += this.PrepareArgumentForBatch(s);
                }
            }
            // Each argument ends in a space, so one argument "a b" becomes "\"a b\" " with a
            // trailing space.
            _mainProgram.StartInfo.Arguments = argString;

            //this will throw exceptions if there's a problem 
            //(e.g. batch file doesn't exist, is corrupt, wrong file type, etc.
            try
            {
                // A missing or unrunnable file fails here as a Win32Exception, which is wrapped so
                // callers only handle CannotRunFileException; other exception types pass through
                // unchanged.
                _mainProgram.Start();
            }
            catch (System.ComponentModel.Win32Exception winEx)
            {
                throw new CannotRunFileException(BatchRunner.cannotRunFileErrorText, winEx);
            }
        }

        /// <summary>
        /// Add an argument to the command line which will be used to launch the target batch file.
        /// </summary>
        /// <param name="newArg">New argument for the target file's command line list.</param>
        public void AddArgument(string newArg)
        {
            _arguments.Add(newArg);
        }

        /// <summary>
        /// Add multiple arguments to the command line which will be used to launch the target batch file.
        /// </summary>
        /// <param name="newArgs">List of new arguments for the target file's command line list.</param>
        public void AddArguments(string[] newArgs)
        {
            // A null array throws NullReferenceException before anything is added; null elements
            // are added and later skipped by Run.
            foreach (string s in newArgs)
            {
                AddArgument(s);
            }
        }

        /// <summary>
        /// Clears any arguments associated with the command line for the target batch file.
        /// </summary>
        /// <returns>The number of arguments which has been removed from this BatchRunner.</returns>
        public int ClearArguments()
        {
            int count = _arguments.Count;
            _arguments.Clear();
            return count;
        }

        /// <summary>
        /// Reads the standard output from the batch file, if debugging was enabled.
        /// </summary>
        /// <returns>The standard output from the batch file.</returns>
        public string ReadOutput()
        {
            string s;
            //if the process has been started
            if (_mainProgram != null)
            {
                try
                {
                    // Reads one line per call, not the whole output, and blocks until a line or
                    // end of stream arrives; null is returned at end of stream.
                    s = _mainProgram.StandardOutput.ReadLine();
                }
                    // if debugging is off
                catch (InvalidOperationException ioex)
                {
                    throw new InvalidOperationException("You must set the debugging flag to 'true' when calling Run method.", ioex);
                }
            }
                //if Run() has not been called
            else
            {
                // Also reached when Run threw during Start, because _mainProgram is assigned
                // before Start is attempted; in that case the check above does not apply.
                throw new InvalidOperationException("You must successfully call Run() method before ReadOutput can be called");
            }
            return s;
        }

        #endregion

        #region Private Helper Methods

        /// <summary>
        /// Determines if the extension of the specified file is an executable file.
        /// </summary>
        /// <param name="extension">Extension of the file which is to be checked.</param>
        /// <returns>True if the file is executable, false otherwise.</returns>
        private bool IsExecutableExtension(string extension)
        {
            // Comparison is case-insensitive, so ".BAT" and ".Bat" are accepted. An empty
            // extension falls through to false. Installer packages and HTML applications need the
            // shell, which Run does not use, so they are refused.
            extension = extension.Trim().ToLower();
            switch (extension)
            {
                case ".exe":
                    return true;
                case ".com":
                    return true;
                case ".bat":
                    return true;
                case ".hta":
                    return false;
                case ".msi":
                    return false;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Adds required additional formatting to a parameter which is to be sent to the batch file.
        /// </summary>
        /// <param name="argument">Original argument which is to be modified for batch file usage.</param>
        /// <returns>The command line argument in a format which the target batch file expects.</returns>
        private string PrepareArgumentForBatch(string argument)
        {
            // Embedded quotes are removed, not escaped, so an argument cannot break out of its
            // quotes; for example, say "x" becomes "say x". Surrounding whitespace is dropped as
            // well.
            string s = argument.Trim().Replace("\"", string.Empty);
            s = '\"' + s + '\"';
            s += ' ';
            return s;
        }

        #endregion

        #region Properties

        public string Target
        {
            get { return _fileName; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException();
                }

                if (value.Trim().Length == 0)
                {
                    throw new ArgumentException(BatchRunner.invalidFileNameErrorText);
                }

                // Checked once, when assigned; the file can still vanish before Run, which then
                // fails at Start instead.
                if (!File.Exists(value))
                {
                    throw new ArgumentException(BatchRunner.invalidFileNameErrorText);
                }
                FileInfo fi = new FileInfo(value);
                // The extension check is a separate failure from a missing file: it raises
                // CannotRunFileException, not ArgumentException.
                if (!this.IsExecutableExtension(fi.Extension))
                {
                    throw new CannotRunFileException(BatchRunner.cannotRunFileErrorText);
                }
                _fileName = value;
            }
        }

        /// <summary>
        /// Process ID of the batch file.
        /// </summary>
        public int ProcessID
        {
            get
            {
                if (_mainProgram != null)
                {
                    return _mainProgram.Id;
                }
                throw new InvalidOperationException("You must successfully call Run() method before ProcessID is valid");
            }
        }

        /// <summary>
        /// An array of all arguments which has been added to this BatchRunner.
        /// </summary>
        public string[] Arguments
        {
            get
            {
                // Returns a copy, so changing the array does not change the arguments that will be
                // passed.
                return _arguments.ToArray();
            }
        }

        #endregion
    }
}
