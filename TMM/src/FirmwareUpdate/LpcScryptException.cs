/*
 * Message-only exception thrown for USB and protocol failures during firmware update.
 */
using System;

namespace TMM.FirmwareUpdate
{
    class LpcScryptException : Exception
    {
        public LpcScryptException(String message) : base(message) { }
    }
}
