/*
 * Carries the ResponseState text, which DeviceResponseChecker sets to "No Response".
 */
using System;

namespace Selmedex
{
    public class DeviceResponseEventArgs : EventArgs
    {
        public string ResponseState { get; set; }
    }
}
