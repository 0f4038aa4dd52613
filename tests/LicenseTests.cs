using System;
using System.Reflection;
using Xunit;

namespace pcmedibill.Tests
{
    public class LicenseTests : AppStart
    {
        /// <summary>LicenseManager's own encoding of stored licence settings, reached by reflection.</summary>
        private static string Encrypt(string plainText) =>
            (string)typeof(LicenseManager).GetMethod("SimpleEncrypt", BindingFlags.NonPublic | BindingFlags.Static)!
                .Invoke(null, new object[] { plainText })!;

        private static void StartTrial(DateTime firstRun) =>
            DatabaseHelper.SaveSettingValue("FirstRunDate", Encrypt(firstRun.ToString("yyyy-MM-dd HH:mm:ss")));

        /// <summary>The activation window's refusal path: an expired trial with a key that is no signature.</summary>
        [Fact]
        public void ExpiredTrial_WithInvalidKey_IsRefused()
        {
            StartTrial(DateTime.Now.AddDays(-11));
            string key = Convert.ToBase64String(new byte[256]);
            DatabaseHelper.SaveSettingValue("LicenseKey", key);

            Assert.False(LicenseManager.VerifyLicense(out string error));
            Assert.Equal("Invalid license key signature.", error);
            Assert.False(LicenseManager.VerifySignature(DatabaseHelper.GetSettings().ShopName, key, out string month));
            Assert.Equal(string.Empty, month);
        }
    }
}
