/*
 * Defines the error codes and exception types of callaTix, each a thin subclass of Exception that
 * adds at most one flag or code.
 */
using System;

namespace callaTix.Exceptions
{
    public enum ErrorCode
    {
        FileNotFound = 1,
        FileOpen = 2,
        renviDexNotFound = 3,
        FileSizeLimit = 4
    }

    public class RenviDexNotinstalledException : Exception
    {
        public RenviDexNotinstalledException() { }
        public RenviDexNotinstalledException(string message) : base(message) { }
        /// <summary>
        /// This constructor sets AskLater but leaves Message at the base default; the other two
        /// leave AskLater false.
        /// </summary>
        public RenviDexNotinstalledException(bool askLater) : base() { AskLater = askLater; }
        public bool AskLater { get; set;  }
    }

    public class FileException : Exception
    {
        /// <summary>
        /// The first two constructors leave this at 0, which names no ErrorCode member.
        /// </summary>
        public ErrorCode errorCode;
        public FileException() { }
        public FileException(string message) : base(message) { }

        public FileException(string message, ErrorCode code) : base(message)
        {
            this.errorCode = code;
        }
    }

    public class SessionLockedByLocalUser: Exception
    {
        public SessionLockedByLocalUser(string message) : base(message) { }
    }

    public class InvalidRenviDexUser : Exception
    {
        public InvalidRenviDexUser(string message) : base(message) { }
    }
}
