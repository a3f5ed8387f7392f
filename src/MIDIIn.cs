/*
 * Receives MIDI System Exclusive messages from one winmm input device and passes each one to a
 * single handler as a new byte array. A caller picks a device with SetDeviceNo, where indexes run
 * from 0 to GetNumDevs() - 1, and then calls Open. Open stores the handler, opens the device with
 * a function callback, queues four 1024-byte unmanaged buffers and starts input. winmm fills a
 * buffer and calls MidiInCallback, which copies the bytes, queues the same buffer again and then
 * raises the handler, so the four buffers keep circulating. Close resets the device, frees every
 * buffer and header, then closes the handle. The handle, buffers, handler and device number are
 * static, so only one input port is open at a time.
 */
using System;
using System.Runtime.InteropServices;

namespace EP411_Updater
{
    /// <summary>
    /// A SysEx message received on the MIDI input port.
    /// </summary>
    public class MidiInNativeEventArgs : EventArgs
    {
        /// <summary>
        /// Holds exactly the bytes winmm recorded for one message; the array is allocated anew for
        /// each message, so a handler may keep it.
        /// </summary>
        public byte[] ReceiveData;

        public MidiInNativeEventArgs(byte[] data)
        {
            ReceiveData = data;
        }
    }

    /// <summary>
    /// winmm's MIDIHDR, shared by the input and the output port.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    struct MIDIHDR
    {
        public IntPtr lpData;
        public uint dwBufferLength;
        public uint dwBytesRecorded;
        public IntPtr dwUser;
        public uint dwFlags;
        public IntPtr lpNext;
        public IntPtr reserved;
        public uint dwOffset;
        /// <summary>
        /// Field order and sizes must match the native header, because the struct is copied byte
        /// for byte into unmanaged memory with StructureToPtr; callers set this to a new 8-element
        /// array before marshalling.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public IntPtr[] dwReserved;
    }

    /// <summary>
    /// The MIDI input port, over winmm.dll. Received SysEx messages go to the handler given to Open.
    /// </summary>
    public static class MIDIIn
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        struct MIDIINCAPS
        {
            public ushort wMid;
            public ushort wPid;
            public uint vDriverVersion;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szPname;
            public uint dwSupport;
        }

        delegate void MidiInProc(IntPtr hMidiIn, uint wMsg, IntPtr dwInstance, IntPtr dwParam1, IntPtr dwParam2);

        [DllImport("winmm.dll")]
        static extern uint midiInGetNumDevs();
        [DllImport("winmm.dll", CharSet = CharSet.Ansi)]
        static extern uint midiInGetDevCapsA(UIntPtr uDeviceID, out MIDIINCAPS pmic, uint cbmic);
        [DllImport("winmm.dll")]
        static extern uint midiInOpen(out IntPtr phmi, uint uDeviceID, MidiInProc dwCallback, IntPtr dwInstance, uint fdwOpen);
        [DllImport("winmm.dll")]
        static extern uint midiInPrepareHeader(IntPtr hmi, IntPtr pmh, uint cbmh);
        [DllImport("winmm.dll")]
        static extern uint midiInUnprepareHeader(IntPtr hmi, IntPtr pmh, uint cbmh);
        [DllImport("winmm.dll")]
        static extern uint midiInAddBuffer(IntPtr hmi, IntPtr pmh, uint cbmh);
        [DllImport("winmm.dll")]
        static extern uint midiInStart(IntPtr hmi);
        [DllImport("winmm.dll")]
        static extern uint midiInReset(IntPtr hmi);
        [DllImport("winmm.dll")]
        static extern uint midiInClose(IntPtr hmi);

        private const uint CALLBACK_FUNCTION = 0x00030000;
        private const uint MIM_LONGDATA = 0x3C4;
        private const int BUFFER_SIZE = 1024;
        /// <summary>
        /// Marshalled size of MIDIHDR, passed as the header size to every winmm header call; it
        /// differs between 32-bit and 64-bit processes.
        /// </summary>
        private static readonly uint HDR_SIZE = (uint)Marshal.SizeOf(typeof(MIDIHDR));

        // Kept referenced for as long as winmm may call it.
        private static readonly MidiInProc mProc = MidiInCallback;
        /// <summary>
        /// Unmanaged addresses of the MIDIHDR blocks; the array length sets how many receive
        /// buffers are queued at once.
        /// </summary>
        private static IntPtr[] mHeaders = new IntPtr[4];
        private static IntPtr mHandle = IntPtr.Zero;
        private static int mDeviceNo;
        private static EventHandler<MidiInNativeEventArgs> mHandler;

        public static int GetNumDevs()
        {
            return (int)midiInGetNumDevs();
        }

        public static string GetDevName(int deviceNo)
        {
            MIDIINCAPS caps;
            midiInGetDevCapsA((UIntPtr)deviceNo, out caps, (uint)Marshal.SizeOf(typeof(MIDIINCAPS)));
            return caps.szPname ?? "";
        }

        public static void SetDeviceNo(int deviceNo)
        {
            mDeviceNo = deviceNo;
        }

        /// <summary>
        /// Opens the port, queues the receive buffers and starts input. Returns winmm's result, 0 on success.
        /// </summary>
        public static int Open(EventHandler<MidiInNativeEventArgs> handler)
        {
            IntPtr handle;
            mHandler = handler;
            // With CALLBACK_FUNCTION, winmm calls mProc on its own thread and not on the UI
            // thread, so the handler also runs on that thread.
            uint ret = midiInOpen(out handle, (uint)mDeviceNo, mProc, IntPtr.Zero, CALLBACK_FUNCTION);
            if (ret != 0)
            {
                return (int)ret;
            }
            // The handle is stored only after a successful open, so after a failed Open the field
            // stays IntPtr.Zero and Close returns at once.
            mHandle = handle;
            for (int i = 0; i < mHeaders.Length; i++)
            {
                // Each header owns its own BUFFER_SIZE block, and dwBufferLength tells winmm how
                // many bytes it may write there.
                MIDIHDR hdr = new MIDIHDR { lpData = Marshal.AllocHGlobal(BUFFER_SIZE), dwBufferLength = BUFFER_SIZE, dwReserved = new IntPtr[8] };
                mHeaders[i] = Marshal.AllocHGlobal((int)HDR_SIZE);
                // The header lives in unmanaged memory because winmm keeps its address and writes
                // dwBytesRecorded and dwFlags into it while the buffer is queued.
                Marshal.StructureToPtr(hdr, mHeaders[i], false);
                midiInPrepareHeader(handle, mHeaders[i], HDR_SIZE);
                midiInAddBuffer(handle, mHeaders[i], HDR_SIZE);
            }
            return (int)midiInStart(handle);
        }

        public static void Close()
        {
            if (mHandle == IntPtr.Zero)
            {
                return;
            }
            // midiInReset returns every queued buffer as done, so afterwards the headers can be
            // unprepared and freed.
            midiInReset(mHandle);
            foreach (IntPtr pHdr in mHeaders)
            {
                // The header is read back to recover the data pointer that Open allocated for it.
                MIDIHDR hdr = (MIDIHDR)Marshal.PtrToStructure(pHdr, typeof(MIDIHDR));
                midiInUnprepareHeader(mHandle, pHdr, HDR_SIZE);
                Marshal.FreeHGlobal(hdr.lpData);
                Marshal.FreeHGlobal(pHdr);
            }
            midiInClose(mHandle);
            mHandle = IntPtr.Zero;
        }

        private static void MidiInCallback(IntPtr hMidiIn, uint wMsg, IntPtr dwInstance, IntPtr dwParam1, IntPtr dwParam2)
        {
            if (wMsg != MIM_LONGDATA)
            {
                return;
            }
            // dwParam1 is the address of one of the headers in mHeaders; reading it gives the byte
            // count and the data pointer.
            MIDIHDR hdr = (MIDIHDR)Marshal.PtrToStructure(dwParam1, typeof(MIDIHDR));
            // A buffer handed back empty by midiInReset is not queued again.
            if (hdr.dwBytesRecorded == 0)
            {
                return;
            }
            byte[] data = new byte[hdr.dwBytesRecorded];
            Marshal.Copy(hdr.lpData, data, 0, data.Length);
            // The header is queued again before the handler is raised, so input keeps flowing
            // while the handler runs.
            midiInAddBuffer(hMidiIn, dwParam1, HDR_SIZE);
            // Sender is null, and the call runs on the winmm callback thread.
            mHandler(null, new MidiInNativeEventArgs(data));
        }
    }
}
