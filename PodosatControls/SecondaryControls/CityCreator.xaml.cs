using System.Windows;
using P7DataCenter;

namespace PodosatControls.SecondaryControls
{
    /// <summary>
    /// Creates a city of the country. DialogResult is true when the city has been written.
    /// </summary>
    public partial class CityCreator : Window
    {
        private string countryCode;

        /// <summary>
        /// The created city.
        /// </summary>
        public City City { get; set; }

        public CityCreator(string postCode, string countryCode)
        {
            InitializeComponent();
            this.countryCode = countryCode;
            txtPostCode.Text = postCode;
        }

        private void btnValidate_Click(object sender, RoutedEventArgs e)
        {
            // Both fields are needed; an empty one is outlined.
            txtPostCode.BorderBrush = txtPostCode.Text.Trim().Length == 0 ? Tools.BorderActiveBrush : Tools.ControlBorderBrush;
            txtName.BorderBrush = txtName.Text.Trim().Length == 0 ? Tools.BorderActiveBrush : Tools.ControlBorderBrush;
            if (txtPostCode.Text.Trim().Length == 0 || txtName.Text.Trim().Length == 0)
                return;

            City city = new City()
            {
                City_PostCode = txtPostCode.Text.Trim(),
                City_Name = txtName.Text.Trim(),
                City_CountryCode = countryCode
            };
            PodosatDataProvider.CreateCity(city);
            City = city;
            DialogResult = true;
        }
    }
}
