/*
 * Keeps one TCP connection and turns its incoming byte stream into whole packets. Connect starts
 * an asynchronous connect, and its callback reports the result through OnConnectEvent. On success
 * it starts a receive chain: each finished receive appends its bytes to the leftover tail, cuts
 * off every complete packet by its length prefix, hands each packet to OnDataReceivedEvent, and
 * only then starts the next receive. Sends go out synchronously under a lock. Later failures are
 * reported through OnErrorEvent, which Dispose silences.
 */
using System;
using System.Net.Sockets;

namespace TCP_Client
{
    /// <summary>
    /// TCP client for the drop-copy session. It connects asynchronously, then keeps reading and
    /// cuts the byte stream into whole packets on the 2-byte big-endian length at offset 0, so
    /// every OnDataReceivedEvent carries exactly one packet.
    /// </summary>
    public class AsynchronousClient
    {
        public delegate void ConnectEventHandler(bool status, string message);
        public delegate void ErrorEventHandler(string errormessage);
        public delegate void DataReceivedEventHandler(byte[] data);

        /// <summary>
        /// All three events run on the socket's callback threads, not on the thread that called
        /// Connect.
        /// </summary>
        public event ConnectEventHandler OnConnectEvent;
        public event ErrorEventHandler OnErrorEvent;
        public event DataReceivedEventHandler OnDataReceivedEvent;

        // Every packet starts with the 22-byte common header (length, sequence number, checksum).
        const int HeaderLength = 22;

        string _ip;
        int _port;
        Socket _socket;
        /// <summary>
        /// One receive fills at most 8192 bytes, so a longer packet, or one that TCP splits, is
        /// rebuilt across several receives through _pending.
        /// </summary>
        byte[] _readBuffer = new byte[8192];
        // Bytes received that do not yet make a whole packet.
        byte[] _pending = new byte[0];
        object _sendLock = new object();
        /// <summary>
        /// Volatile because Dispose may run on a different thread from the callbacks that read this
        /// flag.
        /// </summary>
        volatile bool _disposed;

        public AsynchronousClient(string ip, int port)
        {
            _ip = ip;
            _port = port;
        }

        public void Connect()
        {
            _socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            _socket.BeginConnect(_ip, _port, ConnectCallback, null);
        }

        void ConnectCallback(IAsyncResult ar)
        {
            try
            {
                _socket.EndConnect(ar);
            }
            catch (Exception e)
            {
                if (OnConnectEvent != null)
                    OnConnectEvent(false, "Connection failed : " + e.Message);
                // After a failed connect no receive is started.
                return;
            }
            if (OnConnectEvent != null)
                OnConnectEvent(true, "Connected");
            // Reading starts only after the connected handler returns, so that handler runs before
            // any data event.
            BeginReceive();
        }

        void BeginReceive()
        {
            try
            {
                _socket.BeginReceive(_readBuffer, 0, _readBuffer.Length, SocketFlags.None, ReceiveCallback, null);
            }
            catch (Exception e)
            {
                RaiseError(e.Message);
            }
        }

        void ReceiveCallback(IAsyncResult ar)
        {
            int read;
            try
            {
                read = _socket.EndReceive(ar);
            }
            catch (Exception e)
            {
                RaiseError(e.Message);
                return;
            }
            // Zero bytes means the server closed its side, and returning without a new receive
            // ends reading.
            if (read == 0)
            {
                RaiseError("Connection closed by the server");
                return;
            }

            // Worked case: 50 bytes whose first two are 0x00 0x40 hold part of a 64-byte packet,
            // so the loop breaks and all 50 stay pending. A following read of 30 makes 80 bytes,
            // one 64-byte packet is cut, and 16 bytes remain.
            byte[] buffer = new byte[_pending.Length + read];
            Buffer.BlockCopy(_pending, 0, buffer, 0, _pending.Length);
            Buffer.BlockCopy(_readBuffer, 0, buffer, _pending.Length, read);

            int offset = 0;
            while (buffer.Length - offset >= 2)
            {
                // The bytes 0x01 0x2C give 300. The length counts the whole packet, including its
                // own two bytes, because the copy and the offset step both start at the length
                // field.
                int length = (buffer[offset] << 8) | buffer[offset + 1];
                // Without this check a length of 0 would never move offset, and the loop would not
                // end.
                if (length < HeaderLength)
                {
                    // A length shorter than the header can't be cut from the stream.
                    RaiseError("Invalid packet length " + length);
                    // Dispose marks the client closed, so errors from the closed socket stay
                    // silent, and the return skips the next receive.
                    Dispose();
                    return;
                }
                if (buffer.Length - offset < length)
                    break;
                byte[] packet = new byte[length];
                Buffer.BlockCopy(buffer, offset, packet, 0, length);
                offset += length;
                if (OnDataReceivedEvent != null)
                    OnDataReceivedEvent(packet);
            }
            // The tail is kept for the next receive, and it may be empty or a lone length byte.
            _pending = new byte[buffer.Length - offset];
            Buffer.BlockCopy(buffer, offset, _pending, 0, _pending.Length);
            // The next receive starts only after this one is processed, so only one callback at a
            // time uses _readBuffer and _pending.
            BeginReceive();
        }

        public void send(byte[] data)
        {
            try
            {
                // The lock keeps packets sent from different threads from mixing their bytes. Send
                // may take fewer bytes than offered, so the loop continues from the first unsent
                // byte.
                lock (_sendLock)
                {
                    int sent = 0;
                    while (sent < data.Length)
                    {
                        sent += _socket.Send(data, sent, data.Length - sent, SocketFlags.None);
                    }
                }
            }
            catch (Exception e)
            {
                RaiseError(e.Message);
            }
        }

        void RaiseError(string message)
        {
            // Closing the socket ourselves ends the pending receive; that is not an error.
            if (!_disposed && OnErrorEvent != null)
                OnErrorEvent(message);
        }

        /// <summary>
        /// The flag is set before the close, so the receive that the close aborts already finds it
        /// set.
        /// </summary>
        public void Dispose()
        {
            _disposed = true;
            if (_socket != null)
                _socket.Close();
        }
    }
}
