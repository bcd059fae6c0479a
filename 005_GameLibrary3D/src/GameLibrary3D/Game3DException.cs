using System;
using Microsoft.DirectX.Direct3D;

namespace GameLibrary3D {
    /// <summary>
    /// Custom Exceptions to explain strange cases, this class demonstrates 
    /// a contructor for adding DirectXException details to our own exceptions.
    /// </summary>
    public class Game3DException : Exception {
        // Used when an GraphicsException is being wrapped
        public Game3DException(string message, GraphicsException ex) :
            base(message + ": " + ex.Message + ": " + ex.ErrorString + "(" + ex.ErrorCode + ")", ex) { }

        // Used when another type of exception is being wrapper
        public Game3DException(string message, Exception ex) :
            base(message + ": " + ex.Message, ex) { }
    }
}
