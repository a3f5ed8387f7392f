/*
 * Sends MIDI System Exclusive messages to one winmm output device, one message at a time and
 * synchronously. A caller picks a device with SetDeviceNo and then calls Open. The handle is kept
 * in a static field, so IsOpen and Close report on and end that one port. SendLongMsg copies the
 * bytes into unmanaged memory, prepares a header and queues it. It then polls the header's done
 * flag before freeing everything, so each call returns only after winmm has finished with the
 * buffer.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace EP411_Updater
{
    /// <summary>
    /// The MIDI output port, over winmm.dll.
    /// </summary>
    public static class MIDIOut
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        struct MIDIOUTCAPS
        {
            public ushort wMid;
            public ushort wPid;
            public uint vDriverVersion;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szPname;
            public ushort wTechnology;
            public ushort wVoices;
            public ushort wNotes;
            public ushort wChannelMask;
            public uint dwSupport;
        }

        [DllImport("winmm.dll")]
        static extern uint midiOutGetNumDevs();
        [DllImport("winmm.dll", CharSet = CharSet.Ansi)]
        static extern uint midiOutGetDevCapsA(UIntPtr uDeviceID, out MIDIOUTCAPS pmoc, uint cbmoc);
        [DllImport("winmm.dll")]
        static extern uint midiOutOpen(out IntPtr phmo, uint uDeviceID, IntPtr dwCallback, IntPtr dwInstance, uint fdwOpen);
        [DllImport("winmm.dll")]
        static extern uint midiOutPrepareHeader(IntPtr hmo, IntPtr pmh, uint cbmh);
        [DllImport("winmm.dll")]
        static extern uint midiOutUnprepareHeader(IntPtr hmo, IntPtr pmh, uint cbmh);
        [DllImport("winmm.dll")]
        static extern uint midiOutLongMsg(IntPtr hmo, IntPtr pmh, uint cbmh);
        [DllImport("winmm.dll")]
        static extern uint midiOutClose(IntPtr hmo);

        /// <summary>
        /// Bit that winmm sets in MIDIHDR.dwFlags once it has finished with a buffer.
        /// </summary>
        private const uint MHDR_DONE = 0x00000001;
        private static readonly uint HDR_SIZE = (uint)Marshal.SizeOf(typeof(MIDIHDR));

        private static IntPtr mHandle = IntPtr.Zero;
        private static int mDeviceNo;

        public static int GetNumDevs()
        {
            return (int)midiOutGetNumDevs();
        }

        public static string GetDevName(int deviceNo)
        {
            MIDIOUTCAPS caps;
            midiOutGetDevCapsA((UIntPtr)deviceNo, out caps, (uint)Marshal.SizeOf(typeof(MIDIOUTCAPS)));
            return caps.szPname ?? "";
        }

        public static void SetDeviceNo(int deviceNo)
        {
            mDeviceNo = deviceNo;
        }

        /// <summary>
        /// Opens the port. Returns winmm's result, 0 on success.
        /// </summary>
        public static int Open()
        {
            IntPtr handle;
            // No callback is given (fdwOpen 0), so SendLongMsg can only learn of completion by
            // polling MHDR_DONE.
            uint ret = midiOutOpen(out handle, (uint)mDeviceNo, IntPtr.Zero, IntPtr.Zero, 0);
            if (ret == 0)
            {
                // mHandle stays IntPtr.Zero when opening fails, which makes IsOpen return false
                // and Close do nothing.
                mHandle = handle;
            }
            return (int)ret;
        }

        public static bool IsOpen()
        {
            return mHandle != IntPtr.Zero;
        }

        public static void Close()
        {
            if (mHandle == IntPtr.Zero)
            {
                return;
            }
            midiOutClose(mHandle);
            mHandle = IntPtr.Zero;
        }

        /// <summary>
        /// Sends one SysEx message and returns once winmm has sent it.
        /// </summary>
        public static void SendLongMsg(byte[] msg)
        {
            // dwBytesRecorded is set along with dwBufferLength; a 10-byte message gives a 10-byte
            // buffer with both fields equal to 10.
            MIDIHDR hdr = new MIDIHDR { lpData = Marshal.AllocHGlobal(msg.Length), dwBufferLength = (uint)msg.Length, dwBytesRecorded = (uint)msg.Length, dwReserved = new IntPtr[8] };
            Marshal.Copy(msg, 0, hdr.lpData, msg.Length);
            IntPtr pHdr = Marshal.AllocHGlobal((int)HDR_SIZE);
            Marshal.StructureToPtr(hdr, pHdr, false);
            midiOutPrepareHeader(mHandle, pHdr, HDR_SIZE);
            if (midiOutLongMsg(mHandle, pHdr, HDR_SIZE) == 0)
            {
                // winmm writes dwFlags into the unmanaged header and not into the local copy hdr,
                // so the header is read again on each pass; polling happens only when
                // midiOutLongMsg accepted the buffer.
                while ((((MIDIHDR)Marshal.PtrToStructure(pHdr, typeof(MIDIHDR))).dwFlags & MHDR_DONE) == 0)
                {
                    Thread.Sleep(1);
                }
            }
            // Unprepare and free run whether or not the send was accepted; the data pointer is
            // taken from the local copy, which still holds the address allocated above.
            midiOutUnprepareHeader(mHandle, pHdr, HDR_SIZE);
            Marshal.FreeHGlobal(hdr.lpData);
            Marshal.FreeHGlobal(pHdr);
        }
    }
}
