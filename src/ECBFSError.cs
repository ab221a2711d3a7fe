namespace CallbackFS
{
    using System;
    using System.Runtime.InteropServices;

    [Serializable()]
    public class ECBFSError : System.ComponentModel.Win32Exception, IDisposable
    {

        /// <summary>
        /// Creates a new instance of the error class.
        /// </summary>
        /// <param name="Message">Error message received from the component</param>
        /// <param name="ErrorCode">Error code received from the component</param>
        /// <remarks>This class is used internally.</remarks>
        public ECBFSError(string Message, uint ErrorCode) : base((int)ErrorCode, Message)
        {
            // Values above int.MaxValue wrap to negative numbers, so ErrorCode and NativeErrorCode
            // can be negative.
            mErrorCode = (int)ErrorCode;
            // A zero code becomes -1 here, while the base NativeErrorCode stays 0, so the two
            // properties disagree for zero.
            if (ErrorCode == 0) {
                mErrorCode = -1;
            }
        }

        /// <summary>
        /// Only the message-only constructor keeps this default; it matches the code passed to the
        /// base there.
        /// </summary>
        private int mErrorCode = 1359;

        /// <summary>
        /// Creates a new instance of the error class with the specified error message.
        /// </summary>
        /// <param name="Message">Error message received from the component</param>
        /// <remarks>This class is used internally.</remarks>
        public ECBFSError(string Message) : base(1359, Message)
        {
        }

        /// <summary>
        /// Creates a new instance of the error class for a code, with the message for that code.
        /// </summary>
        /// <param name="ErrorCode">Error code received from the component</param>
        public ECBFSError(UInt32 ErrorCode) : this(GetMessageFromErrorCode(ErrorCode), ErrorCode)
        {
        }

        /// <summary>
        /// Reserved
        /// </summary>
        private void Reserved()
        {
        }

        /// <summary>
        /// Always returns the value of Message property.
        /// </summary>
        public override String ToString()
        {
            // Only the message is returned, without the type name or stack trace.
            return Message;
        }

        /// <summary>
        /// Decodes the exception and obtains the value of the error code.
        /// </summary>
        /// <returns>Error code </returns>
        public int DecodeException()
        {
            return mErrorCode;
        }

        /// <summary>
        /// Gets the error code for this exception.
        /// </summary>
        /// <returns>Error code received from the component</returns>
        public override int ErrorCode
        {
            get
            {
                // This returns the stored field, not the base NativeErrorCode, so it includes the
                // zero-to--1 mapping.
                return mErrorCode;
            }
        }

        static string errInvalidKey = "Not valid license key";
        static string errExpired = "Your license key is expired";
        static string errProductID = "License key is used with not proper product";
        static string errInvalidData = "License key missing some information";

        /// <summary>
        /// The four licence codes get fixed texts; any other code uses the system message for that
        /// Win32 code.
        /// </summary>
        private static string GetMessageFromErrorCode(UInt32 ErrorCode)
        {
            switch (ErrorCode) {
                case 7055: return errInvalidKey;
                case 7056: return errExpired;
                case 7049: return errProductID;
                case 7002: return errInvalidData;
					 default: return new System.ComponentModel.Win32Exception((int)ErrorCode).Message;
            }
        }

        /// <summary>
        /// Releases the resources used by the object.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            // The finalizer is skipped because the object has already been disposed.
            GC.SuppressFinalize(this);
        }
    }
}
