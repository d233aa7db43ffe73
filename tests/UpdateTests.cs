/*
 * Runs whole camera updates against camera.py, started with python3 on a pseudo-terminal before
 * each test and killed after it. Each test gets a fresh folder under the work directory, holding
 * the tftp directory, the port path and a scratch area with the camera's log. update() opens the
 * form, fills in the port, baud rate, package and an address, and presses Update Camera. It then
 * runs messages until the three background workers are idle. The tests then check the message
 * boxes shown, what the camera logged and that the form was put back to its idle state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Windows.Forms;
using NUnit.Framework;

namespace CameraUpdater.Tests
{
    /// <summary>
    /// Update Camera against the camera stand-in (stubs/camera.py) on a pseudo-terminal.
    /// </summary>
    [TestFixture, Apartment(System.Threading.ApartmentState.STA)]
    public class UpdateTests
    {
        /// <summary>
        /// All four paths are set in StartCamera: folder is named after the current test, and
        /// cameraLog is where the script is expected to write its log under scratch.
        /// </summary>
        String folder, tftp, port, cameraLog;
        /// <summary>The thread of each change of the button's text.</summary>
        readonly List<Int32> buttonThreads = new List<Int32>();
        Process camera;

        [SetUp]
        public void StartCamera()
        {
            folder = Path.Combine(TestContext.CurrentContext.WorkDirectory, TestContext.CurrentContext.Test.Name);
            if (Directory.Exists(folder))
            {
                // Files left by an earlier run of the same test are removed, so they cannot
                // satisfy this run's assertions.
                Directory.Delete(folder, true);
            }
            tftp = Directory.CreateDirectory(Path.Combine(folder, "tftp")).FullName;
            port = Path.Combine(folder, "ttyCAM");
            cameraLog = Path.Combine(folder, "scratch", "camera.log");
            // camera.py is looked for beside the test assembly; CodeBase is a file URI, so it is
            // turned into a local path first.
            String script = Path.Combine(Path.GetDirectoryName(new Uri(GetType().Assembly.CodeBase).LocalPath), "camera.py");
            // Each argument is quoted so paths with spaces stay whole. The order is script, port,
            // tftp folder, scratch folder.
            camera = Process.Start(new ProcessStartInfo("python3", String.Format("\"{0}\" \"{1}\" \"{2}\" \"{3}\"", script, port, tftp, Path.Combine(folder, "scratch"))) { UseShellExecute = false });
            Stopwatch watch = Stopwatch.StartNew();
            // Polls for up to 10 s until the script has made the port file; if it never appears,
            // nothing fails here and the run itself fails later.
            while (!File.Exists(port) && watch.Elapsed.TotalSeconds < 10)
            {
                System.Threading.Thread.Sleep(50);
            }
        }

        [TearDown]
        public void StopCamera()
        {
            // Waiting for the exit ensures the process is gone before the next test's SetUp
            // deletes and recreates the folder.
            camera.Kill();
            camera.WaitForExit();
        }

        /// <summary>Sets the fields, presses Update Camera and waits until the run is over.</summary>
        Driver update(String package, double seconds)
        {
            Driver driver = new Driver();
            String pcIP = driver.Get<Control>("pcIPaddress").Text;
            String[] parts = pcIP.Split('.');
            // The camera address keeps the PC's first three parts and sets the last one to 7, or
            // to 8 when the PC's is already 7, so the two always differ. For example, a.b.c.20
            // gives a.b.c.7, and a.b.c.7 gives a.b.c.8.
            parts[3] = parts[3] == "7" ? "8" : "7";
            driver.Set(port, "115200", package, String.Join(".", parts));
            buttonThreads.Clear();
            // The handler is attached before the click, and the list is cleared first, so only
            // this run's text changes are recorded.
            driver.Get<Button>("update_camera_button").TextChanged += (sender, e) => buttonThreads.Add(Thread.CurrentThread.ManagedThreadId);
            driver.Click("update_camera_button");
            String[] workers = { "extractSoftwareWorker", "captureUbootStartup", "flashCameraWorker" };
            // The run counts as over only when no worker is busy; seconds bounds the wait.
            Assert.That(driver.Pump(() => workers.All(w => !driver.Get<BackgroundWorker>(w).IsBusy), seconds), Is.True, "the run did not end");
            return driver;
        }

        /// <summary>
        /// Checks the idle state the form must return to after a run, whether it succeeds or fails.
        /// buttonThreads must also be non-empty, so the button's text must have changed at least
        /// once.
        /// </summary>
        void assertReset(Driver driver)
        {
            // The form's controls are changed only on the thread that made them.
            Assert.That(buttonThreads, Is.Not.Empty.And.All.EqualTo(Thread.CurrentThread.ManagedThreadId));
            Assert.That(driver.Get<Button>("update_camera_button").Text, Is.EqualTo("Update Camera"));
            Assert.That(driver.Get<Button>("update_camera_button").Enabled, Is.True);
            Assert.That(driver.Get<ComboBox>("com_port_combobox").Enabled, Is.True);
            Assert.That(driver.Get<ProgressBar>("progressBar1").Value, Is.EqualTo(1));
            Assert.That(driver.Get<System.IO.Ports.SerialPort>("globalSP").IsOpen, Is.False);
        }

        static String version(String file)
        {
            using (SHA1 sha = SHA1.Create())
            {
                // Takes the first eight lowercase hex digits of the file's SHA-1. For example, a
                // hash starting 3A-F0-12-9B gives "3af0129b".
                return BitConverter.ToString(sha.ComputeHash(File.ReadAllBytes(file))).Replace("-", "").ToLowerInvariant().Substring(0, 8);
            }
        }

        /// <summary>A package as the README describes it, made in the given folder.</summary>
        String makePackage(String where)
        {
            // The m12_install tree is packed with tar and then deleted, so the zip holds only the
            // archive beside the six image files.
            String content = Directory.CreateDirectory(Path.Combine(folder, "package")).FullName;
            Directory.CreateDirectory(Path.Combine(content, "m12_install", "install"));
            File.WriteAllText(Path.Combine(content, "m12_install", "install", "install_m12.sh"), "#!/bin/sh\n");
            File.WriteAllText(Path.Combine(content, "m12_install", "install", "use_default_db.sh"), "#!/bin/sh\n");
            Process tar = Process.Start(new ProcessStartInfo("tar", "-czf m12_install.tar.gz m12_install") { WorkingDirectory = content, UseShellExecute = false });
            tar.WaitForExit();
            Directory.Delete(Path.Combine(content, "m12_install"), true);
            // The fixed seed gives the same file contents on every run. boot.bin gets 65536 bytes
            // and the rest 4096 each, which the "4096 bytes" log lines below rely on.
            Random random = new Random(5);
            foreach (String name in new[] { "boot.bin", "system.dtb", "uImage", "ramdisk.gz", "rootfs.ubi", "rootfs.ubifs" })
            {
                byte[] data = new byte[name == "boot.bin" ? 65536 : 4096];
                random.NextBytes(data);
                File.WriteAllBytes(Path.Combine(content, name), data);
            }
            // The zip is written where the caller says: inside the tftp folder for Update, outside
            // it for TftpError.
            String package = Path.Combine(where, "camera.jalnevex");
            ZipFile.CreateFromDirectory(content, package);
            return package;
        }

        [Test]
        public void Update()
        {
            String package = makePackage(tftp);
            using (Driver driver = update(package, 900))
            {
                String content = Path.Combine(folder, "package");
                Assert.That(driver.Boxes, Has.Count.EqualTo(1));
                Assert.That(driver.Boxes[0], Does.StartWith("Upgrade Success: Camera was updated successfully!"));
                // The versions reported in the success box must equal the hashes of boot.bin and
                // the tar archive in the package.
                Assert.That(driver.Boxes[0], Does.Contain("FPGA Version:  " + version(Path.Combine(content, "boot.bin"))));
                Assert.That(driver.Boxes[0], Does.Contain("ELF Version:  " + version(Path.Combine(content, "m12_install.tar.gz"))));

                String log = File.ReadAllText(cameraLog);
                Assert.That(log, Does.Contain("sf: flashed boot image camera//boot.bin"));
                Assert.That(log, Does.Contain("ubi: wrote camera//uImage (4096 bytes) to volume kernel of nand-linux"));
                Assert.That(log, Does.Contain("ubi: wrote camera//system.dtb (4096 bytes) to volume dtb of nand-device-tree"));
                Assert.That(log, Does.Contain("ubiformat: wrote /tmp/rootfs.ubi to /dev/mtd2"));
                Assert.That(log, Does.Contain("ubiupdatevol: wrote /tmp/rootfs.ubifs to /dev/ubi0_0"));
                Assert.That(log, Does.Contain("installed M12 package m12_install.tar.gz"));
                String cameraIP = driver.Get<Control>("cameraIPaddress").Text;
                // subnet is the camera address up to and including its last dot. For example,
                // a.b.c.8 gives "a.b.c.", so the interfaces file must name network a.b.c.0 and
                // gateway a.b.c.254.
                String subnet = cameraIP.Substring(0, cameraIP.LastIndexOf('.') + 1);
                Assert.That(File.ReadAllText(Path.Combine(folder, "scratch", "fs", "etc", "network", "interfaces")), Does.Contain("network " + subnet + "0").And.Contain("gateway " + subnet + "254"));

                assertReset(driver);
                // The run must leave no camera folder behind in the tftp folder.
                Assert.That(Directory.Exists(Path.Combine(tftp, "camera")), Is.False);
            }
        }

        [Test]
        public void DecompressionError()
        {
            String package = Path.Combine(tftp, "broken.jalnevex");
            // Plain text in place of a zip makes the unpacking step fail.
            File.WriteAllText(package, "not a zip file");
            using (Driver driver = update(package, 60))
            {
                Assert.That(driver.Boxes, Has.Count.EqualTo(1));
                Assert.That(driver.Boxes[0], Does.StartWith("Decompression Error: An error occurred unpacking the update package!"));
                assertReset(driver);
                // No log line may contain " < ", so the failed unpack must end the run before the
                // camera logs any such line.
                Assert.That(File.ReadAllLines(cameraLog).Where(l => l.Contains(" < ")), Is.Empty);
            }
        }

        [Test]
        public void TftpError()
        {
            // The package is made in the test folder rather than the tftp folder given to
            // camera.py.
            String package = makePackage(folder);
            using (Driver driver = update(package, 120))
            {
                // Only the box captions are compared: an error box and then a failure box, in that
                // order.
                Assert.That(driver.Boxes.Select(b => b.Split(':')[0]), Is.EqualTo(new[] { "TFTP Error", "TFTP Failure" }));
                assertReset(driver);
            }
        }
    }
}
