/*
 * Drives LicenseManager.VerifyLicense through its trial, clock-rollback, lock, broken-date and
 * expiry branches by writing the encoded FirstRunDate, LastRunDate and LicenseKey settings
 * directly. It also checks how VerifySignature refuses a key. StartFresh between cases clears the
 * lock and the dates that the previous case left behind.
 */
using System;
using System.Reflection;
using Xunit;

namespace pcmedibill.Tests
{
    public class LicenseTests : AppStart
    {
        /// <summary>LicenseManager's own encoding of stored licence settings, reached by reflection.</summary>
        private static string Call(string method, string text) =>
            (string)typeof(LicenseManager).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static)!
                .Invoke(null, new object[] { text })!;

        /// <summary>
        /// Writes the date in the text form that ReadDate parses back.
        /// </summary>
        private static void SaveDate(string key, DateTime date) =>
            DatabaseHelper.SaveSettingValue(key, Call("SimpleEncrypt", date.ToString("yyyy-MM-dd HH:mm:ss")));

        private static DateTime ReadDate(string key) =>
            DateTime.Parse(Call("SimpleDecrypt", DatabaseHelper.GetSettingValue(key)));

        /// <summary>App.OnStartup's check: the trial, clock rollback, a broken FirstRunDate, the expired trial.</summary>
        [Fact]
        public void VerifyLicense_Branches()
        {
            // The fresh trial of the start passed and stored both run dates.
            Assert.InRange(ReadDate("FirstRunDate"), DateTime.Now.AddMinutes(-5), DateTime.Now);
            Assert.InRange(ReadDate("LastRunDate"), DateTime.Now.AddMinutes(-5), DateTime.Now);

            // A LastRunDate one day ahead of now looks like the clock was turned back.
            SaveDate("LastRunDate", DateTime.Now.AddDays(1));
            Assert.False(LicenseManager.VerifyLicense(out string error));
            Assert.StartsWith("System clock tampering detected.", error);
            // The first rollback failure stores a lock, so the next check fails with the lock
            // message instead.
            Assert.False(LicenseManager.VerifyLicense(out error));
            Assert.Equal("Software is locked due to date manipulation. Please contact support.", error);

            StartFresh();
            // This is not a value the stored-date decoding can read, so the check reports failed
            // integrity rather than a trial state.
            DatabaseHelper.SaveSettingValue("FirstRunDate", "%not-base64%");
            Assert.False(LicenseManager.VerifyLicense(out error));
            Assert.Equal("License integrity check failed. Software is locked.", error);

            StartFresh();
            // Eleven days is past the ten-day trial.
            SaveDate("FirstRunDate", DateTime.Now.AddDays(-11));
            Assert.False(LicenseManager.VerifyLicense(out error));
            Assert.Equal("Your 10-day free trial has expired. Please activate your software.", error);
        }

        /// <summary>The activation window's refusal path: an expired trial with a key that is no signature.</summary>
        [Fact]
        public void ExpiredTrial_WithInvalidKey_IsRefused()
        {
            SaveDate("FirstRunDate", DateTime.Now.AddDays(-11));
            string key = Convert.ToBase64String(new byte[256]);
            DatabaseHelper.SaveSettingValue("LicenseKey", key);

            // With a key stored, the expired trial reports the key's signature failure rather than
            // the trial message.
            Assert.False(LicenseManager.VerifyLicense(out string error));
            Assert.Equal("Invalid license key signature.", error);
            Assert.False(LicenseManager.VerifySignature(DatabaseHelper.GetSettings().ShopName, key, out string month));
            Assert.Equal(string.Empty, month);
        }
    }
}
