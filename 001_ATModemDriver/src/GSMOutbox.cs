/*
 * Bit flags for the state of an outgoing SMS; each value is one bit, so states can combine.
 */
using System;

namespace AT_ModemDriver
{
    [Flags]
    enum GSMOutbox : int
    {
        GSMOUTBOX_UNSENT	    = (1 << 0),
        GSMOUTBOX_WFRACK        = (1 << 1),
        GSMOUTBOX_FIRSTMSG	    = (1 << 2),
        GSMOUTBOX_ACK           = (1 << 3),
        GSMOUTBOX_SENT         = (1 << 4)
    };    
}
