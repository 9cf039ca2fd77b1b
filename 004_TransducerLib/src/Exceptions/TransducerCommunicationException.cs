/*
 * Message-only exception raised on NAK or unexpected transducer response bytes.
 */
using System;

namespace TransducerLib.Exceptions
{
    public class TransducerCommunicationException : Exception
    {
        public TransducerCommunicationException(string message) : base(message) { }
    }
}
