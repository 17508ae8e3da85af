/*
 * Lists the devices of an AutomapEnumerator as list view rows showing an image and a name, and
 * rebuilds them whenever the enumerator reports a change. Assigning DeviceEnumerator subscribes to
 * ListChanged and fills the list at once; later notifications queue DeviceListUpdate on the
 * dispatcher. The selection is kept by position rather than by device. Every selection change is
 * raised as the bubbling SelChanged event, and unlike DeviceCombo no flag mutes the changes a
 * rebuild makes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Hardcodet.Wpf.TaskbarNotification;
using AutomapServerATLLib;

namespace AutomapServerGUI
{
    public partial class DeviceList : UserControl
    {
        public static readonly RoutedEvent SelChangedEvent = EventManager.RegisterRoutedEvent("SelChanged",
                                                                                              RoutingStrategy.Bubble,
                                                                                              typeof (RoutedEventHandler),
                                                                                              typeof (DeviceList));

        public event RoutedEventHandler SelChanged
        {
            add { AddHandler(SelChangedEvent, value); }
            remove { RemoveHandler(SelChangedEvent, value); }
        }

        private AutomapEnumerator _DeviceEnumerator;
        public AutomapEnumerator DeviceEnumerator
        {
            get { return _DeviceEnumerator; }
            set
            {
                _DeviceEnumerator = value;
                _DeviceEnumerator.ListChanged += _DeviceEnumerator_DeviceListChanged;
                DeviceListUpdate(this);
            }
        }

      
       public  DeviceList()
        {
            InitializeComponent();
        }
        
       /// <summary>
       /// Each row is a horizontal stack of a 100 by 100 image and a vertically centred name, both
       /// with 3-unit margins; the Tag keeps the name string, not the device object.
       /// </summary>
       private void AddDeviceToListBox(string Name, string sPath)
       {
           ListViewItem NewItem = new ListViewItem();

           StackPanel HorizStack = new StackPanel();
           HorizStack.Orientation = Orientation.Horizontal;

           TextBlock TextBlk = new TextBlock();
           TextBlk.Text = Name;
           TextBlk.VerticalAlignment = VerticalAlignment.Center;


           Image Img = new Image();
           // The path arrives from DeviceListUpdate already prefixed with "../Images/" and is
           // treated as a relative URI.
           Uri uri = new Uri(sPath, UriKind.Relative);
           Img.Source = new System.Windows.Media.Imaging.BitmapImage(uri);
           Img.Width = Img.Height = 100;

           TextBlk.Margin = Img.Margin = new Thickness(3);

           HorizStack.Children.Add(Img);
           HorizStack.Children.Add(TextBlk);

           NewItem.Content = HorizStack;
           NewItem.Tag = Name;

           DeviceListView.Items.Add(NewItem);
       }

       public void DeviceListUpdate(object sender)
        {
            if (_DeviceEnumerator == null)
                    return;

            // The old position is remembered rather than the device, so after a rebuild the same
            // index is selected even if a different device now sits there; with no previous
            // selection (-1) the first row is chosen.
            int nPreviousIndex = DeviceListView.SelectedIndex;

            DeviceListView.Items.Clear();

            for (int i = 0; i < _DeviceEnumerator.GetCount(); i++)
            {
                AutomapDeviceATL pDevice = _DeviceEnumerator.GetItem(i) as AutomapDeviceATL;

                if (pDevice != null)
                {
                    string Name = pDevice.GetName();
                    string ImageName = pDevice.GetImageName();

                    AddDeviceToListBox(Name, "../Images/" + ImageName);
                }
            }
            if (nPreviousIndex < 0) 
                nPreviousIndex = 0;

            DeviceListView.SelectedIndex = nPreviousIndex;

            // When the enumerator has no devices, a hint text is shown in place of the empty list;
            // otherwise the hint is cleared.
            if (_DeviceEnumerator.GetCount() == 0)
                NoDevicesTextBlock.Text = "Your devices will appear here when plugged in";
            else
                NoDevicesTextBlock.Text = "";
        }


        private void _DeviceEnumerator_DeviceListChanged()
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                                      new Action<object>(DeviceListUpdate), this);
         }


        private void DeviceListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            RaiseEvent(new RoutedEventArgs(DeviceList.SelChangedEvent));
        }
    }
}
