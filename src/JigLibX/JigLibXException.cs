/*
 * Exception type for the physics library; the parameterless constructor supplies a fixed default
 * message.
 */
using System;

namespace JigLibX
{
    public class JigLibXException : Exception
    {
        public JigLibXException() : base("JigLibX Physic Library has thrown an Exception.") { }
        public JigLibXException(string message) : base(message) { }
        public JigLibXException(string message, Exception innerException) : base(message,innerException) { }
    }
}
