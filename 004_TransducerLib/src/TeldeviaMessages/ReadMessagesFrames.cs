/*
 * Defines the request and reply shapes for device commands. Each request class passes a command
 * verb, a device and an id to CommandRequestBase, then adds its own fields. The constructor sets a
 * type tag such as "eeprom", "sdo", "eelib" or "timko". RequestContainer gathers requests of mixed
 * kinds into one list, and ReplyContainer<T> holds replies of a single type.
 */
using System.Collections.Generic;

namespace TransducerLib.TeldeviaMessages
{
    /// <summary>
    /// Carries a chip name, a start address and a byte count under the "read" verb, and the
    /// constructor sets type to "eeprom".
    /// </summary>
    internal class ReadEepromRequest : CommandRequestBase
    {

        public string type { get; set; }

        public string chip { get; set; }
        public uint addr { get; set; }

        public uint len { get; set; }

        public ReadEepromRequest(string device, int id, string chipName, uint memoryAddress, uint dataLength) : base("read", device, id)
        {
            type = "eeprom";
            chip = chipName;
            addr = memoryAddress;
            len = dataLength;
        }
    }

    internal class ReadSdoRequest : CommandRequestBase
    {

        public string type { get; set; }

        public uint koNo { get; set; }

        /// <summary>
        /// The memoryAddress argument is stored as koNo, and no length is sent, unlike the EEPROM
        /// read.
        /// </summary>
        public ReadSdoRequest(string device, int id, uint memoryAddress) : base("read", device, id)
        {
            type = "sdo";
            koNo = memoryAddress;
        }
    }

    public class ReplyContainer<T>
    {
        public List<T> reply { get; set; }

        public ReplyContainer()
        {
            // The list starts empty rather than null, so callers can add replies right after
            // construction.
            reply = new List<T>();
        }
    }

    public class RequestContainer
    {
        /// <summary>
        /// Typed as CommandRequestBase, so read, write and timko requests can sit in the same list.
        /// </summary>
        public List<CommandRequestBase> request { get; set; }

        public RequestContainer()
        {
            // Starts empty rather than null, for the same reason as in ReplyContainer.
            request = new List<CommandRequestBase>();
        }
    }

    internal class SdoReply : CommandReplyBase
    {
        /// <summary>
        /// This property is nullable, unlike TimkoReply.val, but it still starts as an empty
        /// string, so it is null only if something sets it that way.
        /// </summary>
        public string? val { get; set; } = "";
    }

    public class TimkoReply : CommandReplyBase
    {
        public string val { get; set; } = "";
    }



    public class TimkoRequest : CommandRequestBase
    {
        public string type { get; set; }

        public string module { get; set; }

        public int obj { get; set; }

        public uint val { get; set; }

        /// <summary>
        /// Unlike the other requests, the verb comes from cmd, so one class serves any timko
        /// command. module takes the chip name and obj takes the item number.
        /// </summary>
        public TimkoRequest(string device, int id, string chipName, int itemNumber, uint value, string cmd) : base(cmd, device, id)
        {
            type = "timko";
            module = chipName;
            obj = itemNumber;
            val = value;

        }
    }

    internal class WriteCounterRequest : CommandRequestBase
    {

        public int item { get; set; }
        public uint data { get; set; }

        /// <summary>
        /// Passes "counter" in the device position, so callers supply only the id, the item and the
        /// new value.
        /// </summary>
        public WriteCounterRequest(int id, int itemNumber, uint newCounterValue) : base("write", "counter", id)
        {
            item = itemNumber;
            data = newCounterValue;
        }

    }

    internal class WriteEelibRequest : CommandRequestBase
    {

        public string type { get; set; }

        public string chip { get; set; }

        public int group { get; set; }

        public int item { get; set; }

        public int acl { get; set; }

        public object data { get; set; }

        public string itemType { get; set; }

        public int? len { get; set; }

        public WriteEelibRequest(string device, int id, string chipName, int groupNumber, int itemNumber, string itemDataType, object value, int? length) : base("write", device, id)
        {
            type = "eelib";
            chip = chipName;
            group = groupNumber;
            item = itemNumber;
            // acl is set to 3 for every eelib write, and the constructor gives callers no way to
            // choose it.
            acl = 3;
            itemType = itemDataType;
            // A null value is replaced with an empty string, so data is not null right after
            // construction.
            data = value ?? "";

            // len stays null when no length is given.
            if (length.HasValue)
            {
                len = length;
            }

        }
    }

    internal class WriteEepromRequest : CommandRequestBase
    {

        public string type { get; set; }

        public string chip { get; set; }

        public uint addr { get; set; }

        public string data { get; set; }

        /// <summary>
        /// The payload here is a string, whereas the EEPROM read takes a byte count.
        /// </summary>
        public WriteEepromRequest(string device, int id, string chipName, uint memoryAddress, string value) : base("write", device, id)
        {
            type = "eeprom";
            chip = chipName;
            addr = memoryAddress;
            data = value;
        }
    }

    internal class WriteSdoRequest : CommandRequestBase
    {

        public string type { get; set; }

        public uint koNo { get; set; }

        public uint val { get; set; }

        /// <summary>
        /// Sends val for the object number stored as koNo, with type set to "sdo".
        /// </summary>
        public WriteSdoRequest(string device, int id, uint memoryAddress, uint value) : base("write", device, id)
        {
            type = "sdo";
            koNo = memoryAddress;
            val = value;
        }
    }

}
