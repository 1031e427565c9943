// Stand-in for the Windows Media Player control, which cannot be had here: it shows the name of the
// file it would play, reports a missing file through ErrorOccurred, and its clicks raise Click.
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace WMPControl
{
    public class WMPControl : UserControl
    {
        private readonly Label _label = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter };
        private string _source;

        public event Action<string> ErrorOccurred;

        public WMPControl()
        {
            Controls.Add(_label);
            _label.Click += (sender, e) => OnClick(e);
        }

        /// <summary>
        /// A file path or a file URI.
        /// </summary>
        public string Source
        {
            get { return _source; }
            set
            {
                _source = value;
                _label.Text = Path.GetFileName(FilePath);
            }
        }

        public int Volume { get; set; } = 100;

        private string FilePath
        {
            get { return Uri.TryCreate(_source, UriKind.Absolute, out var uri) && uri.IsFile ? uri.LocalPath : _source; }
        }

        public void Play()
        {
            if (!File.Exists(FilePath))
                ErrorOccurred?.Invoke("Arquivo não encontrado: " + FilePath);
        }

        public void Stop()
        {
        }
    }
}
