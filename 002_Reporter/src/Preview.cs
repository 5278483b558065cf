using System;
using System.Windows.Forms;
using FastReport.Preview;

namespace Reporter
{
    /// <summary>
    /// The window ShowPrepared runs: shows the prepared report in the engine's preview control.
    /// Success tells whether it was shown; otherwise _sLastError holds the reason and the window
    /// closes at once.
    /// </summary>
    public class Preview : Form
    {
        public FastReport.Report _report;
        public bool Success;
        public string _sLastError;
        PreviewControl _previewControl = new PreviewControl();

        public Preview()
        {
            Text = "Preview";
            Width = 900;
            Height = 700;
            _previewControl.Dock = DockStyle.Fill;
            Controls.Add(_previewControl);
            Load += Preview_Load;
        }

        void Preview_Load(object sender, EventArgs e)
        {
            try
            {
                _report.Preview = _previewControl;
                _report.ShowPrepared();
                Success = true;
            }
            catch (Exception ex)
            {
                _sLastError = ex.Message;
                BeginInvoke(new MethodInvoker(Close));
            }
        }
    }
}
