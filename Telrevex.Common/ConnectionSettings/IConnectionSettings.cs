/*
 * Contract for resolving the connection settings to use for a URL, configured through setters with
 * a logger, login-dialog texts, a failure limit, credentials and a user agent.
 */
using System;

namespace Telrevex.ConnectionSettings
{
  public interface IConnectionSettings
  {
    ConnectionSettingsBean GetConnectionForURL(String url);
    Telrevex.Util.Log.ILogger Logger { set; }
    string DialogTitle { set; }
    string DialogHeading { set; }
    string DialogUser { set; }
    string DialogPassword { set; }
    string DialogSavePassword { set; }
    string DialogOk { set; }
    string DialogCancel { set; }
    int MaxFail { set; }
    string User { set; }
    string Password { set; }
    string UserAgent { set; }
  }
}
