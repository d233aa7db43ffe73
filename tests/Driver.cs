using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace CameraUpdater.Tests
{
    /// <summary>
    /// Makes and shows main_screen as Program does, reaches its private members by reflection,
    /// and answers the message boxes and the file dialog that it opens, as a user would.
    /// </summary>
    class Driver : IDisposable
    {
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;

        public readonly main_screen Form = new main_screen();
        /// <summary>Each message box shown, as "caption: text".</summary>
        public readonly List<String> Boxes = new List<String>();
        /// <summary>The file that the next file dialog is answered with.</summary>
        public String FileToChoose;
        readonly HashSet<Form> answered = new HashSet<Form>();
        readonly System.Windows.Forms.Timer answerer = new System.Windows.Forms.Timer();

        public Driver()
        {
            Form.Show();
            answerer.Interval = 100;
            answerer.Tick += (sender, e) => answer();
            answerer.Start();
            Pump(() => false, 0.5);
        }

        public T Get<T>(String name)
        {
            return (T)typeof(main_screen).GetField(name, Members).GetValue(Form);
        }

        public Object Call(String name, params Object[] arguments)
        {
            return typeof(main_screen).GetMethod(name, Members).Invoke(Form, arguments);
        }

        /// <summary>A button is pressed only while it is enabled; a logo or label is clicked.</summary>
        public void Click(String name)
        {
            Control control = Get<Control>(name);
            if (control is Button)
            {
                ((Button)control).PerformClick();
            }
            else
            {
                typeof(Control).GetMethod("OnClick", Members).Invoke(control, new Object[] { EventArgs.Empty });
            }
        }

        /// <summary>Runs the form's messages until the condition holds or the time is up.</summary>
        public Boolean Pump(Func<Boolean> until, double seconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!until() && watch.Elapsed.TotalSeconds < seconds)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return until();
        }

        /// <summary>Choose a setting from the list, then type the camera address.</summary>
        public void Set(String comPort, String baudRate, String package, String cameraIP)
        {
            if (comPort != null)
            {
                Get<ComboBox>("com_port_combobox").Text = comPort;
            }
            if (baudRate != null)
            {
                Get<ComboBox>("baudrate_comboBox").SelectedItem = baudRate;
            }
            if (package != null)
            {
                FileToChoose = package;
                Click("camera_update_browse_button");
            }
            if (cameraIP != null)
            {
                Get<Control>("cameraIPaddress").Text = cameraIP;
            }
        }

        void answer()
        {
            foreach (Form open in Application.OpenForms.Cast<Form>().ToArray())
            {
                if (answered.Contains(open) || !open.Visible)
                {
                    continue;
                }
                Type type = open.GetType();
                if (type.Name == "MessageBoxForm")
                {
                    answered.Add(open);
                    Boxes.Add(open.Text + ": " + type.GetField("msgbox_text", Members).GetValue(open));
                    open.BeginInvoke((Action)(() => open.DialogResult = DialogResult.OK));
                }
                else if (type.Name == "DialogForm" && FileToChoose != null)
                {
                    answered.Add(open);
                    Object dialog = type.GetField("owner", Members).GetValue(open);
                    ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", Members).GetValue(dialog)).Text = FileToChoose;
                    ((Button)typeof(FileDialog).GetField("openSaveButton", Members).GetValue(dialog)).PerformClick();
                }
            }
        }

        public void Dispose()
        {
            answerer.Stop();
            Form.Close();
            Form.Dispose();
        }
    }
}
