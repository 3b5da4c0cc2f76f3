/*
 * Child dialog whose OK button sets DialogResult to true, which closes the window and reports
 * acceptance to the caller.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace SimpleSmoothStreaming
{
    public partial class MessageChildWindow : ChildWindow
    {
        public string Message { get; set; }

        public MessageChildWindow()
        {
            InitializeComponent();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
