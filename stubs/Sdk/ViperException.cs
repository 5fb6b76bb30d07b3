// Stand-in for the programmer SDK's exception type (ViperExceptions), which can't be had.
using System;
using AlgoFoundation;

namespace ViperExceptions
{
    public class ViperException : Exception
    {
        public ViperException(ErrorCodes errorCode, string message)
            : base(message)
        {
            ErrorCode = errorCode;
        }

        public ErrorCodes ErrorCode { get; }
    }
}
