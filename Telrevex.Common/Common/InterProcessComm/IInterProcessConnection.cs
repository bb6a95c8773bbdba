/*
 * Declares the lifecycle states an inter-process connection reports through GetState, from
 * creation and connecting through reading, writing and flushing to closing. It also declares the
 * connection contract: Connect, exchange text or bytes, then Close or Dispose.
 */
using System;

namespace Telrevex.Common.InterProcessComm
{
  public enum InterProcessConnectionState
  {
    NotSet = 0,
    Error = 1,
    Creating = 2,
    Created = 3,
    WaitingForClient = 4,
    ConnectedToClient = 5,
    ConnectingToServer = 6,
    ConnectedToServer = 7,
    Reading = 8,
    ReadData = 9,
    Writing = 10,
    WroteData = 11,
    Flushing = 12,
    FlushedData = 13,
    Disconnecting = 14,
    Disconnected = 15,
    Closing = 16,
    Closed = 17
  }

  public interface IInterProcessConnection : IDisposable
  {
    int NativeHandle { get; }

    void Connect();
    void Close();
    string Read();
    byte[] ReadBytes();
    void Write(string text);
    void WriteBytes(byte[] bytes);

    InterProcessConnectionState GetState();
  }
}
