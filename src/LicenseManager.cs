/*
 * Decides at startup whether the application may run. It combines a clock-rollback check, a 10-day
 * trial counted from the first run, and a monthly license key that must carry a valid RSA
 * signature. VerifyLicense keeps its state in DatabaseHelper settings (LastRunDate, FirstRunDate,
 * LicenseCorrupted, LicenseKey), writing dates and flags through SimpleEncrypt and reading them
 * back through SimpleDecrypt. After the trial, VerifySignature reports which month the stored key
 * was signed for, and that month decides expiry. Every failure, thrown errors included, returns
 * false with a message for the user.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace pcmedibill
{
    public static class LicenseManager
    {
        // Official public key embedded in EXE to verify digital license signatures
        private const string PublicKeyXml = "<RSAKeyValue><Modulus>0dVho/L9Nqs194Wwwk+9wh9BE+R0bj+QkoI1RVFgdN1IaKTlhT5UoADDjzPh8NBM9AXYbAf+yJljcEx8zxiVLSB/u/5TrsLzgqVtVBTveh6gnnApfHoTQlo2eNWoOmAbcQie6hXXu+bv9MS4C48O9an/SmlTS0aSJfvrSpzosc4nCXBJKD0LYJuUFSfupcCOj+AjepkBqNs1+nokrF6AIsC/cgtpvqIx/YvWbGwH7qMUaKOS/Blp1v6z/7BwX4zQahS72u3VzDZgM31ivGUuxYQqqCnhGVDjsQj51EKStE00dY1+qyxdw2x/ta5SrvDiifs2WdSHsStMtn2Rcr/rTQ==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        // Fixed XOR key used to obscure stored license settings
        private const byte EncryptionXorKey = 0x6C;

        /// <summary>
        /// Verifies the trial status, date manipulation, and monthly license key validity on application startup.
        /// </summary>
        public static bool VerifyLicense(out string errorMessage)
        {
            errorMessage = string.Empty;

            try
            {
                DateTime currentDate = DateTime.Now;
                // The settings are read up front, but only ShopName is used, to rebuild the signed
                // message.
                AppSettings settings = DatabaseHelper.GetSettings();

                // 1. Date Manipulation Detection using encrypted LastRunDate
                string lastRunDateRaw = DatabaseHelper.GetSettingValue("LastRunDate");
                // A stored value that is not valid Base64 comes back as a marker string. That
                // marker fails TryParse below, so the rollback check is skipped instead of
                // locking.
                string lastRunDateStr = SimpleDecrypt(lastRunDateRaw);

                // If LicenseCorrupted flag is set, immediately lock software
                string corruptedRaw = DatabaseHelper.GetSettingValue("LicenseCorrupted");
                // This flag is checked before any clock comparison, so once a lock path has set
                // it, every later start fails here. A garbled flag decrypts to something other
                // than "TRUE" and does not lock.
                if (SimpleDecrypt(corruptedRaw) == "TRUE")
                {
                    errorMessage = "Software is locked due to date manipulation. Please contact support.";
                    return false;
                }

                if (DateTime.TryParse(lastRunDateStr, out DateTime lastRunDate))
                {
                    // The comparison is against the previous start's time. LastRunDate is only
                    // rewritten after this check, so setting the clock back to before the last
                    // start triggers the lock.
                    if (currentDate < lastRunDate)
                    {
                        errorMessage = "System clock tampering detected. Software is locked.\nPlease correct your PC date and time.";
                        DatabaseHelper.SaveSettingValue("LicenseCorrupted", SimpleEncrypt("TRUE"));
                        return false;
                    }
                }

                // Update LastRunDate to current date/time (encrypted)
                DatabaseHelper.SaveSettingValue("LastRunDate", SimpleEncrypt(currentDate.ToString("yyyy-MM-dd HH:mm:ss")));

                // 2. Fetch or initialize FirstRunDate
                string firstRunDateRaw = DatabaseHelper.GetSettingValue("FirstRunDate");
                string firstRunDateStr = SimpleDecrypt(firstRunDateRaw);

                DateTime firstRunDate;
                // The value is empty on the first run or when the setting is missing, which starts
                // the trial at the current time.
                if (string.IsNullOrEmpty(firstRunDateStr))
                {
                    firstRunDate = currentDate;
                    DatabaseHelper.SaveSettingValue("FirstRunDate", SimpleEncrypt(currentDate.ToString("yyyy-MM-dd HH:mm:ss")));
                }
                else if (!DateTime.TryParse(firstRunDateStr, out firstRunDate))
                {
                    // A stored value that fails to parse, including the marker from SimpleDecrypt,
                    // is treated as tampering and sets the persistent lock.
                    errorMessage = "License integrity check failed. Software is locked.";
                    DatabaseHelper.SaveSettingValue("LicenseCorrupted", SimpleEncrypt("TRUE"));
                    return false;
                }

                // If current date is even 1 minute before the installation date, it's manipulation!
                if (currentDate < firstRunDate)
                {
                    errorMessage = "System clock tampering detected. Software is locked.\nPlease correct your PC date and time.";
                    DatabaseHelper.SaveSettingValue("LicenseCorrupted", SimpleEncrypt("TRUE"));
                    return false;
                }

                // 3. Calculate trial days passed
                double daysPassed = (currentDate - firstRunDate).TotalDays;

                // Trial Period: 0 to 10 days
                if (daysPassed >= 0 && daysPassed <= 10)
                {
                    // For example, a first run 10.5 days ago gives 10.5, which fails the <= 10
                    // test and falls through to the license check, while exactly 10.0 days still
                    // passes.
                    return true;
                }

                // 4. Trial expired (> 10 days) - Require Monthly License
                string savedLicenseKey = DatabaseHelper.GetSettingValue("LicenseKey");
                string shopName = settings.ShopName;

                // The shop name is required because it is part of the signed message, so without
                // it no key can match.
                if (string.IsNullOrEmpty(savedLicenseKey) || string.IsNullOrEmpty(shopName))
                {
                    errorMessage = "Your 10-day free trial has expired. Please activate your software.";
                    return false;
                }

                // Verify license signature
                if (VerifySignature(shopName, savedLicenseKey, out string licenseMonthStr))
                {
                    // Check if license month has expired
                    if (DateTime.TryParseExact(licenseMonthStr + "-01", "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime licensedMonth))
                    {
                        // For example, a key for month 05 parses to the first of May and expires
                        // at midnight on the first of June, so it covers the whole calendar month.
                        DateTime expiryDate = licensedMonth.AddMonths(1);
                        if (currentDate >= expiryDate)
                        {
                            errorMessage = $"Your monthly license for {licenseMonthStr} has expired.\nPlease renew your license to continue.";
                            return false;
                        }
                        return true; // License month is active!
                    }
                }

                // This is reached both when no month in the window matches the signature and when
                // the returned month string fails to parse.
                errorMessage = "Invalid license key signature.";
                return false;
            }
            catch (Exception ex)
            {
                errorMessage = $"License validation error: {ex.Message}";
                return false;
            }
        }

        /// <summary>
        /// Verifies the RSA signature for a shop name and returns the embedded license month (e.g. 2026-05).
        /// </summary>
        public static bool VerifySignature(string shopName, string base64Signature, out string expiryMonth)
        {
            expiryMonth = string.Empty;

            try
            {
                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
                {
                    rsa.FromXmlString(PublicKeyXml);

                    byte[] signatureBytes = Convert.FromBase64String(base64Signature);

                    // Check a 12-month window starting three months before the current month
                    DateTime month = DateTime.Today.AddMonths(-3);
                    // For example, in month 05 the loop tries months 02 through 01 of the next
                    // year and returns the first match. Only the year-month text is used, so the
                    // day clamping done by AddMonths has no effect.
                    for (int i = 0; i < 12; i++)
                    {
                        string yearMonth = month.ToString("yyyy-MM");
                        // The key must be a signature over exactly this UTF-8 text: the trimmed
                        // shop name, a "|" and the month. Changing the shop name stops an existing
                        // key from matching.
                        string message = $"{shopName.Trim()}|{yearMonth}";
                        byte[] dataBytes = Encoding.UTF8.GetBytes(message);

                        // The check uses SHA-256 against the embedded public key. A malformed
                        // Base64 key or a null shop name throws and ends up in the empty catch,
                        // giving false.
                        if (rsa.VerifyData(dataBytes, "SHA256", signatureBytes))
                        {
                            expiryMonth = yearMonth;
                            return true;
                        }
                        month = month.AddMonths(1);
                    }
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Each UTF-8 byte is XORed with EncryptionXorKey and the result is Base64-encoded, and
        /// SimpleDecrypt reverses these steps. Empty input stays empty, so a missing setting
        /// round-trips as empty.
        /// </summary>
        private static string SimpleEncrypt(string plainText)
        {
            if (string.IsNullOrEmpty(plainText)) return string.Empty;

            byte[] bytes = Encoding.UTF8.GetBytes(plainText);
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = (byte)(bytes[i] ^ EncryptionXorKey);
            }
            return Convert.ToBase64String(bytes);
        }

        private static string SimpleDecrypt(string cipherText)
        {
            if (string.IsNullOrEmpty(cipherText)) return string.Empty;

            try
            {
                byte[] bytes = Convert.FromBase64String(cipherText);
                for (int i = 0; i < bytes.Length; i++)
                {
                    bytes[i] = (byte)(bytes[i] ^ EncryptionXorKey);
                }
                return Encoding.UTF8.GetString(bytes);
            }
            catch
            {
                // This string is returned for text that is not valid Base64. Callers see it as an
                // unparsable value, not as an empty one.
                return "INVALID_HASH_TAMPERED";
            }
        }
    }
}
