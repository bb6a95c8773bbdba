using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using Telrevex.Common.InterProcessComm;

namespace Telrevex.Common.NamedPipes
{
  /// <summary>
  /// Client end of a named pipe (e.g. "SUPipeServer" on server ".").
  /// Framing: each message is a 4-byte little-endian length followed by that many bytes (text in UTF-8).
  /// </summary>
  public sealed class ClientPipeConnection : IInterProcessConnection
  {
    private const int CONNECT_TIMEOUT = 30000;

    private string name;
    private string server;
    private NamedPipeClientStream pipe;
    private InterProcessConnectionState state = InterProcessConnectionState.NotSet;

    public ClientPipeConnection(string name, string server)
    {
      this.name = name;
      this.server = server;
    }

    public int NativeHandle
    {
      get { return (pipe != null && pipe.IsConnected) ? pipe.SafePipeHandle.DangerousGetHandle().ToInt32() : 0; }
    }

    public void Connect()
    {
      state = InterProcessConnectionState.ConnectingToServer;
      try
      {
        pipe = new NamedPipeClientStream(server, name, PipeDirection.InOut);
        pipe.Connect(CONNECT_TIMEOUT);
      }
      catch (Exception)
      {
        state = InterProcessConnectionState.Error;
        throw;
      }
      state = InterProcessConnectionState.ConnectedToServer;
    }

    public void Close()
    {
      state = InterProcessConnectionState.Closing;
      if (pipe != null)
      {
        pipe.Dispose();
        pipe = null;
      }
      state = InterProcessConnectionState.Closed;
    }

    public string Read()
    {
      return Encoding.UTF8.GetString(ReadBytes());
    }

    public byte[] ReadBytes()
    {
      state = InterProcessConnectionState.Reading;
      int length = BitConverter.ToInt32(ReadExactly(4), 0);
      byte[] bytes = ReadExactly(length);
      state = InterProcessConnectionState.ReadData;
      return bytes;
    }

    public void Write(string text)
    {
      WriteBytes(Encoding.UTF8.GetBytes(text));
    }

    public void WriteBytes(byte[] bytes)
    {
      state = InterProcessConnectionState.Writing;
      byte[] length = BitConverter.GetBytes(bytes.Length);
      pipe.Write(length, 0, length.Length);
      pipe.Write(bytes, 0, bytes.Length);
      pipe.Flush();
      state = InterProcessConnectionState.WroteData;
    }

    public InterProcessConnectionState GetState()
    {
      return state;
    }

    public void Dispose()
    {
      Close();
    }

    private byte[] ReadExactly(int count)
    {
      byte[] buffer = new byte[count];
      int read = 0;
      while (read < count)
      {
        int n = pipe.Read(buffer, read, count - read);
        if (n == 0)
        {
          state = InterProcessConnectionState.Error;
          throw new EndOfStreamException("The pipe " + name + " was closed before the whole message was read");
        }
        read += n;
      }
      return buffer;
    }
  }
}
