/*
 * Base for PPMS access: SendCommand returns status 0 with an empty reply and error, and
 * ReadChannel yields 0 and reports success.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace OpticalMFP.Hardware
{
    public class PpmsBase
    {
        public virtual int SendCommand(string command, out string reply, out string error)
        {
            reply = "";
            error = "";
            return 0;
        }

        public virtual bool ReadChannel(int channel, out Double value)
        {
            value = 0;
            return true;
        }
    }
}
