// Part of the pod stand-in: a pseudo-terminal (Linux). The app opens its slave side as a serial port; the stand-in reads
// and writes the master side. The stand-in keeps the slave open itself, so the master stays readable between the app's
// connections, and puts it in raw mode so that the bytes pass unchanged.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace PodStandIn
{
    public sealed class PseudoTerminal
    {
        private const int ReadWrite = 2;
        private const int NoControllingTerminal = 0x100;

        private readonly int master;

        public PseudoTerminal()
        {
            master = posix_openpt(ReadWrite | NoControllingTerminal);
            if (master < 0 || grantpt(master) != 0 || unlockpt(master) != 0)
            {
                throw new IOException("Could not open a pseudo-terminal (error " + Marshal.GetLastPInvokeError() + ").");
            }
            SlavePath = Marshal.PtrToStringAnsi(ptsname(master));

            int slave = open(SlavePath, ReadWrite | NoControllingTerminal);
            var settings = new byte[256];
            if (slave < 0 || tcgetattr(slave, settings) != 0)
            {
                throw new IOException("Could not open " + SlavePath + ".");
            }
            cfmakeraw(settings);
            tcsetattr(slave, 0, settings);
        }

        /// <summary>The serial port name for the app (PROGRAM_POD).</summary>
        public string SlavePath { get; }

        /// <summary>Blocks until the app writes; returns the number of bytes read.</summary>
        public int Read(byte[] buffer)
        {
            int count = (int)read(master, buffer, buffer.Length);
            if (count < 0)
            {
                throw new IOException("Reading the pseudo-terminal failed (error " + Marshal.GetLastPInvokeError() + ").");
            }
            return count;
        }

        public void Write(byte[] data)
        {
            write(master, data, data.Length);
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int posix_openpt(int flags);

        [DllImport("libc", SetLastError = true)]
        private static extern int grantpt(int fd);

        [DllImport("libc", SetLastError = true)]
        private static extern int unlockpt(int fd);

        [DllImport("libc")]
        private static extern IntPtr ptsname(int fd);

        [DllImport("libc", SetLastError = true)]
        private static extern int open(string path, int flags);

        [DllImport("libc")]
        private static extern int tcgetattr(int fd, byte[] termios);

        [DllImport("libc")]
        private static extern void cfmakeraw(byte[] termios);

        [DllImport("libc")]
        private static extern int tcsetattr(int fd, int when, byte[] termios);

        [DllImport("libc", SetLastError = true)]
        private static extern nint read(int fd, byte[] buffer, nint count);

        [DllImport("libc", SetLastError = true)]
        private static extern nint write(int fd, byte[] buffer, nint count);
    }
}
