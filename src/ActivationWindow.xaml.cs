using System.Windows;

namespace pcmedibill
{
    /// <summary>
    /// Shown at start when VerifyLicense refuses. Closes with success only once a key that
    /// VerifySignature accepts has been saved and VerifyLicense passes with it.
    /// </summary>
    public partial class ActivationWindow : Window
    {
        private readonly string _shopName;

        public ActivationWindow(string message)
        {
            InitializeComponent();
            _shopName = DatabaseHelper.GetSettings().ShopName;
            txtMessage.Text = message;
            txtShopName.Text = _shopName;
            txtLicenseKey.Focus();
        }

        private void BtnActivate_Click(object sender, RoutedEventArgs e)
        {
            string key = txtLicenseKey.Text.Trim();
            if (!LicenseManager.VerifySignature(_shopName, key, out _))
            {
                txtMessage.Text = "Invalid license key signature.";
                return;
            }

            // Saved under the name VerifyLicense reads; the month may still have run out, or the
            // software may be locked, so the full check decides.
            DatabaseHelper.SaveSettingValue("LicenseKey", key);
            if (LicenseManager.VerifyLicense(out string error))
            {
                DialogResult = true;
            }
            else
            {
                txtMessage.Text = error;
            }
        }
    }
}
