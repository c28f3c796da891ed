/*
 * Four exception types for wrong file length, file write errors, cache misses and configuration
 * errors. Two carry fixed messages and two take the caller's message.
 */
using System;

namespace LanraVel.Common.Framework.Exceptions
{
    public class FileLengthException : Exception
    {
        public FileLengthException() : base("The file has not the attempted length.")
        {
        }
    }

    public class WriteFileException : Exception
    {
        public WriteFileException(string message) : base(message)
        {
        }
    }

    public class FileNotFoundInCacheException : Exception
    {
        public FileNotFoundInCacheException() : base("The file was not found in cache.")
        {
        }
    }

    public class LanraVelConfigurationException : Exception
    {
        public LanraVelConfigurationException(string message) : base(message)
        {
        }
    }
}
