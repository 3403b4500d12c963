/*
 * Lets the user pick one device from a list received as text, either to replace it or to register
 * a new device. The constructor splits the text into a dictionary keyed by UUID and fills five
 * radio button and label slots. load_more_devices pages through the later entries, using
 * currentDeviceIndex, which both methods share. replace_device maps the checked button's text back
 * to a UUID by name and sends an authentication command with the stored user name and password;
 * new_device sends one that names no device. A reply status of 1 moves on to the SelectUser page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace TelroTor
{
    /// <summary>
    /// Interaction logic for ReplaceDevice.xaml
    /// </summary>
    public partial class ReplaceDevice : Page
    {
        /// <summary>
        /// One parsed record of the device list, stored by value in deviceTypeList.
        /// </summary>
        public struct Device
        {
            public string UUID;
            public string name;
            public string type;
        }

        /// <summary>
        /// Unlike the copy in SetupValtedorFilter, a match at index 0 also returns "", so a record
        /// or field that starts with its separator ends parsing early.
        /// </summary>
        public string before(string input, string pos)
        {
            int index = input.IndexOf(pos);
            if (index <=0) return "";
            return input.Substring(0, index);
        }
        /// <summary>
        /// Returns the text after the first pos, so after("Phone,Tablet", ",") gives "Tablet"; it
        /// returns "" when pos is missing or starts the input.
        /// </summary>
        public string after(string input, string pos)
        {
            int index = input.IndexOf(pos);
            if (index <= 0) return "";
            return input.Substring(index + pos.Length);
        }

        /// <summary>
        /// Keyed by UUID, so two records with the same UUID make Add throw an ArgumentException.
        /// </summary>
        Dictionary<string, Device> deviceTypeList = new Dictionary<string, Device>();
        private string deviceList;
        private string userName;
        private string password;
        private int deviceCount;
        private int deviceIndex;
        /// <summary>
        /// Position in deviceTypeList of the next device to show. It starts at 0 and is shared by
        /// the constructor and load_more_devices.
        /// </summary>
        public int currentDeviceIndex;
        public ReplaceDevice()
        {
            InitializeComponent();
        }

        public ReplaceDevice(string deviceList, string userName, string password)
        {
            this.deviceList = deviceList;
            this.userName = userName;
            this.password = password;
            InitializeComponent();
            // Records have the form "UUID,name,type;". For "a1,Phone,Tablet;b2,Watch,Wear;" the
            // first pass gives UUID "a1", name "Phone" and type "Tablet", and leaves
            // "b2,Watch,Wear;". A last record with no ";" yields empty fields; after then returns
            // "", so the loop ends. An empty list shows no slots.
            string args = deviceList;
            string arg;
            int count = 0;
            // One struct is reused for every record. Add stores a copy, so overwriting its fields
            // does not change entries already added.
            Device adevice = new Device();
            while (args.Length != 0)
            {
                arg = before(args, ";");
                adevice.UUID = before(arg, ",");
                arg = after(arg, ",");
                adevice.name = before(arg, ",");
                arg = after(arg, ",");
                adevice.type = arg;
                args = after(args, ";");
                count++;
                deviceTypeList.Add(adevice.UUID, adevice);
            }

            // The "More devices" button appears only when there are more devices than the 5 that
            // fit on the first screen.
            if (deviceTypeList.Count() > 5)
                loadMoreDevicesButton.Visibility = System.Windows.Visibility.Visible;

            // Fills slots 1 to 5 with the first five entries. The slot number is
            // currentDeviceIndex % 5 + 1, and the break stops the loop after five entries.
            foreach (KeyValuePair<string, Device> pair in deviceTypeList)
            {
                if (currentDeviceIndex % 5 == 0)
                {
                    radioButton1.Content = pair.Value.name;
                    radioButton1.Visibility = System.Windows.Visibility.Visible;
                    label1.Content = pair.Value.type;
                    label1.Visibility = System.Windows.Visibility.Visible;
                }
                else if (currentDeviceIndex % 5 == 1)
                {
                    radioButton2.Content = pair.Value.name;
                    radioButton2.Visibility = System.Windows.Visibility.Visible;
                    label2.Content = pair.Value.type;
                    label2.Visibility = System.Windows.Visibility.Visible;
                }
                else if (currentDeviceIndex % 5 == 2)
                {
                    radioButton3.Content = pair.Value.name;
                    radioButton3.Visibility = System.Windows.Visibility.Visible;
                    label3.Content = pair.Value.type;
                    label3.Visibility = System.Windows.Visibility.Visible;
                }
                else if (currentDeviceIndex % 5 == 3)
                {
                    radioButton4.Content = pair.Value.name;
                    radioButton4.Visibility = System.Windows.Visibility.Visible;
                    label4.Content = pair.Value.type;
                    label4.Visibility = System.Windows.Visibility.Visible;
                }
                else if (currentDeviceIndex % 5 == 4)
                {
                    radioButton5.Content = pair.Value.name;
                    radioButton5.Visibility = System.Windows.Visibility.Visible;
                    label5.Content = pair.Value.type;
                    label5.Visibility = System.Windows.Visibility.Visible;
                }
                currentDeviceIndex++;
                if (currentDeviceIndex == 5)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Shows the next five devices after currentDeviceIndex, reusing slots by index % 5. With 7
        /// devices, slots 1 and 2 get devices 6 and 7, and slots 3 to 5 keep their old text.
        /// </summary>
        private void load_more_devices(object sender, RoutedEventArgs e)
        {
            // localIndex counts the skipped entries, so filling resumes at currentDeviceIndex.
            int localIndex = 0;
            // Start of this page; the loop stops once five devices past it are shown.
            int currentDeviceIndexTmp = currentDeviceIndex;
            foreach (KeyValuePair<string, Device> pair in deviceTypeList)
            {
                if (localIndex < currentDeviceIndex)
                {
                    localIndex++;
                    continue;
                }

                // Only Content changes here. Slots the constructor left hidden stay hidden.
                if (currentDeviceIndex % 5 == 0)
                {
                    radioButton1.Content = pair.Value.name;
                    label1.Content = pair.Value.type;
                }
                else if (currentDeviceIndex % 5 == 1)
                {
                    radioButton2.Content = pair.Value.name;
                    label2.Content = pair.Value.type;
                }
                else if (currentDeviceIndex % 5 == 2)
                {
                    radioButton3.Content = pair.Value.name;
                    label3.Content = pair.Value.type;
                }
                else if (currentDeviceIndex % 5 == 3)
                {
                    radioButton4.Content = pair.Value.name;
                    label4.Content = pair.Value.type;
                }
                else if (currentDeviceIndex % 5 == 4)
                {
                    radioButton5.Content = pair.Value.name;
                    label5.Content = pair.Value.type;
                }
                currentDeviceIndex++;
                // After the last device the index wraps to 0, so the next click shows the first
                // five again. With 7 devices, the first screen sets the index to 5; one click
                // shows devices 6 and 7 and resets it to 0.
                if (currentDeviceIndex >= deviceTypeList.Count)
                {
                    currentDeviceIndex = 0;
                    break;
                }
                if (currentDeviceIndex >= currentDeviceIndexTmp + 5)
                {
                    break;
                }
            }
        }

        private void replace_device(object sender, RoutedEventArgs e)
        {
            string UUID = "";
            string replaceDeviceName = "";
            // Takes the first checked button in slot order. With none checked, the name stays "".
            if (radioButton1.IsChecked.Value)
            {
                replaceDeviceName = radioButton1.Content.ToString();
            }
            else if (radioButton2.IsChecked.Value)
            {
                replaceDeviceName = radioButton2.Content.ToString();
            }
            else if (radioButton3.IsChecked.Value)
            {
                replaceDeviceName = radioButton3.Content.ToString();
            }
            else if (radioButton4.IsChecked.Value)
            {
                replaceDeviceName = radioButton4.Content.ToString();
            }
            else if (radioButton5.IsChecked.Value)
            {
                replaceDeviceName = radioButton5.Content.ToString();
            }

            // The match is by displayed name, so the first device with that name supplies the
            // UUID.
            foreach (KeyValuePair<string, Device> pair in deviceTypeList)
            {
                if (replaceDeviceName.Equals(pair.Value.name))
                {
                    UUID = pair.Value.UUID;
                    break;
                }
            }
            // The credentials come from the constructor. Command "2" with S3 set to the UUID names
            // the device to replace.
            AuthenticationCommand authCommand = new AuthenticationCommand();
            authCommand.setArgument("UserName", userName);
            authCommand.setArgument("Password", password);
            // With no device selected or matched, this sends the same new device request as
            // new_device.
            if (!UUID.Equals(""))
            {
                authCommand.setArgument("S3", UUID);
                authCommand.setArgument("Command", "2");
            }
            else
            {
                authCommand.setArgument("Command", "1");
                authCommand.setArgument("S3", "");
            }
            CommandResponse response = authCommand.execute();
            // Any other status leaves the page as it is.
            if (response.getStatus() == 1)   //Authenticated
            {
                NavigationService.Navigate(new Uri("SelectUser.xaml", UriKind.Relative));
            }
        }

        private void new_device(object sender, RoutedEventArgs e)
        {
            // Command "1" with an empty S3 names no existing device.
            AuthenticationCommand authCommand = new AuthenticationCommand();
            authCommand.setArgument("UserName", userName);
            authCommand.setArgument("Password", password);
            authCommand.setArgument("Command", "1");
            authCommand.setArgument("S3", "");
            CommandResponse response = authCommand.execute();
            if (response.getStatus() == 1)   //Authenticated
            {
                NavigationService.Navigate(new Uri("SelectUser.xaml", UriKind.Relative));
            }
        }

    }
}
