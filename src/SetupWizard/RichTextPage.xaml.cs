/*
 * Displays a setup-guide page by loading an RTF file into the RichTextDisplay document when the
 * control loads, with RTFFileName set beforehand as a URI string. LoadRTF shows a message box for
 * a missing or unreadable file and returns whether loading succeeded.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace AutomapServerGUI.SetupWizard
{
    /// <summary>
    /// Interaction logic for RichTextPage.xaml
    /// </summary>
    public partial class RichTextPage : UserControl
    {
        private string _RTFFileName;

        public string RTFFileName
        {
            get { return _RTFFileName; }
            set { _RTFFileName = value;}
        }

        public RichTextPage()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Load the File and inspect for possible problems            
            if (_RTFFileName != null)
            {
                // new Uri throws on a relative string, so the name must be an absolute URI such as
                // a file URI; LocalPath turns it into a file-system path.
                Uri fileURI = new Uri(_RTFFileName);
                LoadRTF(fileURI.LocalPath);
            }
        }


        public bool LoadRTF(string RTFFile)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            bool Loaded = false;

            if (File.Exists(RTFFile)) 
            {
                // The range spans the whole document, so a successful load replaces any existing
                // content.
                TextRange oTextRange = new TextRange(this.RichTextDisplay.Document.ContentStart, this.RichTextDisplay.Document.ContentEnd);
                try
                {
                    using (FileStream oFileStream = new FileStream(RTFFile, FileMode.Open, FileAccess.Read))
                    {
                        oTextRange.Load(oFileStream, DataFormats.Rtf);
                    }
                    Loaded = true;
                }
                catch
                {
                    MessageBox.Show("The following page could not be opened from the setup guide: " + RTFFile);
                } 
            }
            else
            {
                MessageBox.Show("The following page could not be found in the setup guide: " + RTFFile);
            }

            // The wait cursor is cleared on every path that reaches here, including both failure
            // messages.
            Mouse.OverrideCursor = null;
            return Loaded;
        }
	}
}
