/*
 * Defines two exception types, each with the usual three constructors, that carry a request to
 * reboot or to shut down from the code that raises them to a caller that catches them.
 */
using System;

namespace Tvsu.Environment
{
    /// <summary>
    /// Summary description for EnvManRebootException.
    /// </summary>
    public class EnvManRebootException: Exception
    {
        public EnvManRebootException() { }
        public EnvManRebootException(String message):base(message)
        { }
        public EnvManRebootException(String message,Exception cause):base(message, cause)
        { 
        }
    }

    public class EnvManShutDownException: Exception
    {
        public EnvManShutDownException() {}
        public EnvManShutDownException(String message):base(message)
        {}
        public EnvManShutDownException(String message, Exception cause):base(message, cause)
        {
        }
    }



}
