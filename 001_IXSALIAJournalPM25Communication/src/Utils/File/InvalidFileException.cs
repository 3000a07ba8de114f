/*
 * Exception carrying only a message, for a file the program rejects.
 */
using System;

namespace IXSALIA.Journal.PM25.Utils.File
{
    public class InvalidFileException : Exception
    {
        public InvalidFileException(string message) : base(message)
        {
        }
    }
}
