/*
 * Bit flags for driver errors. Each nonzero code is its own power of two, so several can be
 * reported together: NORESPONSE | NOSIM is 18, and NONE is 0.
 */
using System;

namespace AT_ModemDriver
{
    /// <summary>
    /// Fehler
    /// </summary>
    [Flags]
    public enum ATErrorCode : uint
    {
        AT_ERRCODE_NONE        = 0,
        AT_ERRCODE_DATACORRUPT = 1,
        AT_ERRCODE_NORESPONSE  = 2,
        AT_ERRCODE_PINLOST     = 4,
        AT_ERRCODE_VIOLOST     = 8,
        AT_ERRCODE_NOSIM       = 16,
        AT_ERRCODE_CMUX        = 32,
        AT_ERRCODE_PINERROR    = 64,
        AT_ERRCODE_NETLOCK     = 128
    }
}
