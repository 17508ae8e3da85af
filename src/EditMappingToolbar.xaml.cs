/*
 * Hosts a toolbar whose buttons each carry a numeric command id in their Tag, republished through
 * the _ButtonPressed event so the owner decides what each command does. The owner also calls
 * UpdatePageButtonState to enable or disable the page up and page down buttons and swap in
 * matching images for the current page position.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Controls;

namespace AutomapServerGUI
{
    /// <summary>
    /// Interaction logic for EditMappingToolbar.xaml
    /// </summary>
    public partial class EditMappingToolbar : UserControl
    {
        public delegate void ButtonPressed(int CommandID);
        public event ButtonPressed _ButtonPressed;

        public EditMappingToolbar()
        {
            InitializeComponent();
        }

        private void OnToolbarButtonClick(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (button != null)
            {
                string value = button.Tag as string;
                if ((value != null) && (_ButtonPressed != null))
                {
                    // The Tag string is parsed with Convert.ToInt32, so a non-numeric tag throws
                    // here rather than being skipped.
                    _ButtonPressed(Convert.ToInt32(value));
                }
            }
        }

        /// <summary>
        /// Pages are one-based; for CurrentPage 3 and MaxPages 3, page down is enabled and page up
        /// disabled, while with MaxPages 1 both are disabled.
        /// </summary>
        internal void UpdatePageButtonState(int CurrentPage, int MaxPages)
        {
            if (CurrentPage == 1)
            {
                PageDownButton.IsEnabled = false;
                Uri uri = new Uri("../images/page_down_disabled.png", UriKind.Relative);
                // The disabled state also swaps the image, so appearance does not rely on the
                // button's own disabled styling.
                PageDownButtonImage.Source = new BitmapImage(uri);
            }
            else
            {
                PageDownButton.IsEnabled = true;
                Uri uri = new Uri("../images/page_down.png", UriKind.Relative);
                PageDownButtonImage.Source = new BitmapImage(uri);            
            }

            // Page up stays enabled only while another page exists above the current one.
            if (CurrentPage < MaxPages)
            {
                PageUpButton.IsEnabled = true;
                Uri uri = new Uri("../images/page_up.png", UriKind.Relative);
                PageUpButtonImage.Source = new BitmapImage(uri); 
            }
            else
            {
                PageUpButton.IsEnabled = false;
                Uri uri = new Uri("../images/page_up_disabled.png", UriKind.Relative);
                PageUpButtonImage.Source = new BitmapImage(uri); 
            }
            
        }
    }
}
