/*
 * Carries the ConnectionState text, which USBConnectionChecker sets to "Disconnected".
 */
using System;

namespace Selmedex
{
    public class USBConnectionEventArgs : EventArgs
    {
        public string ConnectionState { get; set; }
    }
}
