/*
 * Saves a full AppSettings through DatabaseHelper.SaveSettings and checks that GetSettings returns
 * each of its seven values. It then checks that one key written alone with SaveSettingValue is
 * seen by both GetSettings and GetSettingValue.
 */
using Xunit;

namespace pcmedibill.Tests
{
    public class SettingsTests : AppStart
    {
        /// <summary>BtnSaveSettings_Click then LoadSettings: every value comes back.</summary>
        [Fact]
        public void SaveSettings_RoundTrip()
        {
            DatabaseHelper.SaveSettings(new AppSettings
            {
                ShopName = "Sri Sai Medicals", ShopAddress = "12 MG Road", ShopPhone = "080-2345",
                PrinterName = "EPSON TM-T82", Theme = "Classic White & Black", CustomBgColor = "#112233", CustomTextColor = "#445566"
            });
            var s = DatabaseHelper.GetSettings();
            Assert.Equal(("Sri Sai Medicals", "12 MG Road", "080-2345", "EPSON TM-T82", "Classic White & Black", "#112233", "#445566"),
                (s.ShopName, s.ShopAddress, s.ShopPhone, s.PrinterName, s.Theme, s.CustomBgColor, s.CustomTextColor));

            // Overwrites the Theme saved above.
            DatabaseHelper.SaveSettingValue("Theme", "Soft Light Blue");
            Assert.Equal("Soft Light Blue", DatabaseHelper.GetSettings().Theme);
            Assert.Equal("Soft Light Blue", DatabaseHelper.GetSettingValue("Theme"));
        }
    }
}
