using Microsoft.Extensions.Logging;
using System;
using System.Globalization;
using System.Net.Sockets;
using System.Text;
using TransducerLib.TeldeviaMessages;
#pragma warning disable S5443
#pragma warning disable S6608

namespace TransducerLib
{
    /// <summary>
    /// Encapsulates the TeldeviaProtocol as a client.
    /// </summary>
    class TeldeviaClient
    {
        /// <summary>
        /// The associated logger instance.
        /// </summary>
        private readonly ILogger m_Log;

        /// <summary>
        /// TcpClient to connect to TELDEVIA server.
        /// </summary>
        private System.Net.Sockets.TcpClient m_TcpClient;

        /// <summary>
        /// The hostname or IP for the TELDEVIA Server.
        /// </summary>
        private readonly string m_HostName;

        /// <summary>
        /// The TCP port for the TELDEVIA Server.
        /// </summary>
        private readonly ushort m_Port;

        /// <summary>
        /// Tracks the message number for one TELDEVIA session.
        /// </summary>
        private int m_MessageCounter = 0;

        /// <summary>
        ///  Contains the key for TELDEVIA authentication.
        /// </summary>
        public ulong AuthenticationKey { get; set; }
       
        /// <summary>
        /// Returns if the TELDEVIA connection is still ok.
        /// </summary>
        public bool Connected
        {
            // Reflects only the state of the last socket operation, so a peer that dropped the
            // link still reads as connected until a send or receive fails.
            get { return m_TcpClient.Connected; }
        }

        /// <summary>
        /// Chip of the last EELIB access; ReadValue and WriteValue send a close for it before
        /// switching to another chip, and SendCloseRequest names it in the close message.
        /// </summary>
        private string m_LastChip = "";

        /// <summary>
        /// Initializes a new instance of the <see cref="TeldeviaClient"/> class.
        /// </summary>
        /// <param name="log">The log.</param>
        /// <param name="hostOrIp">The host name or IP.</param>
        /// <param name="port">The tcp port.</param>
        public TeldeviaClient(ILogger log, string hostOrIp, ushort port)
        {
            m_Log = log;
            m_HostName = hostOrIp;
            m_Port = port;
            m_TcpClient = new TcpClient();
            // Receive waits up to 5000 ms for a reply, send gives up after 1000 ms; both apply to
            // every request on this client.
            m_TcpClient.ReceiveTimeout = 5000;
            m_TcpClient.SendTimeout = 1000;            
        }

      

        /// <summary>
        /// Tries to connect to the TELDEVIA server.
        /// </summary>
        /// <exception cref="System.TimeoutException"></exception>
        public void Connect()
        {
            // The connect attempt is bounded separately because TcpClient has no connect timeout
            // of its own.
            var millisecondsTimeout = 1000; // connect timeout; receive and send timeout are set with the TcpClient
            // A TcpClient connects only once and Close disposes it, so every connect, also after
            // Disconnect or a dropped link, takes a new one with the same timeouts.
            m_TcpClient.Close();
            m_TcpClient = new TcpClient();
            m_TcpClient.ReceiveTimeout = 5000;
            m_TcpClient.SendTimeout = 1000;
            // Wait returns false on timeout but the ConnectAsync task keeps running; a failed
            // connect surfaces here as an AggregateException, not a TimeoutException.
            if (!m_TcpClient.ConnectAsync(m_HostName, m_Port).Wait(millisecondsTimeout))
                throw new TimeoutException(
                    $"Can't connect to {m_HostName}:{m_Port} - Connection attempt took more than {millisecondsTimeout} ms");

            m_Log.LogDebug($"Connected with {m_HostName}:{m_Port}");

            // create authentication key
            var request = new RequestContainer();
            // The key exchange goes out as a bare container without context, since
            // AuthenticationKey is still zero at this point.
            request.request.Add(new TeldeviaMessages.CommandRequestBase { cmd = "read", dev = "log", id = GetNextMessageID() });
            SendRequest(request);
            ReplyContainer <TeldeviaMessages.CommandReplyBase>? authenticationResponse = ReceiveReply<TeldeviaMessages.CommandReplyBase>();
            // A missing or unparseable key fails here (ulong.Parse throws for null, unlike
            // Convert.ToUInt64), rather than deriving the context from zero.
            var key = ulong.Parse(authenticationResponse?.reply[0].data);
            // The value sent as context in every later request; it is derived from the server's
            // reply, so it is valid only for this connection.
            AuthenticationKey = TeldeviaAuthentication.CalculateAuthentication(key) + 4711;
        }

        /// <summary>
        /// Returns the next message ID to use in requests and increments the messageCounter.
        /// </summary>
        /// <returns>Int with the id to use.</returns>
        private int GetNextMessageID()
        {
            // Ids start at 1 and keep rising for the life of this object, including across
            // reconnects.
            m_MessageCounter++;
            return m_MessageCounter;
        }

        /// <summary>
        /// Closes the connection to the TELDEVIA server.
        /// </summary>
        public void Disconnect()
        {
            if (Connected)
            {
                // Close disposes the TcpClient; the next Connect takes a new one.
                m_TcpClient.Close();
                m_Log.LogDebug($"Disconnected from {m_HostName}:{m_Port}");
            }
        }


        /// <summary>
        /// Sends a <see cref="RequestContainer"/> to the server.
        /// </summary>
        /// <param name="req">The prepared request container.</param>
        private void SendRequest(RequestContainer req)
        {
            var settings = new Newtonsoft.Json.JsonSerializerSettings();
            settings.Formatting = Newtonsoft.Json.Formatting.None;
            string doc = Newtonsoft.Json.JsonConvert.SerializeObject(req, settings);
            byte[] buffer = Encoding.UTF8.GetBytes(doc);

            // Typed requests have reconnected already, before their context was set. Reconnecting
            // here also reruns the key exchange, which itself calls SendRequest; that inner call
            // finds the socket connected and does not recurse further.
            if (!Connected)
                Connect();

            m_TcpClient.GetStream().Write(buffer, 0, buffer.Length);

            // The key is masked in the log because it is the authentication context; it stays
            // unmasked while it is still zero.
            string logDoc = AuthenticationKey != 0 ? doc.Replace(AuthenticationKey.ToString(), "***") : doc;
            m_Log.LogDebug(">> " + logDoc);
        }

        /// <summary>
        /// Prepares a request container for <see cref="TeldeviaMessages.CommandRequestBase"/>
        /// and sends it to the server.
        /// </summary>
        /// <param name="cmd">A prepared request.</param>
        private void SendRequest(TeldeviaMessages.CommandRequestBase cmd)
        {
            // prepare request container for command:
            var req = new RequestContainer();
            // Must be set on every command, so all typed requests go through this overload rather
            // than the container overload. A reconnect renews the key, so it comes first.
            if (!Connected)
                Connect();
            cmd.context = AuthenticationKey.ToString();
            req.request.Add(cmd);
            SendRequest(req);
        }


        /// <summary>
        /// Waits for a response from the server and tries to deserialize 
        /// the received JSON into an object of Type <see cref="ReplyContainer<>"/>.
        /// </summary>
        /// <typeparam name="T">Type of reply object.</typeparam>
        /// <returns>Returns typed <see cref="ReplyContainer<T>"/> object,
        /// of null in case of problems.
        /// </returns>
        private ReplyContainer<T>? ReceiveReply<T>()
        {
            // The reply has no framing, so receiving goes on until the text is one complete JSON
            // document; it may come in several TCP segments or be longer than the buffer.
            var buffer = new byte[10000];
            var received = new System.IO.MemoryStream();
            string reply;
            int count;

            do
            {
                count = m_TcpClient.Client.Receive(buffer, buffer.Length, SocketFlags.None);
                received.Write(buffer, 0, count);
                // Trimming zero bytes; a reply of zero bytes (link closed) becomes an empty string
                // and deserializes to null.
                reply = Encoding.UTF8.GetString(received.ToArray()).Trim('\0');
            }
            while (count > 0 && !IsCompleteJson(reply));

            m_Log.LogDebug("<< " + reply);

            return Newtonsoft.Json.JsonConvert.DeserializeObject
                                    <ReplyContainer<T>>(reply);
        }

        /// <summary>
        /// Returns whether the text is one complete JSON document, not the beginning of one.
        /// </summary>
        private static bool IsCompleteJson(string text)
        {
            try
            {
                Newtonsoft.Json.Linq.JToken.Parse(text);
                return true;
            }
            catch (Newtonsoft.Json.JsonReaderException)
            {
                return false;
            }
        }

       

        /// <summary>
        /// Reads a value from the PCI EEPROM using the TELDEVIA protocol.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="chip">The chip name or zero ("").</param>
        /// <param name="memoryAddress">The memory location, if chip was empty.
        /// Otherwise specifies the offset in the Chips address space.</param>
        /// <param name="dataLength">The optional length of data to read.</param>
        /// <returns>Returns the data.</returns>
        public byte[]? ReadEepromValue(string device, string? chip, uint memoryAddress, uint dataLength)
        {
            byte[]? result = null;

            var readReq = new TeldeviaMessages.ReadEepromRequest(device,
                            GetNextMessageID(), chip,
                            memoryAddress, dataLength);
            SendRequest(readReq);
            ReplyContainer<TeldeviaMessages.CommandReplyBase>? reply = ReceiveReply<TeldeviaMessages.CommandReplyBase>();

            if (reply != null)
            {
                // Data is a hex string with two characters per byte, e.g. "0A1B" gives {0x0A,
                // 0x1B}; an odd length makes the last Substring throw.
                string hexString = reply.reply[0].data;
                byte[] resultBytes = new byte[hexString.Length / 2];

                for (int i = 0; i < hexString.Length; i += 2) 
                    resultBytes[i /2 ] = byte.Parse(hexString.Substring(i, 2), System.Globalization.NumberStyles.HexNumber);
                result = (byte[])resultBytes.Clone();
            }

            return result;
        }

        /// <summary>
        /// Writes a value to the transducer's EEPROM.
        /// </summary>
        /// <param name="device">The device to talk to.</param>
        /// <param name="chip">The chip name.</param>
        /// <param name="memoryAddress">Address of field to write to.</param>
        /// <param name="value">The value to use.</param>
        public void WriteEepromValue(string device, string chip, uint memoryAddress, string value)
        {
            var writeReq = new TeldeviaMessages.WriteEepromRequest(device,
                            GetNextMessageID(), chip, 
                            memoryAddress, value);
            SendRequest(writeReq);
            ReplyContainer<TeldeviaMessages.CommandReplyBase>? reply = ReceiveReply<TeldeviaMessages.CommandReplyBase>();
        }

        /// <summary>
        /// Reads a value from an SDO of the ST Motor Control (overspeed) device over teldevia.
        /// </summary>
        /// <param name="device">The device name ("stmd").</param>
        /// <param name="memoryAddress">The address to read from, e.g. 0x200d.</param>
        /// <returns>Returns the address or null, if an error occured.</returns>
        public uint? ReadSdoValue(string device, uint memoryAddress)
        {
            uint? result = null;

            var readReq = new TeldeviaMessages.ReadSdoRequest(device,
                            GetNextMessageID(), 
                            memoryAddress);
            SendRequest(readReq);
            var reply = ReceiveReply<TeldeviaMessages.SdoReply>();

            // The null-conditional covers a missing reply but not an empty reply list; reply[0] on
            // an empty list throws.
            if (!string.IsNullOrEmpty(reply?.reply[0].val))
                result = Convert.ToUInt32(reply.reply[0].val);

            return result;
        }

        /// <summary>
        /// Writes a value from an SDO of the ST Motor Control (overspeed) device over teldevia.
        /// </summary>
        /// <param name="device">The device name ("stmd").</param>
        /// <param name="memoryAddress">The address to read from, e.g. 0x200d.</param>
        public void WriteSdoValue(string device, uint memoryAddress, uint value)
        {           

            var writeReq = new TeldeviaMessages.WriteSdoRequest(device,
                            GetNextMessageID(), memoryAddress, value);
            SendRequest(writeReq);
            var reply = ReceiveReply<TeldeviaMessages.CommandReplyBase>();
        }

        /// <summary>
        /// Reads a value from the timko device using the TELDEVIA protocol.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="chip">The chip name or zero ("").</param>
        /// <param name="item">The item.</param>
        /// <returns>Returns the data.</returns>
        public uint? ReadTimkoValue(string device, string chip, int item)
        {
            uint? result = null;

            var readReq = new TeldeviaMessages.TimkoRequest(device,
                            GetNextMessageID(), chip, item, 0, "read");
            SendRequest(readReq);
            var reply = ReceiveReply<TeldeviaMessages.TimkoReply>();

            if (!string.IsNullOrEmpty(reply?.reply[0].val))
                result = Convert.ToUInt32(reply.reply[0].val);

            return result;
        }

        /// <summary>
        /// Writes a value to the timko device memory using the TELDEVIA protocol.
        /// </summary>
        /// <param name="device">The device name.</param>
        /// <param name="chip">The chip name.</param>
        /// <param name="item">The item.</param>
        /// <param name="value">The data to write.</param>
        public void WriteTimkoValue(string device, string chip, int item, uint value)
        {
            var writeReq = new TeldeviaMessages.TimkoRequest(device,
                                        GetNextMessageID(), chip, item, value, "write");
            SendRequest(writeReq);
            var reply = ReceiveReply<TeldeviaMessages.CommandReplyBase>();

            // Each Timko write is followed by a save request with its own id before returning.
            WriteTimkoSaveRequest(device, GetNextMessageID());

        }

        private void WriteTimkoSaveRequest(string device,int id) {

            // The save request passes the device name as the chip and item 0 with value 0.
            var saveReq = new TeldeviaMessages.TimkoRequest(device,
                                        id, device, 0, 0, "write");
            SendRequest(saveReq);
            var reply = ReceiveReply<TeldeviaMessages.CommandReplyBase>();
        }

        /// <summary>
        /// Reads a value from the transducer's memory with TELDEVIA's EELIB protocol.
        /// </summary>
        /// <param name="device">The device to talk to.</param>
        /// <param name="chip">The chip name.</param>
        /// <param name="group">Number of group.</param>
        /// <param name="item">Number of item.</param>
        /// <returns>The string representation of the read data.</returns>
        public string? ReadValue(string device, string? chip, int group,
                                int item, ref string itemType)
        {
            string? result = null;

            // The comparison holds for the very first call too: m_LastChip starts as "", so any
            // non-empty chip first sends a close for the empty chip.
            if (chip != m_LastChip)
            {
                SendCloseRequest();
            }
            m_LastChip = chip;

            var readReq = new TeldeviaMessages.ReadEelibRequest(device,
                            GetNextMessageID(), chip, group, item);
            SendRequest(readReq);
            ReplyContainer<TeldeviaMessages.CommandReplyBase>? reply = ReceiveReply<TeldeviaMessages.CommandReplyBase>();

            // itemType is taken from the reply when present, otherwise the caller's value stays;
            // the string branch below depends on this.
            if (reply?.reply[0]?.itemType != null)
                itemType = reply.reply[0].itemType;

            if(itemType == "string" && reply != null )
            {
                string hexString = reply.reply[0].data;
                byte[] resultBytes = new byte[hexString.Length / 2];

                for (int i = 0; i < hexString.Length; i += 2)
                    resultBytes[i / 2] = byte.Parse(hexString.Substring(i, 2), System.Globalization.NumberStyles.HexNumber);
                // String items arrive hex encoded and are decoded as UTF-8 with trailing zero
                // padding removed, e.g. "414200" gives "AB".
                result = System.Text.Encoding.UTF8.GetString(resultBytes).Trim('\0');

            }
            else
                result = reply?.reply[0].data;

            return result;
        }

        /// <summary>
        /// Writes a value to the transducer's memory with TELDEVIA's EELIB protocol.
        /// </summary>
        /// <param name="device">The device to talk to.</param>
        /// <param name="chip">The chip name.</param>
        /// <param name="group">Number of group.</param>
        /// <param name="item">Number of item.</param>
        /// <param name="itemType">TELDEVIA item type used</param>
        /// <param name="value">The value to use.</param>
        /// <param name="length">The length of value, if applicable, else null.</param>
        public void WriteValue(string device, string? chip,
                int group, int item, string? itemType, object? value, int? length)
        {
            // Closing the previous chip must happen before any request for the new one; m_LastChip
            // is updated only after the close.
            if (chip != m_LastChip)
            {
                SendCloseRequest();
            }
            var writeReq = new TeldeviaMessages.WriteEelibRequest(device,
                            GetNextMessageID(), chip, group, item, 
                            itemType, value, length);
            m_LastChip = chip;

            SendRequest(writeReq);
            ReplyContainer<TeldeviaMessages.CommandReplyBase>? reply = ReceiveReply<TeldeviaMessages.CommandReplyBase>();
        }

        /// <summary>
        /// Reads the value of a tools counter with the TELDEVIA protocol.
        /// </summary>
        /// <param name="counter">The number of the counter.</param>
        /// <returns>The value of the counter or null in case of error.</returns>
        public uint? ReadCounter(int counter)
        {
            uint? result = null;

            var readReq = new TeldeviaMessages.ReadCounterRequest(
                            GetNextMessageID(), counter);
            SendRequest(readReq);
            var reply = ReceiveReply<TeldeviaMessages.CommandReplyBase>();

            if(!string.IsNullOrEmpty(reply?.reply[0].data))
                result = Convert.ToUInt32(reply.reply[0].data);

            return result;
        }

        /// <summary>
        /// Writes an unsigned integer value to a counter
        /// on the transducer.
        /// </summary>
        /// <param name="counter">The transducers number of the counter.</param>
        /// <param name="value">The numeric value to write.</param>
        public void WriteCounter(int counter, uint value)
        {
            var writeReq = new TeldeviaMessages.WriteCounterRequest(
                            GetNextMessageID(), counter, value);
            SendRequest(writeReq);

            ReplyContainer<TeldeviaMessages.CommandReplyBase>? reply = ReceiveReply<TeldeviaMessages.CommandReplyBase>();

            // Every counter write is followed by a close of that counter, one request and reply
            // each.
            var closeReq = new TeldeviaMessages.CloseCounterRequest(
                            GetNextMessageID(), counter);
            SendRequest(closeReq);

            ReplyContainer<TeldeviaMessages.CommandReplyBase>? closeReply = ReceiveReply<TeldeviaMessages.CommandReplyBase>();
        }

        /// <summary>
        /// Closes the EELIB of the last used chip on device "tim"; m_LastChip is left unchanged.
        /// </summary>
        internal void SendCloseRequest()
        {
            var closeReq = new TeldeviaMessages.CloseDeviceRequest("tim",
                                            GetNextMessageID(),
                                            m_LastChip,
                                            0, 0);
            SendRequest(closeReq);

            ReplyContainer<TeldeviaMessages.CommandReplyBase>? closeElibReply = ReceiveReply<TeldeviaMessages.CommandReplyBase>();
        }

    }
}
