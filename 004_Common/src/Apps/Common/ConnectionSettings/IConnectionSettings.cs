using System;

namespace Telrevex.ConnectionSettings
{
  public interface IConnectionSettings
  {
    ConnectionSettingsBean GetConnectionForURL(String url);
  }
}
