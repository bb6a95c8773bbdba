/*
 * Direct, proxy or SOCKS connection modes; HTTP_PROXY and SOCKS are aliases.
 */
namespace Telrevex.ConnectionSettings
{
  public enum CONNECTION_TYPE
  {
    DIRECT = 0,
    PROXY = 1,
    SOCK = 2,
    HTTP_PROXY = PROXY,
    SOCKS = SOCK
  }
}
