/*
 * Tests the form's serial handling over a pseudo-terminal. openpty creates a connected pair of
 * ends. The form opens the slave end by its device path as its COM port, and the test plays the
 * device on the master end. Two banner pieces written to the master must appear joined in the
 * form's serialLine and set startupDetected. A line the form's port writes must then be read back
 * from the master.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using NUnit.Framework;

namespace CameraUpdater.Tests
{
    [TestFixture, Apartment(System.Threading.ApartmentState.STA)]
    public class SerialTests
    {
        [DllImport("libc", SetLastError = true)] static extern int openpty(out int master, out int slave, IntPtr name, IntPtr termios, IntPtr size);
        [DllImport("libc")] static extern IntPtr ttyname(int fd);
        [DllImport("libc")] static extern int fcntl(int fd, int command, int flags);
        [DllImport("libc")] static extern IntPtr read(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc")] static extern IntPtr write(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc")] static extern int close(int fd);
        const int F_SETFL = 4, O_NONBLOCK = 0x800;

        [Test]
        public void Serial()
        {
            int master, slave;
            Assert.That(openpty(out master, out slave, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero), Is.EqualTo(0));
            // With the master made nonblocking, read returns at once when nothing is waiting, so
            // the read inside the Pump condition cannot stall the loop that runs the form's
            // messages.
            fcntl(master, F_SETFL, O_NONBLOCK);
            try
            {
                using (Driver driver = new Driver())
                {
                    // ttyname gives the slave end's device path, which is typed into the port box;
                    // the package and address are left null, so Set leaves them untouched.
                    driver.Set(Marshal.PtrToStringAnsi(ttyname(slave)), "115200", null, null);
                    // setupSerialPort is expected to open that path at 115200 and report true.
                    Assert.That(driver.Call("setupSerialPort"), Is.True);

                    String[] banner = { "\r\nU-Boot 2016.07 (zx3-starter)\r\n", "DRAM:  ECC disabled 1 GiB\r\n" };
                    foreach (String piece in banner)
                    {
                        write(master, Encoding.ASCII.GetBytes(piece), (IntPtr)piece.Length);
                        // Running messages for 0.3 s after each write lets the form handle the
                        // first piece before the second arrives. The check below then expects both
                        // pieces concatenated in serialLine.
                        driver.Pump(() => false, 0.3);
                    }
                    Assert.That(driver.Pump(() => driver.Get<String>("serialLine") == banner[0] + banner[1], 5), Is.True);
                    Assert.That(driver.Get<Boolean>("startupDetected"), Is.True);

                    driver.Get<System.IO.Ports.SerialPort>("globalSP").WriteLine("velvavio");
                    StringBuilder received = new StringBuilder();
                    byte[] buffer = new byte[256];
                    driver.Pump(() =>
                    {
                        // With no data waiting, the nonblocking read returns -1, which Math.Max
                        // turns into 0, so nothing is appended. The condition is polled until the
                        // whole line has arrived or 5 s pass.
                        long count = (long)read(master, buffer, (IntPtr)buffer.Length);
                        received.Append(Encoding.ASCII.GetString(buffer, 0, (int)Math.Max(count, 0)));
                        // SerialPort.WriteLine ends the text with its NewLine, which is "\n"
                        // unless changed, so exactly that is expected on the master.
                        return received.ToString() == "velvavio\n";
                    }, 5);
                    Assert.That(received.ToString(), Is.EqualTo("velvavio\n"));
                    driver.Call("resetProgress");
                }
            }
            finally
            {
                // Both ends are closed in finally, so a failed assertion still releases the
                // pseudo-terminal.
                close(slave);
                close(master);
            }
        }
    }
}
