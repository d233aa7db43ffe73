// Stand-in for the DataReceived raiser of the serial line, Mono builds only: Mono's SerialPort
// never raises DataReceived. This subclass is found before System.IO.Ports.SerialPort by every
// use in main_screen.cs, and raises the event from a background thread while the port is open.
using System;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using System.Threading;

namespace CameraUpdater
{
    public class SerialPort : System.IO.Ports.SerialPort
    {
        public SerialPort(String portName) : base(portName)
        {
        }

        public new event SerialDataReceivedEventHandler DataReceived;

        public new void Open()
        {
            base.Open();
            Thread raiser = new Thread(raiseDataReceived);
            raiser.IsBackground = true;
            raiser.Start();
        }

        private void raiseDataReceived()
        {
            SerialDataReceivedEventArgs args = (SerialDataReceivedEventArgs)Activator.CreateInstance(typeof(SerialDataReceivedEventArgs),
                BindingFlags.Instance | BindingFlags.NonPublic, null, new Object[] { SerialData.Chars }, null);
            try
            {
                while (IsOpen)
                {
                    if (BytesToRead > 0 && DataReceived != null)
                    {
                        DataReceived(this, args);
                    }
                    else
                    {
                        Thread.Sleep(10);
                    }
                }
            }
            catch (InvalidOperationException)
            {
                // The port was closed or disposed while this thread was reading it.
            }
            catch (IOException)
            {
                // The same, seen by the stream underneath.
            }
        }
    }
}
