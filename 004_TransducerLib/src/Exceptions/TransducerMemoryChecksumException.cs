using System;
using System.Collections.Generic;
using TransducerLib.Models;

namespace TransducerLib.Exceptions
{
    /// <summary>
    /// This Exception is thrown when one of the CRCs or checksum on the transducer memory is not valid
    /// </summary>
    public class TransducerMemoryChecksumException : Exception
    {
        /// <summary>
        /// Null unless a caller passed the fields it managed to read before the CRC failure.
        /// </summary>
        public Dictionary<int, ToolMemoryField> RecoveredData { get; set; }
        /// <summary>
        /// The data parameter is optional, so checks that have nothing to recover leave it out.
        /// </summary>
        public TransducerMemoryChecksumException(string message, Dictionary<int,ToolMemoryField> data = null) : base(message) { RecoveredData = data; }
    }
}
