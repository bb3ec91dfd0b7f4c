/*
 * Sends text commands to GPIB device 15 through PpmsComm.dll and parses channel readings from the
 * replies. SendCommand supplies 2000-character reply and error buffers and a 10-second timeout,
 * and folds the call status and the error code into one result. ReadChannel builds a GETDAT? query
 * from the channel number, sends it through SendCommand, and parses the third comma-separated
 * field of the reply.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;

namespace OpticalMFP.Hardware
{
    public class PpmsReal : PpmsBase
    {
         [DllImport("PpmsComm.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GpibSend(
            [In] Int32 device,
            [In, MarshalAs(UnmanagedType.LPStr)] string command,
            [In] Int32 commandLength,
            [In, Out, MarshalAs(UnmanagedType.LPStr)] System.Text.StringBuilder reply,
            [In] Int32 replyLength,
            [In, Out] ref Int32 bytesRead,
            [In, Out] ref Int32 error,
            [In, Out, MarshalAs(UnmanagedType.LPStr)] System.Text.StringBuilder errorString,
            [In] Int32 errorLength,
            [In] Int32 swapBytes,
            [In] UInt32 timeoutMs
            );

        public override int SendCommand(string command, out string reply, out string error)
        {
            Int32 status = -1;
            Int32 bytesRead = 0;
            Int32 errorInt = 0;
            StringBuilder replyLocal = new StringBuilder(2000);
            StringBuilder errorStringLocal = new StringBuilder(2000);

            // Passes each builder's capacity as its buffer length, swapBytes as 0 and a timeout of
            // 10000 ms.
            status = GpibSend(15, command, command.Length, replyLocal, replyLocal.Capacity, ref bytesRead, ref errorInt, errorStringLocal, errorStringLocal.Capacity, 0, 10000);
            reply = replyLocal.ToString();
            // Cuts the reply to the byte count the call reported when that is shorter; a count of
            // 0 keeps the whole string.
            if ((bytesRead > 0) && (bytesRead < reply.Length)) reply = reply.Remove(bytesRead);
            error = errorStringLocal.ToString();
            // A nonzero call status is returned as it is; otherwise the error code written by the
            // call becomes the result, so 0 means both succeeded.
            if (status == 0) status = errorInt;
            return status;
        }
          
        public override bool ReadChannel(int channel, out Double value)
        {
            int status = -1;
            string command;
            string reply;
            string error;

            value = -1;
            // Channel n is sent as the bit mask 2^n; for example, channel 3 gives GETDAT? 8;
            command = "GETDAT? " + String.Format("{0:D1}", (int)Math.Pow(2, channel)) + ";";
            status = SendCommand(command, out reply, out error);
            // The trailing semicolon is removed before splitting on commas. With fewer than three
            // fields value stays at -1, and an unparseable third field sets it to 0 through
            // TryParse.
            reply = reply.TrimEnd(';');
            string[] replyArray = reply.Split(',');
            if (replyArray.Length >= 3)
            {
                Double.TryParse(replyArray[2], out value);
            }
            // Success depends only on the command status, not on whether a value was parsed.
            return (status == 0);
        }
    }
}
