#nullable disable
namespace LorveLin
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Imaging;
    using LorveLin.Properties;

    public partial class SettingsWindow : Window
    {
        private List<CustomerModel> customers;
        private List<ImageItemModel> cameras;
        private List<ImageItemModel> filteredCameras;

        public SettingsWindow()
        {
            this.InitializeComponent();
            this.Loaded += async (s, e) =>
            {
                await this.LoadImages();
            };

            this.ActivationCodeTextBox.Text = Settings.Default.ActivationCode;
            this.ImageChangeDurationInSeconds.Text = Settings.Default.ImageDurationInSeconds;

            this.LogoImage.Source = new BitmapImage(new Uri("pack://application:,,,/alvebex_small.png", UriKind.Absolute));

            this.CameraComboBox.Text = "Select cameras (not selected = all)";
            this.CustomerComboBox.Text = "Select customers (not selected = all)";
        }

        private async Task LoadImages(string activationCode = null)
        {
            this.customers = new List<CustomerModel>();

            // Loads with the typed code when one is passed, otherwise the saved one; the saved
            // ApiUrl must end ready for a query parameter, as its default ending in "?" does.
            ImageModel models;
            try
            {
                models = await ImageService.GetImagesAsync<ImageModel>(Settings.Default.ApiUrl + "activation_code=" + (activationCode != null ? activationCode : Settings.Default.ActivationCode) + "&mode=last");
            }
            catch (Exception ex)
            {
                // A wrong code or an unreachable service is shown and leaves empty lists, instead of
                // escaping the async Loaded and LostFocus handlers and ending the application.
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                models = new ImageModel();
            }

            // Replaces the whole camera list, so selections made before a reload are lost unless
            // they were saved; a reply with no data list leaves nothing to choose.
            this.cameras = (models.Data ?? new List<ImageItemModel>()).OrderBy(i => i.Name).ToList();

            // Customers are taken from the cameras, one per Customer_Id, in customer-name order; a
            // customer with no cameras never appears.
            foreach (var item in this.cameras.OrderBy(i => i.Customer_Name))
            {
                if (!this.customers.Any(i => i.Id == item.Customer_Id))
                {
                    this.customers.Add(new CustomerModel { Id = item.Customer_Id, Name = item.Customer_Name });
                }
            }

            this.CameraComboBox.ItemsSource = this.cameras;
            this.CustomerComboBox.ItemsSource = this.customers;

            // Wczystanie z pliku settings.config ostatnio wybranych kamer i klientow
            if (!string.IsNullOrEmpty(Settings.Default.SelectedCustomerIds))
            {
                // Stored ids are joined with ";" by SaveButton_Click; a part that is not a number
                // makes Convert.ToInt32 throw.
                var selectedCustomerIds = Settings.Default.SelectedCustomerIds.Split(";").Select(i => Convert.ToInt32(i)).ToList();

                foreach (var customer in this.customers)
                {
                    if (selectedCustomerIds.Any(o => o == customer.Id))
                    {
                        customer.IsSelected = true;
                    }
                }
            }

            if (!string.IsNullOrEmpty(Settings.Default.SelectedCameraIds))
            {
                var selectedCameraIds = Settings.Default.SelectedCameraIds.Split(";").Select(i => Convert.ToInt32(i)).ToList();

                foreach (var camera in this.cameras)
                {
                    if (selectedCameraIds.Any(o => o == camera.Cam_Id))
                    {
                        camera.IsSelected = true;
                    }
                }
            }

            // Runs after the saved selections are applied so the combo box text and the lists
            // below show them.
            this.UpdateCustomersComboBoxText();
            this.UpdateCamerasComboBoxText();
        }

        /// <summary>
        /// Blocks non-digit keys and any keystroke that would make the value larger than 60
        /// seconds.
        /// </summary>
        private void ImageChangeDurationInSeconds_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!this.IsTextNumeric(e.Text))
            {
                e.Handled = true; // nie wpisuj
                return;
            }

            var tb = sender as TextBox;

            int nr;
            // Checks the text as it would look with the new character at the caret in place of any
            // selected text, e.g. "6" typed before "5" gives "65", which is rejected.
            if (int.TryParse(tb.Text.Remove(tb.SelectionStart, tb.SelectionLength).Insert(tb.SelectionStart, e.Text), out nr))
            {
                if (nr > 60)
                {
                    e.Handled = true; // nie wpisuj
                }
            }
        }

        /// <summary>
        /// Pasted text follows the same rules as typed text: digits only and at most 60; non-text
        /// data is refused.
        /// </summary>
        private void ImageChangeDurationInSeconds_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                string text = (string)e.DataObject.GetData(typeof(string));
                if (!this.IsTextNumeric(text))
                {
                    e.CancelCommand();
                    return;
                }

                var tb = sender as TextBox;

                int nr;
                // Checks the whole text as it would look after the paste; digits too many for an int
                // are over 60 too.
                if (!int.TryParse(tb.Text.Remove(tb.SelectionStart, tb.SelectionLength).Insert(tb.SelectionStart, text), out nr) || nr > 60)
                {
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }

        private bool IsTextNumeric(string text)
        {
            return new Regex("^[0-9]+$").IsMatch(text); //regex that matches allowed text
        }

        /// <summary>
        /// Saves the code, duration and the ids of the checked customers and cameras as ";"-joined
        /// lists, then closes the application.
        /// </summary>
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // Saving goes ahead when either field has text, so an empty activation code can still
            // be stored.
            if (!string.IsNullOrEmpty(this.ActivationCodeTextBox.Text) || !string.IsNullOrEmpty(this.ImageChangeDurationInSeconds.Text))
            {
                Settings.Default.ActivationCode = this.ActivationCodeTextBox.Text;
                Settings.Default.ImageDurationInSeconds = this.ImageChangeDurationInSeconds.Text;

                Settings.Default.SelectedCustomerIds = string.Join(";", this.customers.Where(i => i.IsSelected).Select(i => i.Id).ToList());

                Settings.Default.SelectedCameraIds = string.Join(";", this.cameras.Where(i => i.IsSelected).Select(i => i.Cam_Id).ToList());

                Settings.Default.Save();

                MessageBox.Show("Saved successfully!", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                Application.Current.Shutdown();
            }
            else
            {
                MessageBox.Show("Enter activation code.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void CustomerComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.UpdateCameras();
        }

        /// <summary>
        /// Each time the code box loses focus, the lists are reloaded for the typed code.
        /// </summary>
        private async void ActivationCode_LostFocus(object sender, RoutedEventArgs e)
        {
            await this.LoadImages(this.ActivationCodeTextBox.Text);
        }

        /// <summary>
        /// Shows only cameras of the checked customers, or every camera when no customer is
        /// checked.
        /// </summary>
        private void UpdateCameras()
        {
            var selectedCustomers = this.customers.Where(o => o.IsSelected).Select(i => i.Id).ToList(); // pobieranie zaznaczonych klientów (do tego tylko te, które są zaznaczone mają kamery przypisywane w comboboxie)

            var cameraList = new List<ImageItemModel>();

            if (selectedCustomers.Count > 0)
            {
                cameraList.AddRange(this.cameras.Where(c => this.customers.Any(i => i.IsSelected && i.Id == c.Customer_Id))
                                               .OrderBy(i => i.Name));
            }
            else
            {
                cameraList.AddRange(this.cameras);
            }

            this.CameraComboBox.ItemsSource = cameraList.OrderBy(i => i.FullName).ToList();
            this.CameraComboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Handles both checking and unchecking; cameras whose customer is no longer checked are
        /// unchecked so hidden cameras are not saved. With no customer checked all cameras are
        /// shown, and none is unchecked.
        /// </summary>
        private void CheckBoxCustomers_Checked(object sender, RoutedEventArgs e)
        {
            foreach (var camera in this.cameras)
            {
                if (this.customers.Any(o => o.IsSelected) && !this.customers.Any(o => o.IsSelected && camera.Customer_Id == o.Id))
                {
                    camera.IsSelected = false;
                }
            }

            this.UpdateCustomersComboBoxText();
        }

        private void CheckBoxCameras_Checked(object sender, RoutedEventArgs e)
        {
            this.UpdateCamerasComboBoxText();
        }

        private void UpdateCustomersComboBoxText()
        {
            var selectedCustomers = this.customers.Where(o => o.IsSelected).Select(o => o.Name).ToList();

            // Aktualizacja tekstu w ComboBox klientów
            this.CustomerComboBox.Text = selectedCustomers.Any() ? string.Join(", ", selectedCustomers) : "Select customers";
            this.SelectedCustomersTextBlock.Text = selectedCustomers.Any() ? string.Join("\n", selectedCustomers) : "";

            this.UpdateCameras();
            this.UpdateCamerasComboBoxText();
        }

        /// <summary>
        /// A camera counts as chosen only while it is checked and no customer is checked (all are
        /// shown), or a checked customer has its Customer_Id, or has Id 0.
        /// </summary>
        private void UpdateCamerasComboBoxText()
        {
            var selectedCameras = this.cameras
                .Where(o => o.IsSelected && (!this.customers.Any(c => c.IsSelected) || this.customers.Any(c => c.IsSelected && (c.Id == 0 || c.Id == o.Customer_Id))))
                .Select(o => o.FullName).ToList();

            // Aktualizacja tekstu w ComboBox kamer
            this.CameraComboBox.Text = selectedCameras.Any() ? string.Join(", ", selectedCameras) : "Select cameras";
            this.SelectedCamerasTextBlock.Text = selectedCameras.Any() ? string.Join("\n", selectedCameras) : "";
        }
    }
}
