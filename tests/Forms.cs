using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TelvaVio;
using Xunit;

// The tests share the registry key and the virtual serial ports: they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PelrebexDownloader.Tests
{
    // Opens PelrebexForm as the program does and reaches its controls by name.
    static class Forms
    {
        public static PelrebexForm Open()
        {
            PelrebexForm form = new PelrebexForm();
            form.Show();
            return form;
        }

        public static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true)[0];
        }

        public static string Status(Form form)
        {
            return Find<TextBox>(form, "tb_status").Text;
        }

        public static void Download(Form form)
        {
            Find<Button>(form, "btn_Download").PerformClick();
        }

        // Clicks Download, and closes the message box that the form shows meanwhile.
        public static void DownloadPastMessageBox(Form form)
        {
            using (Timer timer = new Timer { Interval = 200 })
            {
                timer.Tick += (sender, e) => Application.OpenForms.Cast<Form>().LastOrDefault(open => open.Modal)?.Close();
                timer.Start();
                Download(form);
            }
        }

        // A mouse click on the port name list.
        public static ComboBox ClickPortList(Form form)
        {
            ComboBox ports = Find<ComboBox>(form, "cmb_com");
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(ports, new object[] { EventArgs.Empty });
            return ports;
        }
    }
}
