/*
 * Runs a Windows Forms tool that updates a camera over its serial console and TFTP. The user picks
 * a serial port, baud rate, camera IP and package, then clicks the update button. The click opens
 * the port and starts a chain of three BackgroundWorkers: extraction, then waiting for boot
 * output, then flashing. Each worker's completed handler starts the next one and passes the parsed
 * package along. Serial data arrives on the port's event thread and is appended to a shared
 * buffer, which expectLine searches and clears under a lock. Every worker's progress reports go
 * through updateProgress, where 99 resets the form and 100 fills the bar.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using System.IO;
using System.IO.Ports;
using System.Threading;
using System.IO.Compression;
using System.Diagnostics;
using System.Deployment.Application;

using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;

/*--- CAMERA UPDATE PANEL  ---*/
/*------------------------------------------------------------------*/
namespace CameraUpdater
{
    /// <summary>
    /// Owns the serial port, the workers and all the controls. Camera commands are written straight
    /// to the port from worker threads, while control updates go through the ProgressChanged and
    /// RunWorkerCompleted handlers.
    /// </summary>
    public class main_screen : Form
    {
        //Shared volatile variables
        volatile Boolean startupDetected = false;
        /// <summary>
        /// Accumulates every character read from the port since it was last cleared. expectLine and
        /// resetProgress are the only places that empty it, so a later search can still match text
        /// that arrived earlier.
        /// </summary>
        volatile String serialLine = "";
        /// <summary>
        /// Guards the append in DataReceivedHandler and the search-and-clear in expectLine, so no
        /// incoming chunk is lost between the match and the reset.
        /// </summary>
        readonly Object serialLineLock = new Object();

        //Define the serial port settings
        static SerialPort globalSP = null;

        //Define backgroundworkers
        BackgroundWorker captureUbootStartup = new BackgroundWorker();
        /// <summary>
        /// Started only from captureUbootStartup_RunWorkerCompleted, with the parsed package as its
        /// argument.
        /// </summary>
        BackgroundWorker flashCameraWorker = new BackgroundWorker();
        /// <summary>
        /// First worker in the chain; the button click starts it once the serial port is open.
        /// </summary>
        BackgroundWorker extractSoftwareWorker = new BackgroundWorker();

        /// <summary>
        /// Full path chosen in the browse dialog; extraction reads the package from here.
        /// </summary>
        String updateFileNamePath = "";
        /// <summary>
        /// Set by extraction to the package path minus its extension, and deleted recursively by
        /// resetProgress.
        /// </summary>
        String extractLocation = "";
        /// <summary>
        /// Copy of the buffer that held the last marker found by expectLine; getVersions parses it
        /// after the final wait.
        /// </summary>
        String serialLineTemp = "";

        /// <summary>
        /// Starts true because the constructor allocates a visible console, so the first logo click
        /// hides it.
        /// </summary>
        Boolean consoleShown = true;
        /// <summary>
        /// Show-state arguments for ShowWindow in console_toggle.
        /// </summary>
        const int SW_HIDE = 0;
        const int SW_SHOW = 5;
        /// <summary>
        /// Declarations for the Win32 calls console_toggle uses to create, find, show and hide the
        /// process console.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)] private static extern bool AllocConsole();
        [DllImport("kernel32.dll")] private static extern IntPtr GetConsoleWindow();
        [DllImport("user32.dll")] private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// Designer container that owns the tooltips; Dispose releases it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        //Define update structure
        public class UpdatePackageFiles
        {
            /// <summary>
            /// Holds only the extracted folder's name, not a full path. Boot image, device tree,
            /// kernel and ramdisk paths are built as RootFolder + "//" + name, and updateLinux
            /// prefixes the UBI, UBIFS and install names the same way when it requests them with
            /// tftp.
            /// </summary>
            public String RootFolder { get; set; }
            public String BootImageFilename { get; set; }
            public String DeviceTree { get; set; }
            public String Ubifs { get; set; }
            public String Ubi { get; set; }
            public String uImage { get; set; }
            public String Ramdisk { get; set; }
            public String M12Install { get; set; }
            /// <summary>
            /// Only updateElementSetup increments this. The package built during extraction leaves
            /// it at 0.
            /// </summary>
            public int Count { get; set; }
        }
        /// <summary>
        /// Sets up tracing, the console and the wiring of all three workers. The workers only start
        /// later, from the button click and the completed handlers.
        /// </summary>
        public main_screen()
        {
            InitializeComponent();
            this.Load += new System.EventHandler(this.Main_screen_Load);
            // Underscores replace the colons of a time, so the stamp can be part of a file name.
            // Each launch gets its own trace file.
            String timeString = DateTime.Now.ToString("yyyy-MM-ddThh_mm_ss");
            // Removes the default listener, so trace output goes only to the file and console
            // listeners added below.
            System.Diagnostics.Trace.Listeners.Clear();
            // The log lives under the user's local application data folder and records thread id
            // and time with each entry.
            TextWriterTraceListener twtl = new TextWriterTraceListener(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "cameraUpdateTrace_" + timeString + ".welmefen"));
            twtl.Name = "TextLogger";
            twtl.TraceOutputOptions = TraceOptions.ThreadId | TraceOptions.DateTime;

            // The false argument sends trace output to standard output rather than standard error.
            ConsoleTraceListener ctl = new ConsoleTraceListener(false);
            ctl.TraceOutputOptions = TraceOptions.DateTime;

            System.Diagnostics.Trace.Listeners.Add(twtl);
            System.Diagnostics.Trace.Listeners.Add(ctl);
            // Flushes after every write, so the file stays complete even if the process ends
            // during an update.
            System.Diagnostics.Trace.AutoFlush = true;

            System.Diagnostics.Trace.WriteLine("Camera Updater starting up...");

            // Console Allocation
            console_toggle();

            // Add the updater version as a tooltip on the logo
            ToolTip t = new ToolTip();
            t.SetToolTip(velvavio_logo, getUpdaterVersion());

            //Setup udpate image background workers
            captureUbootStartup.WorkerSupportsCancellation = true;
            // Completion of this wait starts flashCameraWorker. Progress goes through the same
            // updateProgress path as the other workers.
            captureUbootStartup.DoWork += new DoWorkEventHandler(this.captureUbootStartup_DoWork);
            captureUbootStartup.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.captureUbootStartup_RunWorkerCompleted);
            captureUbootStartup.WorkerReportsProgress = true;
            captureUbootStartup.ProgressChanged += new ProgressChangedEventHandler(captureUbootStartup_ProgressChanged);

            // Flash camera background worker
            flashCameraWorker.WorkerSupportsCancellation = true;
            // flashCamera does all the U-Boot and Linux steps on this worker's thread.
            flashCameraWorker.DoWork += this.flashCamera;
            flashCameraWorker.WorkerReportsProgress = true;
            flashCameraWorker.ProgressChanged += new ProgressChangedEventHandler(flashCameraWorker_ProgressChanged);
            flashCameraWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(flashCameraWorker_RunWorkerCompleted);

            // Extract upgrade file background worker
            extractSoftwareWorker.WorkerSupportsCancellation = true;
            // Extraction result feeds extractSoftware_RunWorkerCompleted, which starts the wait
            // for the camera's boot output.
            extractSoftwareWorker.DoWork += extractUpdatePackage;            
            extractSoftwareWorker.RunWorkerCompleted += extractSoftware_RunWorkerCompleted;
            extractSoftwareWorker.WorkerReportsProgress = true;
            extractSoftwareWorker.ProgressChanged += extractUpdatePackage_ProgressChanged;

        }

        /// <summary>
        /// Fills the port list and the PC address once the form loads, then resets the progress bar
        /// range.
        /// </summary>
        private void Main_screen_Load(object sender, EventArgs e) {			
			// List of available Serial ports
			String[] ports = SerialPort.GetPortNames ();
			// Binding the current port names replaces the designer's placeholder entries. Ports
			// added after startup do not appear until the next launch.
			com_port_combobox.DataSource = ports;
			
			// Retrieve machine IP automatically
			setMachineIp();
			
			//Setup Progress Bar
			setupProgressBar();
		}
		
		/// <summary>
		/// Takes the first IPv4 address of this host. First() throws InvalidOperationException when
		/// the host has no IPv4 address.
		/// </summary>
		private void setMachineIp(){
			String local = Dns.GetHostEntry(Dns.GetHostName()).
            AddressList.Where(o => o.AddressFamily == AddressFamily.InterNetwork).First().ToString();
			this.pcIPaddress.Text = local;
		}
		
		/// <summary>
		/// With a range of 1 to 35 and a step of 1, each ordinary progress report moves the bar by
		/// one of 35 units. For example, a value of 7 displays as 7/35 = 20%.
		/// </summary>
		private void setupProgressBar(){
			this.progressBar1.Minimum = 1;
			this.progressBar1.Maximum = 35;
			this.progressBar1.Value = 1;
			this.progressBar1.Step = 1;			
		}

        private void baudrate_comboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
			// Only rechecks when both serial fields hold text. checkButtons repeats this test
			// anyway.
			if(this.baudrate_comboBox.Text != "" && this.com_port_combobox.Text != ""){
				checkButtons();
			}
        }
		
		/// <summary>
		/// Only ever enables the update button; nothing here disables it again. Every field must be
		/// set. The literal "   .   .   ." is treated as no camera address, and the label still
		/// showing its designer text "filename" means no package has been chosen.
		/// </summary>
		private void checkButtons(){
			if(this.pcIPaddress.Text != "" && this.cameraIPaddress.Text != "" && this.cameraIPaddress.Text != "   .   .   ."){
				if(this.baudrate_comboBox.Text != "" && this.com_port_combobox.Text != ""){
					if(this.updateFileName.Text != ("filename")){
                        this.update_camera_button.Enabled = true;
					}
				}
			}
		}

        private void cameraIPaddress_TextChanged(object sender, EventArgs e)
        {
            // Any non-empty text triggers the full check, including partly typed addresses.
            if (cameraIPaddress.Text != "")
            {
                checkButtons();
            }
             
        }
		
		/// <summary>
		/// Lets the user choose a package file and shows its name and size, then rechecks whether
		/// the update can start.
		/// </summary>
		private void camera_update_browse_button_Click(object sender, EventArgs e){
			OpenFileDialog ofd = new OpenFileDialog();
			ofd.InitialDirectory = "c:\\" ;
			ofd.Filter = "Velvavio Upgrade Packages (*.jalnevex)|*.jalnevex";
			ofd.FilterIndex = 1 ;
			ofd.RestoreDirectory = true ;

			if(ofd.ShowDialog() == DialogResult.OK){
				try{
					// The label gets the bare file name for display, while the full path goes to
					// updateFileNamePath for extraction.
					this.updateFileName.Text = ofd.SafeFileName;
					this.updateFileNamePath = ofd.FileName;
					this.updateFileName.Visible = true;
					this.updateFileName.Enabled = false;

					// Integer division by 1,000,000 gives decimal megabytes, rounded down. For
					// example, 2,500,000 bytes shows as "2 MB".
					long packageSize = (new FileInfo(ofd.FileName).Length)/(1000*1000);
					this.software_package_size.Text = packageSize.ToString() + " MB";
					this.software_package_size.Visible = true;
					checkButtons();
				}
				catch(Exception ex){
					MessageBox.Show("Error: Could not read file from disk. Original error: " + ex.Message);	
				}
			}
		}

        //Recieved data will be put here
        //This method is called by the System.IO.Ports.SerialPort
        //event DataReceived when a new event has been detected
        private void DataReceivedHandler(
                        object sender,
                        SerialDataReceivedEventArgs e)
        {
            // SerialPort raises DataReceived on a secondary thread. serialLine is shared with the
            // worker threads that poll and clear it, so it is appended to under serialLineLock.
            SerialPort sp = (SerialPort)sender;
            // Returns whatever characters are buffered now, which may be part of a line or several
            // lines.
            String indata = sp.ReadExisting();
            lock (serialLineLock)
            {
                serialLine = serialLine + indata;
            }
            // Echoes the raw camera output into the trace file and console.
            System.Diagnostics.Trace.Write(indata);
            // The accumulated serialLine is searched, so a marker split across reads is found.
            if (serialLine.Contains("U-Boot") || serialLine.Contains("W25Q128"))
            {
                // Read by captureUbootStartup_DoWork on another thread, which is why the field is
                // volatile. It is set again on every later chunk while a marker remains in the
                // buffer.
                startupDetected = true;
            }
        }

        /// <summary>
        /// Polls the startup flag every 100 ms with no time limit, so it returns only once camera
        /// boot text has been seen. The package passed in as the argument comes back out as Result
        /// for the next worker.
        /// </summary>
        private void captureUbootStartup_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            System.Diagnostics.Trace.WriteLine("Camera Updater: Waiting for Camera Startup...");
            // Progress value 0 is not 99 or 100, so updateProgress treats it as an ordinary step
            // and advances the bar.
            worker.ReportProgress(0, "Waiting for Camera Startup...");
            while (true)
            {
                if (startupDetected){
                    e.Result = e.Argument;
                    return;
                }
                pause(100);
            }
        }

        /// <summary>
        /// Forwards the percentage and optional activity text to updateProgress on the UI thread.
        /// </summary>
        private void captureUbootStartup_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            String activityDescription = null;
            int status = e.ProgressPercentage;
            //Check the userstate for any activity names
            if (e.UserState != null)
            {
                activityDescription = e.UserState.ToString();
            }
            updateProgress(status, activityDescription);
        }
		
		/// <summary>
		/// Runs on the UI thread once the camera's boot text has appeared, and hands the package
		/// straight to the flashing worker.
		/// </summary>
		private void captureUbootStartup_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e){
            this.flashCameraWorker.RunWorkerAsync(e.Result);
        }

        /// <summary>
        /// Same forwarding as the other ProgressChanged handlers; the flash worker's messages
        /// select the help text shown under the bar.
        /// </summary>
        private void flashCameraWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            String activityDescription = null;
            int status = e.ProgressPercentage;
            //Check the userstate for any activity names
            if (e.UserState != null)
            {
                activityDescription = e.UserState.ToString();
            }
            updateProgress(status, activityDescription);
        }

        /// <summary>
        /// Only two status values mean anything. 100 fills the bar, 99 calls resetProgress, and any
        /// other value (0, 1 or anything else) advances one step. PerformStep does not go past
        /// Maximum, so a 36th step still shows 100%.
        /// </summary>
        private void updateProgress(int status, String activityDescription)
        {
            if (!this.progressPercent.Visible)
            {
                this.progressPercent.Visible = true;
            }
            if (status == 100)
            {
                this.progressBar1.Value = progressBar1.Maximum;
                // The float cast stops integer division from giving 0. For example, 35 / 35 * 100
                // shows "100%".
                float calcP = (float)this.progressBar1.Value / this.progressBar1.Maximum * 100f;
                this.progressPercent.Text = (Int32)calcP + "%";
            }
            else if (status == 99)
            {
                resetProgress();
            }
            else
            {
                // For example, moving from 6 to 7 shows (int)(7 / 35 * 100) = "20%".
                this.progressBar1.PerformStep();
                float calcP = (float)this.progressBar1.Value / this.progressBar1.Maximum * 100f;
                this.progressPercent.Text = (Int32)calcP + "%";
            }

            if (activityDescription != null)
            {
                // The update button doubles as the main status display while it is disabled;
                // resetProgress puts back "Update Camera".
                this.update_camera_button.Text = activityDescription;

                // Matching is by substring in this order, and the first match wins. Texts that
                // match none, such as "Updating Kernel..." or "Flash Complete!", clear the label
                // in the final branch.
                if (activityDescription.Contains("Unpacking Update"))
                {
                    activityDescriptionLabel.Visible = true;
                    activityDescriptionLabel.Text = "Extracting update software. This usually takes around a minute...";
                }
                else if (activityDescription.Contains("Waiting for Camera Startup"))
                {
                    activityDescriptionLabel.Visible = true;
                    activityDescriptionLabel.Text = "Please start or restart the camera...";
                }
                else if (activityDescription.Contains("Erasing Flash"))
                {
                    activityDescriptionLabel.Visible = true;
                    activityDescriptionLabel.Text = "Removing bootloader, FPGA and U-Boot. This can take up to 3 minutes.";
                }
                else if (activityDescription.Contains("Flashing Camera"))
                {
                    activityDescriptionLabel.Visible = true;
                    activityDescriptionLabel.Text = "Installing new bootloader, FPGA and U-Boot...takes around 20 seconds";
                }
                else if (activityDescription.Contains("Testing Network"))
                {
                    activityDescriptionLabel.Visible = true;
                    activityDescriptionLabel.Text = "Checking the connectivity between camera and this machine...";
                }
                else if (activityDescription.Contains("Updating Libraries"))
                {
                    activityDescriptionLabel.Visible = true;
                    activityDescriptionLabel.Text = "Installing new libraries and binaries";
                }
                else if (activityDescription.Contains("Updating Filesystem"))
                {
                    activityDescriptionLabel.Visible = true;
                    activityDescriptionLabel.Text = "Formatting and mounting new file system...";
                }
                else if (activityDescription.Contains("Camera Update Complete"))
                {
                    activityDescriptionLabel.Visible = true;
                    activityDescriptionLabel.Text = "The camera has been upgraded successfully...";
                }
                else if (activityDescription.Contains("Rebooting"))
                {
                    activityDescriptionLabel.Visible = true;
                    activityDescriptionLabel.Text = "Sit tight...The first full boot can take a few minutes sometimes...";
                }
                else if (activityDescription.Contains("Finished updating"))
                {
                    activityDescriptionLabel.Visible = true;
                    activityDescriptionLabel.Text = "Update process is complete. Testing update...";
                }
                else if (activityDescription.Contains("Testing and Cleaning"))
                {
                    activityDescriptionLabel.Visible = true;
                    activityDescriptionLabel.Text = "Confirming that the camera starts correctly...";
                }
                else {
                    // Empties the text but leaves the label's visibility as it was.
                    activityDescriptionLabel.Text = "";
                }
            }
        }

        /// <summary>
        /// Any port selection reruns the enable check.
        /// </summary>
        private void com_port_combobox_SelectedIndexChanged(object sender, EventArgs e)
        {
            checkButtons();
        }

        /// <summary>
        /// Forwards extraction progress; "Unpacking Update..." selects the extraction message under
        /// the bar.
        /// </summary>
        private void extractUpdatePackage_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            String activityDescription = null;
            int status = e.ProgressPercentage;
            //Check the userstate for any activity names
            if (e.UserState != null)
            {
                activityDescription = e.UserState.ToString();
            }
            updateProgress(status, activityDescription);
        }

        /// <summary>
        /// Runs on the extraction worker. It unzips the package next to the file unless that folder
        /// already exists, hides the folder and sorts its top-level files into an
        /// UpdatePackageFiles by name fragments. Any exception shows a message, resets the form and
        /// cancels the chain.
        /// </summary>
        private void extractUpdatePackage(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            FileInfo fi = new FileInfo(updateFileNamePath);
            string fileLocation = fi.FullName;
            // Removes the extension including its dot, so C:\pkgs\cam.jalnevex extracts to
            // C:\pkgs\cam.
            extractLocation = fileLocation.Remove(fileLocation.Length - fi.Extension.Length);
            // Reused folders skip the unpacking report, so the bar does not move for them.
            String[] packageFilenames = new string[0];
            UpdatePackageFiles thisPackage = new UpdatePackageFiles();
            try
            {
                // An existing folder is used as it is; its contents are not compared with the
                // package.
                if (Directory.Exists(extractLocation)){
                    System.Diagnostics.Debug.WriteLine("Camera Updater: Directory already exists: skipping extraction...");
                }
                else
                {
                    worker.ReportProgress(1, "Unpacking Update...");
                    // Throws if any entry already exists on disk. The catch below then resets the
                    // form.
                    ZipFile.ExtractToDirectory(fileLocation, extractLocation);
                }
                DirectoryInfo extractLocationDirectoryInfo = new DirectoryInfo(extractLocation);
                // Keeps only the folder's own name. The TFTP paths are built relative to it, not
                // to the full local path.
                thisPackage.RootFolder = extractLocationDirectoryInfo.Name;
                if ((extractLocationDirectoryInfo.Attributes &
                FileAttributes.Hidden) != FileAttributes.Hidden)
                {
                    // Sets the hidden attribute only when it is missing, leaving the folder's
                    // other attributes unchanged.
                    extractLocationDirectoryInfo.Attributes |= FileAttributes.Hidden;
                }

                // Lists files directly in the folder only; subfolders are not searched.
                packageFilenames = Directory.GetFiles(extractLocation);

                for (int i = 0; i < packageFilenames.Length; i++)
                {
                    packageFilenames[i] = Path.GetFileName(packageFilenames[i]);
                    // Tests use Contains, not the extension, so ".ubifs" must be checked before
                    // ".ubi". For example, "root.ubifs" contains ".ubi" and would otherwise be
                    // taken as the UBI image. When two files match the same test, the later one
                    // overwrites the earlier.
                    if (packageFilenames[i].Contains(".bin"))
                    {
                        // The "//" separator joins the folder name and the file name into the path
                        // U-Boot requests over TFTP.
                        thisPackage.BootImageFilename = thisPackage.RootFolder + "//" + packageFilenames[i];
                    }
                    else if (packageFilenames[i].Contains(".dtb"))
                    {
                        thisPackage.DeviceTree = thisPackage.RootFolder + "//" + packageFilenames[i];
                    }
                    else if (packageFilenames[i].Contains(".ubifs"))
                    {
                        // Stored without the folder; updateLinux adds RootFolder itself when it
                        // requests this file.
                        thisPackage.Ubifs = packageFilenames[i];
                    }
                    else if (packageFilenames[i].Contains(".ubi"))
                    {
                        thisPackage.Ubi = packageFilenames[i];
                    }
                    else if (packageFilenames[i].Contains("uImage"))
                    {
                        thisPackage.uImage = thisPackage.RootFolder + "//" + packageFilenames[i];
                    }
                    else if (packageFilenames[i].Contains("ramdisk"))
                    {
                        thisPackage.Ramdisk = thisPackage.RootFolder + "//" + packageFilenames[i];
                    }
                    else if (packageFilenames[i].Contains("m12_install"))
                    {
                        thisPackage.M12Install = packageFilenames[i];
                    }
                }

                //Access to completed event handler
                e.Result = thisPackage;
            }
            catch (Exception err)
            {
                // On failure the message box is shown from the worker thread and blocks it until
                // dismissed.
                MessageBox.Show("An error occurred unpacking the update package!\n\nError: " + err.Message, "Decompression Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Status 99 makes updateProgress call resetProgress on the UI thread, which closes
                // the serial port and deletes the extraction folder.
                extractSoftwareWorker.ReportProgress(99);
                // Marks the run as cancelled, so the completed handler does not start the next
                // worker.
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Continues the chain only when extraction was not cancelled. A cancelled run has already
        /// been reset by the 99 report.
        /// </summary>
        private void extractSoftware_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            if (!e.Cancelled)
            {
                var package = (UpdatePackageFiles)e.Result;
                System.Diagnostics.Trace.WriteLine("Camera Updater: Extraction complete");
                captureUbootStartup.RunWorkerAsync(package);
            }
        }

        /// <summary>
        /// Validates the camera address and opens the serial port before anything starts. Both must
        /// pass, or the form stays editable and no worker runs.
        /// </summary>
        private void update_camera_button_Click(object sender, EventArgs e)
        {
            //Check the camera IP address parses correctly
            IPAddress ip;
            String camIP = cameraIPaddress.Text;
            System.Diagnostics.Trace.WriteLine("Camera Updater: Attempting to test camera IP: " + camIP );
            // TryParse fails on the blank form of the control and on partial addresses, which
            // leads to the warning below.
            if (IPAddress.TryParse(camIP, out ip))
            {
                // Setup the serial port
                System.Diagnostics.Trace.WriteLine("Camera Updater: Camera IP address test successful");

                // The port must be open before extraction, because boot text from the camera may
                // arrive at any time once the user powers it on.
                if (setupSerialPort())
                {
                    // Locks the inputs for the whole run, because the background threads read the
                    // IP address controls directly. resetProgress unlocks them.
                    this.update_camera_button.Enabled = false;
                    this.cameraIPaddress.Enabled = false;
                    this.com_port_combobox.Enabled = false;
                    this.baudrate_comboBox.Enabled = false;
                    this.camera_update_browse_button.Enabled = false;
                    extractSoftwareWorker.RunWorkerAsync();
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine("Camera Updater: There was a problem with the serial port set up");
                }
            }
            else
            {
                MessageBox.Show("Invalid Camera IP address!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Opens a new 8-N-1 port with no handshake from the selected name and baud rate, and
        /// stores it in globalSP. It returns false only when the baud rate does not parse or Open
        /// throws.
        /// </summary>
        private Boolean setupSerialPort()
        {
            System.Diagnostics.Trace.WriteLine("Camera Updater: Setting up serial port...");

            // A new SerialPort object is built on every click, even when an existing open one is
            // kept below.
            SerialPort sp = new SerialPort(com_port_combobox.Text);
            int baudRate = 0;
            // The combo box is editable, so any text may arrive here. For example, "abc" fails the
            // parse and "57600" succeeds.
            if (!int.TryParse(baudrate_comboBox.Text, out baudRate))
            {
                MessageBox.Show("Invalid baud rate!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            sp.BaudRate = baudRate;
            sp.Parity = Parity.None;
            sp.StopBits = StopBits.One;
            sp.DataBits = 8;
            sp.Handshake = Handshake.None;
            // The handler is attached before Open, so no data arriving right after opening is
            // missed.
            sp.DataReceived += new SerialDataReceivedEventHandler(DataReceivedHandler);
            // There are three cases. With no earlier port, the new one is opened. With an earlier
            // port that is closed, for example after resetProgress, the new one is opened and
            // replaces it. With an earlier port still open, that port is kept and the new one is
            // never opened.
            if (globalSP == null)
            {
                try
                {
                    sp.Open();
                    System.Diagnostics.Trace.WriteLine("Camera Updater: Serial port setup successfully.");
                    globalSP = sp;
                    return true;
                }
                catch
                {
                    MessageBox.Show("An error occurred while trying to open the serial port. Please close any programs currently using the serial port", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                } 
            }
            else if (!globalSP.IsOpen)
            {
                try
                {
                    sp.Open();
                    System.Diagnostics.Trace.WriteLine("Camera Updater: Serial port setup successfully.");
                    globalSP = sp;
                    return true;
                }
                catch
                {
                    MessageBox.Show("An error occurred while trying to open the serial port. Please close any programs currently using the serial port", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }
            // The third case: the already open port stays in globalSP and this call reports
            // success.
            return true;

        }
        /// <summary>
        /// Sorts file names into a package with the same substring tests and order as extraction,
        /// counting each match. It returns the package only when exactly seven names matched. For
        /// example, six matching names give a Count of 6, a trace message and null.
        /// </summary>
        private UpdatePackageFiles updateElementSetup(String[] filenames)
        {
            UpdatePackageFiles thisPackage = new UpdatePackageFiles();
            for (int i = 0; i < filenames.Length; i++)
            {

                if (filenames[i].Contains(".bin"))
                {
                    thisPackage.BootImageFilename = filenames[i];
                    thisPackage.Count++;
                }
                else if (filenames[i].Contains(".dtb"))
                {
                    thisPackage.DeviceTree = filenames[i];
                    thisPackage.Count++;
                }
                else if (filenames[i].Contains(".ubifs"))
                {
                    thisPackage.Ubifs = filenames[i];
                    thisPackage.Count++;
                }
                else if (filenames[i].Contains(".ubi"))
                {
                    thisPackage.Ubi = filenames[i];
                    thisPackage.Count++;
                }
                else if (filenames[i].Contains("uImage"))
                {
                    thisPackage.uImage = filenames[i];
                    thisPackage.Count++;
                }
                else if (filenames[i].Contains("ramdisk"))
                {
                    thisPackage.Ramdisk = filenames[i];
                    thisPackage.Count++;
                }
                else if (filenames[i].Contains("m12_install"))
                {
                    thisPackage.M12Install = filenames[i];
                    thisPackage.Count++;
                }
            }
            // check that all 7 packages are there
            if (thisPackage.Count == 7) {
                return thisPackage;
            }
            System.Diagnostics.Trace.WriteLine("The upgrade package was missing packages! Aborting...");
            return null;
        }

        /// <summary>
        /// Runs on the flash worker. It drives the U-Boot console: network settings, a boot image
        /// written to SPI flash, and then the kernel and device tree into UBI volumes on NAND. It
        /// then boots Linux and hands off to updateLinux. Only a failed first TFTP transfer
        /// cancels; the other waits are logged or ignored and the steps continue.
        /// </summary>
        private void flashCamera(object sender, DoWorkEventArgs e)
        {
           
            // Get the BackgroundWorker that raised this event.
            BackgroundWorker worker = sender as BackgroundWorker;

            UpdatePackageFiles package = (UpdatePackageFiles)e.Argument;

            // Sends a fixed line to the console before looking for the U-Boot prompt.
            globalSP.WriteLine("velvavio");
            
            worker.ReportProgress(0, "Configuring Startup Settings...");

            // 5 polls 500 ms apart. The result is only logged, and the environment setup goes
            // ahead either way.
            if (ubootPrompt(5))
            {
                System.Diagnostics.Trace.WriteLine("Managed to get U-Boot prompt!");
                System.Diagnostics.Trace.WriteLine("Setting up U-Boot environment...");
            }

            // Each setenv is followed by a wait of about one second for the prompt. The result is
            // ignored, so a slow prompt does not stop the sequence.
            globalSP.WriteLine("setenv netmask 255.255.255.0");
            ubootPrompt(2);
            
            worker.ReportProgress(0);
			
            // The IP control text is read on the worker thread; it was locked when the update
            // started.
            globalSP.WriteLine("setenv ipaddr " + this.cameraIPaddress.Text);
            ubootPrompt(2);

            worker.ReportProgress(0);
            globalSP.WriteLine("setenv serverip " + this.pcIPaddress.Text);
            ubootPrompt(2);

            worker.ReportProgress(0); 
            // The three image variables hold folder-relative paths such as RootFolder//name, which
            // the camera's boot commands can use.
            globalSP.WriteLine("setenv devicetree_image " + package.DeviceTree);
            ubootPrompt(2);

            globalSP.WriteLine("setenv kernel_image " + package.uImage);
            ubootPrompt(2);

            globalSP.WriteLine("setenv ramdisk_image " + package.Ramdisk);
            ubootPrompt(2);

            // In U-Boot, mw.b fills 0x600000 bytes at address 0x200000 with 0xFF before the image
            // is loaded there. The write below stores the whole region, so any part past the
            // downloaded image goes to flash as 0xFF.
            globalSP.WriteLine("mw.b 0x200000 0xFF 0x600000");
            ubootPrompt(2);     
      
            // Value 1 is an ordinary step in updateProgress, like 0.
            worker.ReportProgress(1);
            // tftpTransfer pings the PC and then loads the file to address 0x200000. Only a false
            // result here ends the run early.
            if(tftpTransfer(sender, package.BootImageFilename))
            {
                globalSP.WriteLine("sf probe");
                worker.ReportProgress(0, "Erasing Flash...\n(DO NOT POWER OFF!!!)");
                // Erases 0x600000 bytes of SPI flash from offset 0. The wait below allows up to
                // 360 s for the success text.
                globalSP.WriteLine("sf erase 0 0x600000");
                System.Diagnostics.Trace.WriteLine("Camera Updater: Erasing flash...");
                if (expectLine("SF: Successfully erased", 360))
                {
                    System.Diagnostics.Trace.WriteLine("Camera Updater: Erase complete");
                    // Writes the 0x600000-byte buffer at 0x200000 to flash offset 0, the range
                    // just erased.
                    globalSP.WriteLine("sf write 0x200000 0x0 0x600000");
                    worker.ReportProgress(0, "Flashing Camera...\n(DO NOT POWER OFF!)");
                    System.Diagnostics.Trace.WriteLine("Camera Updater: Flashing camera...");

                    // A timeout is only traced; the NAND steps below still run.
                    if(expectLine("SF: program success", 180))
                    {
                        System.Diagnostics.Trace.WriteLine("Camera Updater: Flash complete");
                        worker.ReportProgress(0, "Flash Complete!");
                    }
                    else
                    {
                        System.Diagnostics.Trace.WriteLine("Camera Updater: Flash timed out");
                    }
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine("Camera Updater: Erase timed out! :'(");
                }

                //Update the kernel:
                globalSP.WriteLine("nand erase.part nand-linux");
                // Each ubootPrompt(30) below allows up to about 15 s (30 polls of 500 ms), and
                // none of their results are checked.
                worker.ReportProgress(0, "Updating Kernel...");                    
                ubootPrompt(30);
                globalSP.WriteLine("ubi part nand-linux");                   
                ubootPrompt(30);
                worker.ReportProgress(0);
                globalSP.WriteLine("ubi create kernel");                              
                ubootPrompt(30);

                //Update device tree
                worker.ReportProgress(0, "Updating Device Tree...");                              
				globalSP.WriteLine("nand erase.part nand-device-tree");             
                ubootPrompt(30);
                worker.ReportProgress(0);          
				globalSP.WriteLine("ubi part nand-device-tree");              
                ubootPrompt(30);
                worker.ReportProgress(0);                                     

                //Update linux
                worker.ReportProgress(0, "Updating Linux...");
                // This transfer reuses address 0x200000, so the boot image there is overwritten by
                // the kernel.
                if (tftpTransfer(sender, package.uImage))
                {
                    globalSP.WriteLine("ubi part nand-linux");
                    ubootPrompt(30);
                    worker.ReportProgress(0);
                    // After a tftp load, U-Boot's ${filesize} holds the number of bytes just
                    // transferred, so the volume gets exactly the kernel's size.
                    globalSP.WriteLine("ubi write 0x200000 kernel ${filesize}");
                    ubootPrompt(30);
                	worker.ReportProgress(0);
                    // Also loads to 0x200000, replacing the kernel after it has been written to
                    // its volume.
                    if (tftpTransfer(sender, package.DeviceTree))
                    {
                        globalSP.WriteLine("ubi part nand-device-tree");
                        ubootPrompt(30);
                		worker.ReportProgress(0);
                        globalSP.WriteLine("ubi create dtb");
                        ubootPrompt(30);
                        globalSP.WriteLine("ubi write 0x200000 dtb ${filesize}");
                        ubootPrompt(30);
                        worker.ReportProgress(1, "Booting Linux...");
                        // Boots using the camera's own jtagboot script. updateLinux then waits for
                        // that boot's login prompt.
                        globalSP.WriteLine("run jtagboot");
                        // Continues on the same worker thread. When it returns, RunWorkerCompleted
                        // resets the form whatever the outcome.
                        updateLinux(sender, package);
                    }
                }

            }
            else
            {
                System.Diagnostics.Trace.WriteLine("Camera Updater: TFTP failed");
                MessageBox.Show("Unable to download boot image to the camera. Please check that your network and TFTP settings are correct and try again.", "TFTP Failure", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Resets the form through updateProgress. If tftpTransfer already ran
                // resetProgress, it runs again.
                worker.ReportProgress(99);
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Runs after every flash attempt, successful or not. It closes the port and deletes the
        /// extracted folder, so a new run re-extracts the package.
        /// </summary>
        private void flashCameraWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            resetProgress();
        }

        

        /// <summary>
        /// Logs into the booted Linux as root and rewrites the NAND file system from a UBI and
        /// UBIFS image fetched over tftp. It then reboots, installs the packaged install archive
        /// and waits for the camera software to reach acquiring. Each stage waits for a text
        /// marker, and a missing marker ends the method with only a trace line. The three "Network
        /// is unreachable" failures also reset the form.
        /// </summary>
        private void updateLinux(object sender, UpdatePackageFiles package)
        {

            BackgroundWorker worker = sender as BackgroundWorker;

            // Log into camera Linux
            if (expectLine("zynq-zx3-starter login:", 180))
            {
                //Login as root user
                globalSP.WriteLine("root");

                //Attempt to enter the tmp directory
                if (linuxWrite("cd /tmp"))
                {
                    // linuxWrite always returns true, so this block runs once the login prompt has
                    // been seen.
                    worker.ReportProgress(0, "Updating Filesystem...");
                    System.Diagnostics.Trace.WriteLine("Camera Updater: Setting up static IP address for camera...");
                    setupStaticIP();

                    // Transfage the Ubi file and check transfer is working correctly
                    globalSP.WriteLine("tftp -g -r " + shellQuote(package.RootFolder + "//" + package.Ubi) + " " + pcIPaddress.Text);
                    // Treats the missing error text as success, so a good transfer costs the full
                    // 30 s wait here.
                    if (expectLine("tftp: sendto: Network is unreachable", 30))
                    {
                        System.Diagnostics.Trace.WriteLine("Camera Updater: Could not get the UBI!");
                        MessageBox.Show("Unable to download UBI file as the network was unreachable.\n\nPlease check your network setup and try again.", "Network Unreachable", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        // Resets the form now. The worker then completes and RunWorkerCompleted
                        // resets it again.
                        worker.ReportProgress(99);
                        return;
                    }
                    else
                    {
                        
                        // Writing update files to flash and unmounting
                        linuxWrite("ubiformat /dev/mtd2 -y -f " + shellQuote("/tmp/" + package.Ubi) + " > /dev/null");
                        // File names are passed through shellQuote, so spaces or quotes in them
                        // reach tftp as one argument.
                        globalSP.WriteLine("tftp -g -r " + shellQuote(package.RootFolder + "//" + package.Ubifs) + " " + pcIPaddress.Text);
                        if (expectLine("tftp: sendto: Network is unreachable", 30))
                        {
                            System.Diagnostics.Trace.WriteLine("Camera Updater: Could not get the UBIFS!");
                            MessageBox.Show("Unable to download UBIFS file as the network was unreachable.\n\nPlease check your network setup and try again.", "Network Unreachable", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            worker.ReportProgress(99);
                            return;
                        }
                        else
                        {
                            // Attaches MTD device 2 as UBI, writes the UBIFS image into volume
                            // ubi0_0, then detaches again.
                            linuxWrite("ubiattach /dev/ubi_ctrl -m 2");
                            linuxWrite("ubiupdatevol /dev/ubi0_0 " + shellQuote("/tmp/" + package.Ubifs) + " > /dev/null");
                            linuxWrite("ubidetach /dev/ubi_ctrl -m 2");

                            // Write the file system to NAND storage
                            linuxWrite("ubiattach /dev/ubi_ctrl -m 2");
                            // Reattaches and mounts the new volume at /mnt/net, so the files on
                            // the new system can be edited before the reboot.
                            linuxWrite("mount -t ubifs ubi0_0 /mnt/net");

                            // Update the serial settings for MPU
                            linuxWrite("sed -i -e s/ttyPS0/ttyPS1/g /mnt/net/etc/inittab");
                            // Edits the mounted system's inittab and securetty: ttyPS0 becomes
                            // ttyPS1 and 115200 becomes 57600 wherever they appear.
                            linuxWrite("sed -i -e s/115200/57600/g /mnt/net/etc/inittab");
                            linuxWrite("sed -i -e s/ttyPS0/ttyPS1/g /mnt/net/etc/securetty");
                            // Flushes the edits to flash before the reboot.
                            linuxWrite("sync");
                            worker.ReportProgress(0, "Rebooting...");
                            globalSP.WriteLine("reboot");
                            // Waits up to 240 s for the login prompt of the newly written system.
                            // This marker includes a trailing space.
                            if (expectLine("zynq-zx3-starter login: ", 240))
                            {
                                globalSP.WriteLine("root");
                                // Waits for the root prompt in the home directory; a missing
                                // prompt ends the method silently.
                                if (expectLine("zynq-zx3-starter:~#", 30))
                                {
                                    linuxWrite("cd /tmp");
                                    worker.ReportProgress(0, "Updating Libraries...");
                                    // Rewrites the network settings again, because the reboot
                                    // started the new file system.
                                    setupStaticIP();
                                    globalSP.WriteLine("tftp -g -r " + shellQuote(package.RootFolder + "//" + package.M12Install) + " " + pcIPaddress.Text);
                                    if (expectLine("tftp: sendto: Network is unreachable", 30))
                                    {
                                        System.Diagnostics.Trace.WriteLine("Camera Updater: Could not get the M12 package!");
                                        MessageBox.Show("Unable to download M12 file as the network was unreachable.\n\nPlease check your network setup and try again.", "Network Unreachable", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                        worker.ReportProgress(99);                                        
                                        return;
                                    }
                                    else
                                    {
                                        globalSP.WriteLine("mkdir /tmp_m12_install/");
                                        // linuxWrite waits for the /tmp prompt, and the next line
                                        // waits for it once more. expectLine clears the buffer on
                                        // each match, so the second wait needs a new prompt.
                                        linuxWrite("tar -xvzhf " + shellQuote(package.M12Install) + " -C /tmp_m12_install");
                                        expectLine("root@zynq-zx3-starter:/tmp#", 60);
                                        globalSP.WriteLine("cd /tmp_m12_install/m12_install/install");
                                        // The prompt text expected while in the install directory;
                                        // each install step below waits for it before the next.
                                        var location = "root@zynq-zx3-starter:/tmp_m12_install/m12_install/install#";
                                        if (expectLine(location, 60))
                                        {
                                            // Runs the packaged install script, then the database
                                            // script, each allowed up to 60 s or 30 s before the
                                            // chain stops.
                                            globalSP.WriteLine("./install_m12.sh");
                                            if (expectLine(location, 60))
                                            {
                                                globalSP.WriteLine("./use_default_db.sh");
                                                if (expectLine(location, 30))
                                                {
                                                    globalSP.WriteLine("sync");
                                                    // Applies the static address once more after the
                                                    // install scripts have run.
                                                    setupStaticIP();
                                                    worker.ReportProgress(0, "Testing and Cleaning up...");
                                                    linuxWrite("rm -rf /tmp_m12_install");
                                                    //Wait for the main process experessions
                                                    if(expectLine("State change: Idle to Acquiring", 180))
                                                    {
                                                        // getVersions parses the buffer saved when the
                                                        // acquiring message matched, so the version lines
                                                        // must come before that message.
                                                        var versions = getVersions();
                                                        String fpgaVersion = versions[0];
                                                        String elfVersion = versions[1];
                                                        // Status 100 fills the bar, and the text selects the
                                                        // success message under it.
                                                        worker.ReportProgress(100, "Camera Update Complete!");
                                                        MessageBox.Show("Camera was updated successfully! \n\nFPGA Version: " + fpgaVersion + "\nELF Version: " + elfVersion, "Upgrade Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                                    }
                                                    else
                                                    {
                                                        System.Diagnostics.Trace.WriteLine("Camera Updater: Timeout occurred looking for the acquiring state change!");
                                                    }                                                    
                                                }
                                            }
                                        }

                                    }
                                }
                            }
                            else
                            {
                                System.Diagnostics.Trace.WriteLine("Camera Updater: Problem entering tmp folder");
                            }
                        }
                    }
                }
            }
        }

        private void setupStaticIP()
        {
            string subnet = cameraIPaddress.Text.Substring(0, cameraIPaddress.Text.LastIndexOf('.') + 1);
            // The text opens and closes with a double quote, so the shell receives the whole
            // multi-line body as one echo argument, leading spaces included.
            string fileText = "\"# The loopback interface\r\n" +
                                        "                                        auto lo\r\n" +
                                        "                                        iface lo inet loopback\r\n" +
                                        "                                        # Wired or wireless interfaces\r\n" +
                                        "                                        auto eth0\r\n" +
                                        "                                        iface eth0 inet static\r\n" +
                                            "                                            address " + cameraIPaddress.Text + " \r\n" +
	                                        "                                            network " + subnet + "0\r\n" +
	                                        "                                            netmask 255.255.255.0\r\n" +
	                                        "                                            gateway " + subnet + "254\"";

            //write it to file
            // ">|" overwrites the file even when the shell's noclobber option is set. The camera
            // address is inserted unquoted; it passed IPAddress.TryParse, and the control is
            // disabled before the update starts.
            globalSP.WriteLine("echo " + fileText + " >| /etc/network/interfaces");
            // The file is in place by now; the commands below restart networking so the new
            // address takes effect.
            System.Diagnostics.Trace.WriteLine("Camera Updater: Reconfiguring camera network settings...");
            globalSP.WriteLine("/etc/init.d/networking stop");
            expectLine("Deconfiguring network interfaces... done", 10);
            globalSP.WriteLine("/etc/init.d/networking start");
            expectLine("Configuring network interfaces... done", 10);
        }

        /// <summary>
        /// Sends one shell command and waits up to 60 s for the /tmp root prompt. It returns true
        /// whether or not the prompt came, so callers' checks always pass.
        /// </summary>
        private Boolean linuxWrite(String command)
        {
            // Commands sent while the shell is in another directory still wait for the /tmp prompt
            // text.
            globalSP.WriteLine(command);
            expectLine("root@zynq-zx3-starter:/tmp#", 60);              
            return true;
        }

        //Quote a value as a single shell argument
        private static String shellQuote(String value)
        {
            // A null value becomes the empty argument ''.
            if (value == null)
            {
                value = "";
            }
            // Closes the quote, emits an escaped quote and reopens it. For example, it's becomes
            // 'it'\''s'.
            return "'" + value.Replace("'", "'\\''") + "'";
        }

        /// <summary>
        /// Returns the form to its idle state and tears down the run's resources. It is reached
        /// through status 99, through the flash worker's completion, or through Invoke from
        /// tftpTransfer, so it runs on the UI thread.
        /// </summary>
        private void resetProgress()
        {
            // CancelAsync only sets CancellationPending; a running worker carries on until its own
            // code returns.
            this.extractSoftwareWorker.CancelAsync();
            this.captureUbootStartup.CancelAsync();
            this.flashCameraWorker.CancelAsync();            
            progressPercent.Text = "0%";
            progressPercent.Visible = false;
            progressBar1.Value = 1;
            update_camera_button.Text = "Update Camera";
            this.activityDescriptionLabel.Text = "";
            update_camera_button.Enabled = true;
            this.cameraIPaddress.Enabled = true;
            this.camera_update_browse_button.Enabled = true;
            this.baudrate_comboBox.Enabled = true;
            this.com_port_combobox.Enabled = true;
            // Clearing the flag and buffer makes the next run wait for fresh boot output.
            this.startupDetected = false;
            this.serialLine = "";
            if (globalSP.IsOpen)
            {
                // The port is closed and disposed, but globalSP keeps the reference.
                // setupSerialPort then takes its not-open branch next time.
                globalSP.Close();
                globalSP.Dispose();
            }
            try
            {
                // Recursive delete of the extracted package. Errors, such as a missing folder, are
                // ignored.
                Directory.Delete(extractLocation, true);                
            }
            catch { }
        }

        //Wait for a line to appear on serial port and return
        //when it does appear, or error if it doesnt
        private Boolean expectLine(String line, int timeOut)
        {
            // timeOut is in seconds; for example, 30 gives a limit of 30000 ms.
            int timer = timeOut * 1000;
            var sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < timer)
            {
                lock (serialLineLock)
                {
                    // Searches the whole accumulated buffer, so a marker split across reads still
                    // matches.
                    if (serialLine.Contains(line))
                    {
                        // Keeps the matched buffer for getVersions, then empties it. Text that
                        // arrived after the marker in the same buffer is dropped too.
                        this.serialLineTemp = serialLine;
                        serialLine = "";
                        return true;
                    }
                }
                // A 1 ms poll keeps the wait responsive without holding the lock.
                pause(1);
            }
            System.Diagnostics.Trace.WriteLine("Did not get line: " + line);
            return false;
        }

        /// <summary>
        /// Checks the camera can reach this PC with U-Boot's ping, then loads fileName to 0x200000
        /// over TFTP. It returns true only when the transfer-complete text appears within 240 s.
        /// </summary>
        private Boolean tftpTransfer(Object sender, String fileName)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            int timesPinged = 0;

            //Test network connectivity between PC and camera
            bool IPreachable = false;
			worker.ReportProgress(0, "Testing Network...");
            // Runs while the count is at most 10, so up to 11 pings of up to 10 s each, about 110
            // s in the worst case.
            while (timesPinged <= 10)
            {
                System.Diagnostics.Trace.WriteLine("Camera Updater: Pinging PC...");
                globalSP.WriteLine("ping " + pcIPaddress.Text);
                if (expectLine("host " + pcIPaddress.Text + " is alive", 10))
                {
                    System.Diagnostics.Trace.WriteLine("Camera Updater: Pinging PC successful");
                    IPreachable = true;
                    worker.ReportProgress(0, "Downloading Updated Software...");
                    break;
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine("Camera Updater: Unable to ping " + pcIPaddress.Text);
                }
                timesPinged++;
            }

            if (IPreachable)
            {

                globalSP.WriteLine("tftp 0x200000 " + fileName);
                // Waits up to 20 s for the file-not-found text; a normal transfer spends this
                // whole time before the completion wait below.
                if (expectLine("TFTP error: 'File not found or No Access", 20))
                {
                    System.Diagnostics.Trace.WriteLine("Camera Updater: File not found");
                    MessageBox.Show("File not found or there is no access to the file. \nPlease confirm that the update file is in a TFTP shared folder.", "TFTP Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // This method runs on the worker thread, so the reset is marshalled to the UI
                    // thread.
                    this.Invoke(new MethodInvoker(resetProgress));
                    return false;
                }
                else
                {
                    // Up to 240 s for the transfer to finish.
                    if (expectLine("Bytes transferred", 240))
                    {
                        System.Diagnostics.Trace.WriteLine("\nCamera Updater: TFTP successful");
                        worker.ReportProgress(0);
                        return true;
                    }
                }
            }
            // Reached when every ping failed or the completion text never came.
            return false;
        }

        //Pause for given amount of milliseconds
        private static void pause(int millis)
        {
            Thread.Sleep(millis);
        }

        /// <summary>
        /// Checks whether the last line received ends in the U-Boot prompt, polling timeOut times
        /// at 500 ms intervals. For example, 2 gives two checks over about 1 s and 30 gives about
        /// 15 s. It neither locks nor clears serialLine, and on failure it shows an error box.
        /// </summary>
        private Boolean ubootPrompt(int timeOut)
        {
            //wait for a prompt
            for (int i = 0; i < timeOut; i++, pause(500))
            {
                // After splitting on the platform newline, the last element is the text after the
                // final line break. A prompt therefore counts only while no further line has
                // arrived after it.
                var lines = serialLine.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
                if (lines.Last().Contains("zx3-starter>"))
                {
                    return true;
                }
            }
            MessageBox.Show("Failed to get prompt!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return false;
        }

        /// <summary>
        /// Clicking the logo shows or hides the trace console.
        /// </summary>
        private void velvavio_logo_click(object sender, EventArgs e)
        {
            console_toggle();
        }
        // Returns the current version of the camera updater application
        private String getUpdaterVersion() {
            if (ApplicationDeployment.IsNetworkDeployed)
            {
                Version version = ApplicationDeployment.CurrentDeployment.CurrentVersion;
                return "v" + version.Major + "." + version.Minor + "." + version.Build + "." + version.Revision;
            }
            else {
                return "v0.0.0.0";
            }
        }

        /// <summary>
        /// The first call (from the constructor) finds no console and allocates one. Later calls
        /// flip its visibility and track the state in consoleShown.
        /// </summary>
        private void console_toggle() {
            var handle = GetConsoleWindow();

            if (handle == IntPtr.Zero) {
                AllocConsole();
            }
            else {
                if (!(this.consoleShown))
                {
                    ShowWindow(handle, SW_SHOW);
                    this.consoleShown = true;
                }
                else {
                    ShowWindow(handle, SW_HIDE);
                    this.consoleShown = false;
                }
            }
        }

        /// <summary>
        /// Scans the saved buffer for the last line containing each version marker. It returns both
        /// versions, with the marker text removed, once both are found and a later line contains
        /// neither marker. For example, "FPGA version is 1.2", "+This is version 3.4", "x" gives "
        /// 1.2" and " 3.4", leading spaces kept. Otherwise it returns two empty strings.
        /// </summary>
        private String[] getVersions() {
            var lines = this.serialLineTemp.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            String[] versions = { "", "" };
            String fpgaVersionDefine = "FPGA version is";
            String elfVersionDefine = "+This is version";
            String fpgaVersion = "";
            String elfVersion = "";             

            for (var i = 0; i < lines.Length; i++) {
                var line = lines[i];
                if (line.Contains(fpgaVersionDefine)) {
                    fpgaVersion = line;                    
                }
                else if (line.Contains(elfVersionDefine)) {
                    elfVersion = line;
                }
                else if ((fpgaVersion != "") && (elfVersion != "")) {
                    System.Diagnostics.Trace.WriteLine("Camera Updater: Managed to get the FPGA & ELF versions");
                    fpgaVersion = fpgaVersion.Replace(fpgaVersionDefine, "");
                    // Only the ELF version has its carriage return removed.
                    elfVersion = elfVersion.Replace(elfVersionDefine, "").Replace("\r","");
                    // Clears the saved buffer so a later parse cannot reuse it.
                    serialLineTemp = "";
                    versions[0] = fpgaVersion;
                    versions[1] = elfVersion;
                    return versions;
                }
                else{
                    pause(1);
                }                                
            }
            return versions;
        }

        /// <summary>
        /// Opens README.html from the executable's folder through the file's associated program,
        /// and shows an error box if that fails.
        /// </summary>
        private void helpLabel_Click(object sender, EventArgs e){
            string executablePath = Path.GetDirectoryName( System.Reflection.Assembly.GetExecutingAssembly().Location);
            string helpFilename = Path.Combine(executablePath, "README.html");
            try {
                System.Diagnostics.Process.Start(helpFilename);
            }
            catch(Exception){
                MessageBox.Show("An error occurred while opening the helpfile. ", "Help File Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Releases the designer components, such as the tooltips, and then the form itself.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        //Define controls
        private System.Windows.Forms.Label camera_address_label;
        private System.Windows.Forms.Label pc_ip_address_label;
        private System.Windows.Forms.Button camera_update_browse_button;
        private System.Windows.Forms.GroupBox software_package_groupbox;
        private System.Windows.Forms.GroupBox serial_settings_groupbox;
        private System.Windows.Forms.Label serial_baud_rate_label;
        private System.Windows.Forms.ComboBox baudrate_comboBox;
        private System.Windows.Forms.Label com_port_label;
        private System.Windows.Forms.ComboBox com_port_combobox;
        private System.Windows.Forms.GroupBox ipsettings_groupbox;
        /// <summary>
        /// Its range is set in setupProgressBar, not by the designer.
        /// </summary>
        private System.Windows.Forms.ProgressBar progressBar1;
        /// <summary>
        /// Serves as the status text during an update; updateProgress writes the current activity
        /// into it.
        /// </summary>
        private System.Windows.Forms.Button update_camera_button;
        private System.Windows.Forms.Label software_package_size;
        private System.Windows.Forms.Label binImage_size_label;
        private System.Windows.Forms.GroupBox progressGroupbox;
        /// <summary>
        /// Hidden until the first progress report, and hidden again by resetProgress.
        /// </summary>
        private System.Windows.Forms.Label progressPercent;
        private System.Windows.Forms.PictureBox velvavio_logo;
        private System.Windows.Forms.Label binFilenameLabel;
        private System.Windows.Forms.GroupBox groupBox1;
        /// <summary>
        /// Its designer text "filename" is the marker checkButtons uses to detect that no package
        /// was chosen yet.
        /// </summary>
        private System.Windows.Forms.Label updateFileName;
        private IPAddressControlLib.IPAddressControl cameraIPaddress;
        private IPAddressControlLib.IPAddressControl pcIPaddress;
        private System.Windows.Forms.ToolTip flashCameraButtonToolTip;
        private System.Windows.Forms.ToolTip browseButtonTip;
        private System.Windows.Forms.Label activityDescriptionLabel;
        private System.Windows.Forms.Label helpLabel;
        private System.Windows.Forms.Panel panel1;


        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(main_screen));
            this.camera_address_label = new System.Windows.Forms.Label();
            this.pc_ip_address_label = new System.Windows.Forms.Label();
            this.camera_update_browse_button = new System.Windows.Forms.Button();
            this.software_package_groupbox = new System.Windows.Forms.GroupBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.updateFileName = new System.Windows.Forms.Label();
            this.software_package_size = new System.Windows.Forms.Label();
            this.binFilenameLabel = new System.Windows.Forms.Label();
            this.binImage_size_label = new System.Windows.Forms.Label();
            this.serial_settings_groupbox = new System.Windows.Forms.GroupBox();
            this.serial_baud_rate_label = new System.Windows.Forms.Label();
            this.baudrate_comboBox = new System.Windows.Forms.ComboBox();
            this.com_port_label = new System.Windows.Forms.Label();
            this.com_port_combobox = new System.Windows.Forms.ComboBox();
            this.ipsettings_groupbox = new System.Windows.Forms.GroupBox();
            this.pcIPaddress = new IPAddressControlLib.IPAddressControl();
            this.cameraIPaddress = new IPAddressControlLib.IPAddressControl();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.update_camera_button = new System.Windows.Forms.Button();
            this.progressGroupbox = new System.Windows.Forms.GroupBox();
            this.activityDescriptionLabel = new System.Windows.Forms.Label();
            this.progressPercent = new System.Windows.Forms.Label();
            this.velvavio_logo = new System.Windows.Forms.PictureBox();
            this.flashCameraButtonToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.browseButtonTip = new System.Windows.Forms.ToolTip(this.components);
            this.helpLabel = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.software_package_groupbox.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.serial_settings_groupbox.SuspendLayout();
            this.ipsettings_groupbox.SuspendLayout();
            this.progressGroupbox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.velvavio_logo)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // camera_address_label
            // 
            this.camera_address_label.AutoSize = true;
            this.camera_address_label.Location = new System.Drawing.Point(9, 49);
            this.camera_address_label.Name = "camera_address_label";
            this.camera_address_label.Size = new System.Drawing.Size(101, 13);
            this.camera_address_label.TabIndex = 2;
            this.camera_address_label.Text = "Camera IP Address";
            // 
            // pc_ip_address_label
            // 
            this.pc_ip_address_label.AutoSize = true;
            this.pc_ip_address_label.Location = new System.Drawing.Point(9, 26);
            this.pc_ip_address_label.Name = "pc_ip_address_label";
            this.pc_ip_address_label.Size = new System.Drawing.Size(76, 13);
            this.pc_ip_address_label.TabIndex = 3;
            this.pc_ip_address_label.Text = "PC IP Address";
            // 
            // camera_update_browse_button
            // 
            this.camera_update_browse_button.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.camera_update_browse_button.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.camera_update_browse_button.ForeColor = System.Drawing.SystemColors.ControlText;
            this.camera_update_browse_button.Location = new System.Drawing.Point(9, 29);
            this.camera_update_browse_button.Name = "camera_update_browse_button";
            this.camera_update_browse_button.Size = new System.Drawing.Size(88, 62);
            this.camera_update_browse_button.TabIndex = 4;
            this.camera_update_browse_button.Text = "Browse";
            this.browseButtonTip.SetToolTip(this.camera_update_browse_button, "Select the update package you wish to upgrade the camera with. \r\n\r\nThis needs to b" +
        "e in a TFTP shared folder...");
            this.camera_update_browse_button.UseVisualStyleBackColor = false;
            this.camera_update_browse_button.Click += new System.EventHandler(this.camera_update_browse_button_Click);
            // 
            // software_package_groupbox
            // 
            this.software_package_groupbox.Controls.Add(this.groupBox1);
            this.software_package_groupbox.Controls.Add(this.camera_update_browse_button);
            this.software_package_groupbox.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.software_package_groupbox.Location = new System.Drawing.Point(12, 230);
            this.software_package_groupbox.Name = "software_package_groupbox";
            this.software_package_groupbox.Size = new System.Drawing.Size(442, 98);
            this.software_package_groupbox.TabIndex = 6;
            this.software_package_groupbox.TabStop = false;
            this.software_package_groupbox.Text = "Software Package";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.updateFileName);
            this.groupBox1.Controls.Add(this.software_package_size);
            this.groupBox1.Controls.Add(this.binFilenameLabel);
            this.groupBox1.Controls.Add(this.binImage_size_label);
            this.groupBox1.Location = new System.Drawing.Point(103, 21);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(332, 70);
            this.groupBox1.TabIndex = 4;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Image Details";
            // 
            // updateFileName
            // 
            this.updateFileName.AutoSize = true;
            this.updateFileName.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.updateFileName.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.updateFileName.Location = new System.Drawing.Point(69, 45);
            this.updateFileName.Name = "updateFileName";
            this.updateFileName.Size = new System.Drawing.Size(51, 13);
            this.updateFileName.TabIndex = 9;
            this.updateFileName.Text = "filename";
            this.updateFileName.Visible = false;
            // 
            // software_package_size
            // 
            this.software_package_size.AutoSize = true;
            this.software_package_size.Enabled = false;
            this.software_package_size.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.software_package_size.Location = new System.Drawing.Point(69, 20);
            this.software_package_size.Name = "software_package_size";
            this.software_package_size.Size = new System.Drawing.Size(70, 13);
            this.software_package_size.TabIndex = 7;
            this.software_package_size.Text = "packageSize";
            this.software_package_size.Visible = false;
            // 
            // binFilenameLabel
            // 
            this.binFilenameLabel.AutoSize = true;
            this.binFilenameLabel.Location = new System.Drawing.Point(6, 45);
            this.binFilenameLabel.Name = "binFilenameLabel";
            this.binFilenameLabel.Size = new System.Drawing.Size(56, 13);
            this.binFilenameLabel.TabIndex = 8;
            this.binFilenameLabel.Text = "Filename:";
            // 
            // binImage_size_label
            // 
            this.binImage_size_label.AutoSize = true;
            this.binImage_size_label.Location = new System.Drawing.Point(6, 20);
            this.binImage_size_label.Name = "binImage_size_label";
            this.binImage_size_label.Size = new System.Drawing.Size(30, 13);
            this.binImage_size_label.TabIndex = 6;
            this.binImage_size_label.Text = "Size:";
            // 
            // serial_settings_groupbox
            // 
            this.serial_settings_groupbox.Controls.Add(this.serial_baud_rate_label);
            this.serial_settings_groupbox.Controls.Add(this.baudrate_comboBox);
            this.serial_settings_groupbox.Controls.Add(this.com_port_label);
            this.serial_settings_groupbox.Controls.Add(this.com_port_combobox);
            this.serial_settings_groupbox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.serial_settings_groupbox.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.serial_settings_groupbox.Location = new System.Drawing.Point(12, 137);
            this.serial_settings_groupbox.Name = "serial_settings_groupbox";
            this.serial_settings_groupbox.Size = new System.Drawing.Size(442, 87);
            this.serial_settings_groupbox.TabIndex = 8;
            this.serial_settings_groupbox.TabStop = false;
            this.serial_settings_groupbox.Text = "Serial Settings";
            // 
            // serial_baud_rate_label
            // 
            this.serial_baud_rate_label.AutoSize = true;
            this.serial_baud_rate_label.Location = new System.Drawing.Point(9, 52);
            this.serial_baud_rate_label.Name = "serial_baud_rate_label";
            this.serial_baud_rate_label.Size = new System.Drawing.Size(60, 13);
            this.serial_baud_rate_label.TabIndex = 3;
            this.serial_baud_rate_label.Text = "Baud Rate";
            // 
            // baudrate_comboBox
            // 
            this.baudrate_comboBox.FormattingEnabled = true;
            this.baudrate_comboBox.Items.AddRange(new object[] {
            "4800",
            "9600",
            "19200",
            "38400",
            "57600",
            "115200"});
            this.baudrate_comboBox.Location = new System.Drawing.Point(314, 49);
            this.baudrate_comboBox.Name = "baudrate_comboBox";
            this.baudrate_comboBox.Size = new System.Drawing.Size(121, 21);
            this.baudrate_comboBox.TabIndex = 2;
            this.baudrate_comboBox.SelectedIndexChanged += new System.EventHandler(this.baudrate_comboBox_SelectedIndexChanged);
            // 
            // com_port_label
            // 
            this.com_port_label.AutoSize = true;
            this.com_port_label.Location = new System.Drawing.Point(9, 30);
            this.com_port_label.Name = "com_port_label";
            this.com_port_label.Size = new System.Drawing.Size(88, 13);
            this.com_port_label.TabIndex = 1;
            this.com_port_label.Text = "Serial COM Port";
            // 
            // com_port_combobox
            // 
            this.com_port_combobox.ForeColor = System.Drawing.SystemColors.WindowFrame;
            this.com_port_combobox.FormattingEnabled = true;
            this.com_port_combobox.Items.AddRange(new object[] {
            "4800",
            "9600",
            "19200",
            "38400",
            "57600",
            "115200"});
            this.com_port_combobox.Location = new System.Drawing.Point(314, 22);
            this.com_port_combobox.Name = "com_port_combobox";
            this.com_port_combobox.Size = new System.Drawing.Size(121, 21);
            this.com_port_combobox.TabIndex = 0;
            this.com_port_combobox.SelectedIndexChanged += new System.EventHandler(this.com_port_combobox_SelectedIndexChanged);
            // 
            // ipsettings_groupbox
            // 
            this.ipsettings_groupbox.Controls.Add(this.pcIPaddress);
            this.ipsettings_groupbox.Controls.Add(this.cameraIPaddress);
            this.ipsettings_groupbox.Controls.Add(this.camera_address_label);
            this.ipsettings_groupbox.Controls.Add(this.pc_ip_address_label);
            this.ipsettings_groupbox.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ipsettings_groupbox.Location = new System.Drawing.Point(12, 53);
            this.ipsettings_groupbox.Name = "ipsettings_groupbox";
            this.ipsettings_groupbox.Size = new System.Drawing.Size(442, 78);
            this.ipsettings_groupbox.TabIndex = 9;
            this.ipsettings_groupbox.TabStop = false;
            this.ipsettings_groupbox.Text = "IP Settings";
            // 
            // pcIPaddress
            // 
            this.pcIPaddress.AllowInternalTab = false;
            this.pcIPaddress.AutoHeight = true;
            this.pcIPaddress.BackColor = System.Drawing.SystemColors.Window;
            this.pcIPaddress.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.pcIPaddress.Cursor = System.Windows.Forms.Cursors.IBeam;
            this.pcIPaddress.Enabled = false;
            this.pcIPaddress.ForeColor = System.Drawing.SystemColors.WindowText;
            this.pcIPaddress.Location = new System.Drawing.Point(314, 18);
            this.pcIPaddress.MinimumSize = new System.Drawing.Size(84, 22);
            this.pcIPaddress.Name = "pcIPaddress";
            this.pcIPaddress.ReadOnly = false;
            this.pcIPaddress.Size = new System.Drawing.Size(121, 22);
            this.pcIPaddress.TabIndex = 6;
            this.pcIPaddress.Text = "...";
            // 
            // cameraIPaddress
            // 
            this.cameraIPaddress.AllowInternalTab = false;
            this.cameraIPaddress.AutoHeight = true;
            this.cameraIPaddress.BackColor = System.Drawing.SystemColors.Window;
            this.cameraIPaddress.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.cameraIPaddress.Cursor = System.Windows.Forms.Cursors.IBeam;
            this.cameraIPaddress.ForeColor = System.Drawing.SystemColors.WindowText;
            this.cameraIPaddress.Location = new System.Drawing.Point(314, 46);
            this.cameraIPaddress.MinimumSize = new System.Drawing.Size(84, 22);
            this.cameraIPaddress.Name = "cameraIPaddress";
            this.cameraIPaddress.ReadOnly = false;
            this.cameraIPaddress.Size = new System.Drawing.Size(121, 22);
            this.cameraIPaddress.TabIndex = 5;
            this.cameraIPaddress.Text = "...";
            this.cameraIPaddress.TextChanged += new System.EventHandler(this.cameraIPaddress_TextChanged);
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(6, 47);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(429, 28);
            this.progressBar1.TabIndex = 10;
            // 
            // update_camera_button
            // 
            this.update_camera_button.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.update_camera_button.Enabled = false;
            this.update_camera_button.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.update_camera_button.Font = new System.Drawing.Font("Segoe UI", 17.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.update_camera_button.Location = new System.Drawing.Point(11, 334);
            this.update_camera_button.Name = "update_camera_button";
            this.update_camera_button.Size = new System.Drawing.Size(442, 87);
            this.update_camera_button.TabIndex = 12;
            this.update_camera_button.Text = "Update Camera";
            this.flashCameraButtonToolTip.SetToolTip(this.update_camera_button, "The camera IP address, serial settings and update package must be selected before" +
        " flashing");
            this.update_camera_button.UseVisualStyleBackColor = false;
            this.update_camera_button.Click += new System.EventHandler(this.update_camera_button_Click);
            // 
            // progressGroupbox
            // 
            this.progressGroupbox.Controls.Add(this.activityDescriptionLabel);
            this.progressGroupbox.Controls.Add(this.progressPercent);
            this.progressGroupbox.Controls.Add(this.progressBar1);
            this.progressGroupbox.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.progressGroupbox.Location = new System.Drawing.Point(12, 427);
            this.progressGroupbox.Name = "progressGroupbox";
            this.progressGroupbox.Size = new System.Drawing.Size(442, 89);
            this.progressGroupbox.TabIndex = 14;
            this.progressGroupbox.TabStop = false;
            this.progressGroupbox.Text = "Progress";
            // 
            // activityDescriptionLabel
            // 
            this.activityDescriptionLabel.AutoSize = true;
            this.activityDescriptionLabel.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.activityDescriptionLabel.Location = new System.Drawing.Point(51, 22);
            this.activityDescriptionLabel.Name = "activityDescriptionLabel";
            this.activityDescriptionLabel.Size = new System.Drawing.Size(80, 13);
            this.activityDescriptionLabel.TabIndex = 12;
            this.activityDescriptionLabel.Text = "currentActivity";
            this.activityDescriptionLabel.Visible = false;
            // 
            // progressPercent
            // 
            this.progressPercent.AutoSize = true;
            this.progressPercent.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.progressPercent.Location = new System.Drawing.Point(9, 22);
            this.progressPercent.Name = "progressPercent";
            this.progressPercent.Size = new System.Drawing.Size(52, 13);
            this.progressPercent.TabIndex = 11;
            this.progressPercent.Text = "progress";
            this.progressPercent.Visible = false;
            // 
            // velvavio_logo
            // 
            this.velvavio_logo.ErrorImage = ((System.Drawing.Image)(resources.GetObject("velvavio_logo.ErrorImage")));
            this.velvavio_logo.Image = ((System.Drawing.Image)(resources.GetObject("velvavio_logo.Image")));
            this.velvavio_logo.InitialImage = ((System.Drawing.Image)(resources.GetObject("velvavio_logo.InitialImage")));
            this.velvavio_logo.Location = new System.Drawing.Point(12, 12);
            this.velvavio_logo.Name = "velvavio_logo";
            this.velvavio_logo.Size = new System.Drawing.Size(187, 35);
            this.velvavio_logo.TabIndex = 15;
            this.velvavio_logo.TabStop = false;
            this.velvavio_logo.Click += new System.EventHandler(this.velvavio_logo_click);
            // 
            // flashCameraButtonToolTip
            // 
            this.flashCameraButtonToolTip.ShowAlways = true;
            this.flashCameraButtonToolTip.ToolTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            this.flashCameraButtonToolTip.ToolTipTitle = "Update Camera";
            // 
            // browseButtonTip
            // 
            this.browseButtonTip.ToolTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            this.browseButtonTip.ToolTipTitle = "Select Update Package (*.jalnevex)";
            // 
            // helpLabel
            // 
            this.helpLabel.AutoSize = true;
            this.helpLabel.Font = new System.Drawing.Font("Segoe UI", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.helpLabel.ForeColor = System.Drawing.SystemColors.WindowText;
            this.helpLabel.Location = new System.Drawing.Point(5, 2);
            this.helpLabel.Name = "helpLabel";
            this.helpLabel.Size = new System.Drawing.Size(23, 12);
            this.helpLabel.TabIndex = 16;
            this.helpLabel.Text = "Help";
            this.helpLabel.Click += new System.EventHandler(this.helpLabel_Click);
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.Window;
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.helpLabel);
            this.panel1.ForeColor = System.Drawing.SystemColors.ControlDark;
            this.panel1.Location = new System.Drawing.Point(418, 35);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(35, 20);
            this.panel1.TabIndex = 17;
            // 
            // main_screen
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.ClientSize = new System.Drawing.Size(465, 528);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.velvavio_logo);
            this.Controls.Add(this.progressGroupbox);
            this.Controls.Add(this.update_camera_button);
            this.Controls.Add(this.ipsettings_groupbox);
            this.Controls.Add(this.serial_settings_groupbox);
            this.Controls.Add(this.software_package_groupbox);
            this.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ForeColor = System.Drawing.SystemColors.ControlText;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "main_screen";
            this.Text = "Camera Updater";
            this.software_package_groupbox.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.serial_settings_groupbox.ResumeLayout(false);
            this.serial_settings_groupbox.PerformLayout();
            this.ipsettings_groupbox.ResumeLayout(false);
            this.ipsettings_groupbox.PerformLayout();
            this.progressGroupbox.ResumeLayout(false);
            this.progressGroupbox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.velvavio_logo)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion






    }
}
