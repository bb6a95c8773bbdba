/*
 * Exception type for a missing application name. Both UNCAuthenticator constructors throw it when
 * appName is null, before they check the share name.
 */
using System;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Media.Converters;
using System.Windows.Markup;
using System.Windows.Interop;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting;
using System.IO.Compression;
using System.Security;
using System.ServiceProcess;
using System.Windows.Forms;
using UNCRemoting;
using System.Runtime.Serialization.Formatters;

namespace Telrevex.UNC_Authenticator
{
    /// <summary>
    /// The application name is null.
    /// </summary>
    public class NullReferenceApplicationIDException : Exception
    {
        /// <summary>
        /// The three constructors only pass their arguments to Exception. The type adds no state of
        /// its own.
        /// </summary>
        public NullReferenceApplicationIDException() : base() { }
        public NullReferenceApplicationIDException(string str) : base(str) { }
        public NullReferenceApplicationIDException(string str, Exception exc) : base(str, exc) { }
    }
}
