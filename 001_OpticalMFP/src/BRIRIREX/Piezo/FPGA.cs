using System;
using System.Linq;
using System.Text;
using System.Threading;

namespace BRIRIREX.Piezo
{
	/// <summary>
	/// Channel use: 0 register address, 1 register data, 2 read address, 3 read data, 4 waveform
	/// FIFO.
	/// </summary>
	public class FPGA : IDisposable
	{
        public bool Connected
        {
            get
            {
                if (_context == System.IntPtr.Zero) return false;
                return true;
            }
        }

		private IntPtr _context = IntPtr.Zero;

		public FPGA ()
		{
			// initialises FGPALink
			FPGALink.FLStatus status = FPGALink.flInitialise(0, System.IntPtr.Zero);
			if (status != FPGALink.FLStatus.FL_SUCCESS)
			{
				// flInitialise() failed
				throw new FPGAException("Failed to initialize FPGALink");
			}
		}

        #region IDisposable
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool _disposed = false;
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                Close();
            }

            _disposed = true;
        }
        #endregion

        #region Device identification

        // define the VIDs and PIDs of the specific FLIMAGE firmware we intend to flash into the FX2
        /// <summary>
        /// IDs are hex "VID:PID" or "VID:PID:DID". Example: 0x4B4, 0x8613 becomes "04B4:8613".
        /// </summary>
        private string _linkID = "1D50:602B";
        private string _fx2ID = "04B4:8613";

        public void SetFx2ID(ushort vid, ushort pid)
        {
            _fx2ID = String.Format("{0:X4}:{1:X4}", vid, pid);
        }

        public void SetFx2ID(ushort vid, ushort pid, ushort did)
        {
            _fx2ID = String.Format("{0:X4}:{1:X4}:{2:X4}", vid, pid, did);
        }

        public void SetLinkID(ushort vid, ushort pid)
        {
            _linkID = String.Format("{0:X4}:{1:X4}", vid, pid);
        }

        public void SetLinkID(ushort vid, ushort pid, ushort did)
        {
            _linkID = String.Format("{0:X4}:{1:X4}:{2:X4}", vid, pid, did);
        }
        #endregion

        public bool Fx2Available
        {
            get { return IsDeviceAvailable(_fx2ID); }
        }

        public bool LinkAvailable
        {
            get { return IsDeviceAvailable(_linkID); }
        }

        // opens connection to the FPGA
        public void Connect(string path)
        {
            // a handle left open by an earlier attempt is closed first
            Close();
            // opens the device if possible
			if (FPGALink.flOpen(_linkID, ref _context, System.IntPtr.Zero) != FPGALink.FLStatus.FL_SUCCESS)
            {//device not found
                if (!IsDeviceAvailable(_fx2ID))
                {
                    throw new FPGAException("FX2 device not attached");
                }

                // downloads the standard FPGALink firmware to the FX2 microcontroller
				if (FPGALink.flLoadStandardFirmware(_fx2ID, _linkID, System.IntPtr.Zero) != FPGALink.FLStatus.FL_SUCCESS)
                {
                    throw new FPGAException("Failed to load standard firmware");
                }

                // wait till the SDK has finished downloading and the microcontroller has ReNumerated
                int delay = 150;
                while (!IsDeviceAvailable(_linkID)) 
                { 
                    delay--;
                    if (delay == 0)
                    {
                        throw new FPGAException("Timeout while waiting to connect with FPGALink");
                    }
                    Thread.Sleep(10);
                }

                // try to open the device again (after ReNumeration)
                if (FPGALink.flOpen(_linkID, ref _context, System.IntPtr.Zero) != FPGALink.FLStatus.FL_SUCCESS)
                {
                    throw new FPGAException("Failed to connect with FPGALink");
                }
            }

            // program the FPGA with the (uploaded) configuration bit file
            if (FPGALink.flProgram(_context, "J:A7A0A3A1", path, System.IntPtr.Zero) != FPGALink.FLStatus.FL_SUCCESS)
            {
                throw new FPGAException("Failed to program FPGA");
            }

            // set the endpoints we wish to communicate
            if (FPGALink.flSelectConduit(_context, 1, System.IntPtr.Zero) != FPGALink.FLStatus.FL_SUCCESS)
            {
                throw new FPGAException("Failed to select conduit");
            }
        }

        // closes the FPGA device if its open
        public void Close()
        {
            if (_context != System.IntPtr.Zero)
            {
                FPGALink.flClose(_context);
                // Zeroing the handle makes Close repeatable and Connected false.
                _context = System.IntPtr.Zero;
            }
        }

        private bool IsDeviceAvailable(string vp)
        {
            byte available = 0;
            // A failed query counts as unavailable rather than throwing.
            if (FPGALink.flIsDeviceAvailable(vp, ref available, IntPtr.Zero) != FPGALink.FLStatus.FL_SUCCESS)
            {
                return false;
            }
            return ((available > 0) ? true : false);
        }

        // writes register content bytes to the device
        private void WriteRegister(byte address, byte[] data)
        {
            // The data goes first and the address byte last, on a separate channel.
            if (FPGALink.flWriteChannel(_context, 1, (UIntPtr)data.Length, data, System.IntPtr.Zero) != FPGALink.FLStatus.FL_SUCCESS)
            {
                throw new FPGAException("Failed to write register. flWriteChannel()");
            }
            if (FPGALink.flWriteChannel(_context, 0, (UIntPtr)1, new byte[] {address}, System.IntPtr.Zero) != FPGALink.FLStatus.FL_SUCCESS)
            {
                throw new FPGAException("Failed to write register. flWriteChannel()");
            }
        }

        // writes a 64 bit register to the device
        public void WriteRegister(byte address, ulong value)
        {
            // BitConverter uses machine byte order. Byte arguments are widened, so eight bytes are
            // always sent.
            WriteRegister(address, BitConverter.GetBytes(value));
        }
		
        // reads a specified number of bytes from a particular register
        private byte[] ReadRegister(byte address, int nbytes)
        {
            if (FPGALink.flWriteChannel(_context, 2, (UIntPtr)1, new byte[] { address }, IntPtr.Zero) != FPGALink.FLStatus.FL_SUCCESS)
            {
                throw new FPGAException("Failed to read register. flWriteChannel()");
            }

            byte[] data = new byte[nbytes];
            if (FPGALink.flReadChannel(_context, 3, (UIntPtr)nbytes, data, IntPtr.Zero) != FPGALink.FLStatus.FL_SUCCESS)
            {
                throw new FPGAException("Failed to read register. flReadChannel()");
            }
            return data;
        }

        // read a 64 bit register value
        public ulong ReadRegister(byte address)
        {
            // Always reads eight bytes. Callers compare the whole 64-bit value.
            return BitConverter.ToUInt64(ReadRegister(address, 8),0);
        }

        public void WriteFIFO(byte[] data)
        {
            if (FPGALink.flWriteChannel(_context, 4, (UIntPtr)data.Length, data, IntPtr.Zero) != FPGALink.FLStatus.FL_SUCCESS)
            {
                throw new FPGAException("Failed to write FIFO. flWriteChannel()");
            }
        }
	}

	public class FPGAException : Exception
	{
		public FPGAException()
			: base()
		{
		}

		public FPGAException(string message)
			: base(message)
		{
		}

		public FPGAException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
    }
}
