/*
 * Checks the form without a camera attached. The checks cover the trace file written at start, the
 * PC address taken from a local interface, the COM port list and the progress bar's range. They
 * also cover the logo's tooltip, the console toggle on the logo, the browsed file's name and size,
 * and when Update Camera is enabled. The last checks are the warning for a missing camera address
 * and the help file beside the program.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using NUnit.Framework;

namespace CameraUpdater.Tests
{
    [TestFixture, Apartment(System.Threading.ApartmentState.STA)]
    public class WindowTests
    {
        [Test]
        public void Start()
        {
            DateTime started = DateTime.Now;
            using (Driver driver = new Driver())
            {
                // The trace file is named after the second in which the form was made.
                String[] traces = Enumerable.Range(0, (int)(DateTime.Now - started).TotalSeconds + 1)
                    .Select(s => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "cameraUpdateTrace_" + started.AddSeconds(s).ToString("yyyy-MM-ddThh_mm_ss") + ".welmefen"))
                    .Where(File.Exists).ToArray();
                Assert.That(traces.Select(File.ReadAllText), Has.Some.Contain("Camera Updater starting up..."));

                IPAddress pcIP = IPAddress.Parse(driver.Get<Control>("pcIPaddress").Text);
                Assert.That(pcIP.AddressFamily, Is.EqualTo(AddressFamily.InterNetwork));
                // The shown address must be one of this machine's own unicast addresses.
                Assert.That(NetworkInterface.GetAllNetworkInterfaces().SelectMany(n => n.GetIPProperties().UnicastAddresses).Select(a => a.Address), Contains.Item(pcIP));

                // The combo box must list exactly the ports that SerialPort reports, in the same
                // order.
                Assert.That(driver.Get<ComboBox>("com_port_combobox").Items.Cast<String>(), Is.EqualTo(System.IO.Ports.SerialPort.GetPortNames()));
                ProgressBar progress = driver.Get<ProgressBar>("progressBar1");
                // The bar must start at its minimum, 1, with a maximum of 35.
                Assert.That(new[] { progress.Minimum, progress.Maximum, progress.Value }, Is.EqualTo(new[] { 1, 35, 1 }));
                Assert.That(logoToolTip(driver.Get<PictureBox>("velvavio_logo")), Is.EqualTo("v0.0.0.0"));
            }
        }

        // The constructor keeps its ToolTip nowhere but in the handlers it hooks on the logo.
        static String logoToolTip(Control logo)
        {
            // The handlers attached to a control live in its private Events list, which is a chain
            // of entries linked through _next. Each entry's _handler may combine several
            // delegates. The first delegate whose target is a ToolTip supplies the logo's text. If
            // no such delegate is found, the result is null.
            EventHandlerList events = (EventHandlerList)typeof(Component).GetProperty("Events", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(logo);
            Object entry = typeof(EventHandlerList).GetField("_head", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(events);
            while (entry != null)
            {
                Delegate handler = (Delegate)entry.GetType().GetField("_handler", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(entry);
                ToolTip tip = handler == null ? null : handler.GetInvocationList().Select(d => d.Target).OfType<ToolTip>().FirstOrDefault();
                if (tip != null)
                {
                    return tip.GetToolTip(logo);
                }
                entry = entry.GetType().GetField("_next", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(entry);
            }
            return null;
        }

        [Test]
        public void Console()
        {
            using (Driver driver = new Driver())
            {
                // Only the first form of a process starts with the console shown: the constructor
                // of any later one toggles the console that is already there.
                Boolean shown = driver.Get<Boolean>("consoleShown");
                driver.Click("velvavio_logo");
                // Each click on the logo flips consoleShown, so two clicks bring it back to where
                // it began.
                Assert.That(driver.Get<Boolean>("consoleShown"), Is.EqualTo(!shown));
                driver.Click("velvavio_logo");
                Assert.That(driver.Get<Boolean>("consoleShown"), Is.EqualTo(shown));
            }
        }

        [Test]
        public void Browse()
        {
            String package = Path.Combine(TestContext.CurrentContext.WorkDirectory, "browse.jalnevex");
            // The file holds 2,500,000 zero bytes; only its name and its size shown as "2 MB" are
            // checked.
            File.WriteAllBytes(package, new byte[2500000]);
            using (Driver driver = new Driver())
            {
                driver.Set(null, null, package, null);
                Assert.That(driver.Get<Label>("updateFileName").Text, Is.EqualTo("browse.jalnevex"));
                Assert.That(driver.Get<Label>("software_package_size").Text, Is.EqualTo("2 MB"));
            }
        }

        [Test]
        public void Settings()
        {
            String package = Path.Combine(TestContext.CurrentContext.WorkDirectory, "settings.jalnevex");
            File.WriteAllBytes(package, new byte[10]);
            // First() throws when the machine has no serial port, so this test needs at least one.
            String port = System.IO.Ports.SerialPort.GetPortNames().First();
            // The address box is cleared first: its starting text "..." counts as set.
            using (Driver driver = new Driver())
            {
                driver.Set(null, null, null, "");
                driver.Set(port, "115200", package, null);
                // With port, baud rate and package set but the address empty, the button must stay
                // disabled until an address is typed.
                Assert.That(driver.Get<Button>("update_camera_button").Enabled, Is.False);
                driver.Set(null, null, null, "10.0.0.5");
                Assert.That(driver.Get<Button>("update_camera_button").Enabled, Is.True);
            }
            using (Driver driver = new Driver())
            {
                driver.Set(port, "115200", null, "10.0.0.5");
                // A new form with no package chosen keeps the button disabled even with every
                // other field set.
                Assert.That(driver.Get<Button>("update_camera_button").Enabled, Is.False);
            }
        }

        [Test]
        public void InvalidCameraIPWarnsAndOpensNoPort()
        {
            String package = Path.Combine(TestContext.CurrentContext.WorkDirectory, "settings.jalnevex");
            File.WriteAllBytes(package, new byte[10]);
            using (Driver driver = new Driver())
            {
                // The address is never set, so its box keeps its starting text. The port object is
                // kept so it can be compared after the click.
                Object portBefore = driver.Get<Object>("globalSP");
                driver.Set(System.IO.Ports.SerialPort.GetPortNames().First(), "115200", package, null);
                driver.Click("update_camera_button");
                driver.Pump(() => driver.Boxes.Count > 0, 5);
                Assert.That(driver.Boxes, Is.EqualTo(new[] { "Warning: Invalid Camera IP address!" }));
                // globalSP must still be the same object after the warning, so the form set up no
                // new port. The port box must also stay enabled.
                Assert.That(driver.Get<Object>("globalSP"), Is.SameAs(portBefore));
                Assert.That(driver.Get<ComboBox>("com_port_combobox").Enabled, Is.True);
            }
        }

        [Test]
        public void Help()
        {
            // README.html must be copied next to the built assembly.
            String codeBase = new Uri(typeof(main_screen).Assembly.CodeBase).LocalPath;
            Assert.That(File.Exists(Path.Combine(Path.GetDirectoryName(codeBase), "README.html")), Is.True);
        }
    }
}
