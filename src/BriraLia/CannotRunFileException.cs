using System;

namespace BriraLia
{
    /// <summary>
    /// Represents an exception which results if a batch file cannot be run.
    /// </summary>
    public class CannotRunFileException : Exception
    {
        /// <summary>
        /// Creates an instance of the CannotRunFileException with no additional information.
        /// </summary>
        public CannotRunFileException()
            : base()
        {
        }

        /// <summary>
        /// Creates an instance of the CannotRunFileException with a custom message.
        /// </summary>
        /// <param name="message">A custom message which describes this instance of an existing CannotRunFileException.</param>
        public CannotRunFileException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Creates an instance of the CannotRunFileException with a custom message and an inner exception.
        /// </summary>
        /// <param name="message">A custom message which describes this instance of an existing CannotRunFileException.</param>
        /// <param name="innerException">The original exception which has been handled in order to create this instance of CannotRunFileException.</param>
        public CannotRunFileException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
