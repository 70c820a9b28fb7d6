/*
 * Decides whether the viewer is licensed and keeps the user's sign-in credentials. Reset checks
 * that the license file exists and that the machine code reported by WAssetManager is valid. It
 * checks a copy of that code cached in the current user's registry first and falls back to a live
 * comparison against hardware identifiers. Passwords are stored in the WViewerPrefs store
 * encrypted with a key derived from MachineCode and decrypted lazily by SetPassword. Older records
 * encrypted with TripleDES are converted to the AES form the first time they are read.
 */
#region Using Directives

using System;
using System.Collections.Specialized;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using Bookshelf.Base;
using Bookshelf.Core.Interfaces;
using Bookshelf.Shell.Events;
using Caliburn.Micro;
using Microsoft.Win32;

#endregion

namespace Bookshelf.Shell
{
    #region Code

    /// <summary>
    /// Takes its state from the manager and prefs in the constructor through Reset. Call Reset
    /// again after the manager's email, demo flag or machine code changes, because the properties
    /// below read the cached fields and do not re-read the manager.
    /// </summary>
    public class LicenseService
    {
        #region Fields

        /// <summary>
        /// Subkey under HKEY_CURRENT_USER where the validated machine code is cached in encrypted
        /// form.
        /// </summary>
        private const string AppRegistryPath = "SOFTWARE\\DORREZO\\Viewer";
        private const string KeyName = "hvmc";
       
        // Settings
        private bool fIsDemo;
        /// <summary>
        /// Empty rather than null, so the Equals calls on these fields never dereference null.
        /// </summary>
        private string fEmail = string.Empty;
        private string fPasswd = string.Empty;
        private readonly ILogEx fLog;
        private readonly IEventAggregator fEventAggregator;

        // Managers
        private readonly WAssetManager fManager;
        private readonly WViewerPrefs fPrefs;

        #endregion

        #region Constructor

        public LicenseService(ILogEx log, IEventAggregator eventAggregator, WAssetManager manager, WViewerPrefs prefs)
        {
            fLog = log;
            fEventAggregator = eventAggregator;
            fManager = manager;
            fPrefs = prefs;

            Reset();
        }

        #endregion

        #region Set Info

        /// <summary>
        /// Needs an email and a password that can be loaded, so reading this property may decrypt
        /// the stored password and rewrite prefs through SetPassword.
        /// </summary>
        public bool SignedIn
        {
            get
            {
                if (fEmail.Equals(string.Empty)) return false;
                SetPassword();
                return !string.IsNullOrEmpty(fPasswd);
            }
        }

        public bool LicenseExists { get; private set; }

        /// <summary>
        /// Demo installations count as licensed without machine registration, but only when the
        /// license file exists.
        /// </summary>
        public bool Licensed
        {
            get
            {
                if (!LicenseExists) return false;
                return fIsDemo || MachineRegistered;
            }
        }

        public bool MachineRegistered { get; private set; }

        public bool RegisteredWithAuthToken => MachineRegistered && !string.IsNullOrWhiteSpace(fManager.UserAuthToken);

        public bool IsTestNetwork => WebAddress.License.StartsWith("http://test");

        /// <summary>
        /// Uses the manager's code only for a registered, non-demo machine and otherwise falls back
        /// to the default code. The stored password is keyed by this value, so a change of
        /// registration changes the decryption key.
        /// </summary>
        public string MachineCode
        {
            get
            {
                string mcode = string.Empty;
                if (!fManager.IsDemo && MachineRegistered) mcode = fManager.MachineCode;
                if (mcode.Length == 0) mcode = SystemProfile.DefaultMachineCode;

                return mcode;
            }
        }

        public bool IsDemo => fIsDemo;

        public string Password
        {
            get
            {
                SetPassword();
                return fPasswd;
            }
        }

        public string Account
        {
            get
            {
                if (!String.IsNullOrEmpty(fEmail)) return fEmail;

                return Properties.Resources.NotRegistered;
            }
        }

        public string Email => fEmail;

        #endregion

        #region Private Methods

        /// <summary>
        /// Colons are stripped before comparing, so "AA:BB" and "AABB" are the same code here. A
        /// demo install or an empty code is never registered.
        /// </summary>
        private bool IsMachineRegistered()
        {
            string mcode = fManager.MachineCode;
            mcode = mcode.Replace(":", string.Empty);
            if (mcode.Length == 0 || fManager.IsDemo) return false;

            if (ValidateCachedMachineCode(mcode)) return true;

            if (ValidateMachineCode(mcode)) return true;

            fLog.Warn("Unable to validate machine registration.");

            return false;
        }

        /// <summary>
        /// Returns true when the registry value decrypts to mcode under any seed candidate. Codes
        /// with a '|' after the first character are seed-form codes and are never cached, so they
        /// are refused here.
        /// </summary>
        private bool ValidateCachedMachineCode(string mcode)
        {
            var valid = false;

            try
            {
                if (mcode.IndexOf("|", StringComparison.InvariantCulture) > 0)
                    return false;

                RegistryKey rkey = Registry.CurrentUser.OpenSubKey(AppRegistryPath);
                if (rkey == null) return valid;

                var oldMCode = (string) rkey.GetValue(KeyName, String.Empty);
                if (!String.IsNullOrWhiteSpace(oldMCode))
                {
                    // The AES form is tried first. A match in the older SHA- or MD5-keyed
                    // TripleDES form is re-cached with AES under the primary seed, so the next run
                    // succeeds on the first check.
                    foreach (string seed in SystemProfile.SeedCandidates)
                    {
                        var check = DecryptAES(oldMCode, seed);
                        if (mcode.Equals(check))
                        {
                            fLog.Info("Hardware cache validated.");
                            valid = true;
                            break;
                        }
                        check = DecryptSha(oldMCode, seed);
                        var check3 = DecryptMd5(oldMCode, seed);
                        if (mcode.Equals(check) || mcode.Equals(check3))
                        {
                            CacheMachineCode(mcode);
                            fLog.Info("Hardware cache validated.");
                            valid = true;
                            break;
                        }
                    }
                }
                // This is skipped when an exception is thrown, so the key is then left open.
                rkey.Close();
            }
            catch (Exception ex)
            {
                fLog.Warn("Failed hardware cache validation");
                fLog.Error(ex);
            }

            return valid;
        }

        /// <summary>
        /// Builds every code this machine could have been registered with and accepts an exact
        /// match, caching it so later starts need only the registry check.
        /// </summary>
        private bool ValidateMachineCode(string mcode)
        {
            try
            {
                // Seed-form codes go to ValidateSeed and are not cached.
                if (mcode.IndexOf("|", StringComparison.InvariantCulture) > 0)
                    return ValidateSeed(mcode);

                var codes = new StringCollection();

                // Disks Serial Number
                if (!String.IsNullOrWhiteSpace(SystemProfile.PrimaryDiskSN))
                    codes.Add(WCryptoUtil.GetSha1Hash(SystemProfile.PrimaryDiskSN) + "D");

                // MAC Addresses
                foreach (string macAddr in SystemProfile.MACAddresses)
                {
                    // Each MAC address is accepted both as written and as its SHA-1 hash with an
                    // "M" suffix, the same suffix scheme used for the disk ("D") and OS ("O")
                    // entries.
                    codes.Add(macAddr);
                    codes.Add(WCryptoUtil.GetSha1Hash(macAddr) + "M");
                }

                // Operating System ID
                var withId = SystemProfile.OperatingSystemID + "|" + SystemProfile.OSID;
                codes.Add(WCryptoUtil.GetSha1Hash(withId) + "O");

                foreach (string code in codes)
                {
                    if (!mcode.Equals(code)) continue;
                    
                    CacheMachineCode(mcode);
                    fLog.Info("Hardware machine validated.");
                    return true;
                }
            }
            catch (Exception ex)
            {
                fLog.Warn("Failed hardware machine validation");
                fLog.Error(ex);
            }

            return false;
        }

        /// <summary>
        /// Accepts mcode only when it equals one of the seed candidates exactly. Nothing is cached
        /// on this path.
        /// </summary>
        private bool ValidateSeed(string mcode)
        {
            try
            {
                // Seed fallback
                foreach (string code in SystemProfile.SeedCandidates)
                {
                    if (!mcode.Equals(code)) continue;

                    fLog.Info("Hardware fallback machine validated.");
                    return true;
                }
            }
            catch (Exception ex)
            {
                fLog.Warn("Failed hardware machine fallback validation");
                fLog.Error(ex);
            }

            return false;
        }

        /// <summary>
        /// Overwrites any earlier cached value. The key is created when it is missing, and nothing
        /// is written when the encryption gives an empty string.
        /// </summary>
        private void CacheMachineCode(string mcode)
        {
            var newMCode = EncryptAES(mcode, SystemProfile.PrimarySeed);
            if (newMCode.Equals(string.Empty)) return;

            RegistryKey rkey = Registry.CurrentUser.CreateSubKey(AppRegistryPath);
            if (rkey == null) return;

            rkey.SetValue(KeyName, newMCode);
            rkey.Close();
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Unlike Reset, this does not re-check the machine or touch stored credentials. It marks
        /// the machine unregistered until the next Reset.
        /// </summary>
        public void SoftReset()
        {
            LicenseExists = System.IO.File.Exists(WOFileRef.LicenseFile);
            MachineRegistered = false;
        }

        /// <summary>
        /// Order matters here: registration is only checked when the license file exists. Its
        /// result is pushed back to the manager before stored credentials are cleared for an
        /// unlicensed or unregistered machine.
        /// </summary>
        public void Reset()
        {
            LicenseExists = System.IO.File.Exists(WOFileRef.LicenseFile);
            fEmail = fManager.EmailAddress;
            fIsDemo = fManager.IsDemo;
            MachineRegistered = LicenseExists && IsMachineRegistered();
            fManager.MachineValidForLicense = MachineRegistered || fIsDemo;

            if (LicenseExists && MachineRegistered) return;
            fPrefs.SetValue("encpassword", String.Empty);
            fPrefs.SetValue("password", String.Empty);
            fPrefs.SetValue("email", String.Empty);
        }

        /// <summary>
        /// A null, empty or unchanged value does not count as a change. Only a changed email or
        /// password is persisted and announced with CredentialsChangedEvent.
        /// </summary>
        public void SaveCredentials(string email, string upass)
        {
            var changed = false;
            if (email != null && !email.Equals(String.Empty) && !fEmail.Equals(email))
            {
                fEmail = email;
                changed = true;
            }

            if (upass != null && !upass.Equals(String.Empty) && !fPasswd.Equals(upass))
            {
                fPasswd = upass;
                changed = true;
            }

            // The password is encrypted with MachineCode, so it can only be decrypted later while
            // MachineCode gives the same value.
            var mcode = MachineCode;
            if (changed && !mcode.Equals(String.Empty))
            {
                fPrefs.SetValue("email", email);
                var encPassword = EncryptAES(upass, mcode);
                // Escaping keeps the ciphertext valid as XML text for the prefs store.
                if (!SecurityElement.IsValidText(encPassword))
                    encPassword = SecurityElement.Escape(encPassword);

                if (!String.IsNullOrEmpty(encPassword))
                {
                    fPrefs.SetValue("password", String.Empty);
                    fPrefs.SetValue("encpassword", encPassword);
                }
            }

            if (changed) fEventAggregator.Publish(new CredentialsChangedEvent());
        }

        /// <summary>
        /// Clears only the password, so SignedIn turns false while Account still shows the email.
        /// </summary>
        public void ClearPassword()
        {
            fPasswd = String.Empty;
            fPrefs.SetValue("encpassword", String.Empty);
        }

        /// <summary>
        ///  Credentials 
        /// </summary>
        public string Credentials => GetCredentials(fEmail, fPasswd);

        /// <summary>
        ///  Credentials 
        /// </summary>
        /// <param name="inEmail">User Email</param>
        /// <param name="inPassword">Password</param>
        public string GetCredentials(string inEmail, string inPassword)
        {
            // Builds a query-string fragment in which every pair starts with "&". For example,
            // code ABC and email a@b give "&mc=ABC&email=a%40b". Parts that are blank are left
            // out.
            var credentials = new StringBuilder();
            string mcode = MachineCode;
            string mname = SystemProfile.MachineName;
            if (!string.IsNullOrWhiteSpace(mcode))
            {
                credentials.Append("&mc=");
                credentials.Append(MachineCode);
            }

            if (!String.IsNullOrWhiteSpace(mname))
            {
                credentials.Append("&mn=");
                credentials.Append(Uri.EscapeDataString(SystemProfile.MachineName));
            }

            var bundleName = fManager.BundleName;
            if (!String.IsNullOrWhiteSpace(bundleName))
            {
                credentials.Append("&bundleName=");
                credentials.Append(bundleName);
            }

            SetPassword();

            if (!string.IsNullOrWhiteSpace(inEmail))
            {
                credentials.Append("&email=");
                credentials.Append(Uri.EscapeDataString(inEmail));
            }

            if (!string.IsNullOrWhiteSpace(inPassword))
            {
                credentials.Append("&password=");
                credentials.Append(Uri.EscapeDataString(inPassword));
            }

            return credentials.ToString();
        }

        #endregion

        #region Encrypt/Decrypt

        /// <summary>
        /// Lazily loads the password once: it returns at once when a password is already held or
        /// there is no machine code.
        /// </summary>
        private void SetPassword()
        {
            string mcode = MachineCode;
            if (mcode.Equals(string.Empty)) return;
            if (!fPasswd.Equals(string.Empty)) return;

            var email = fManager.EmailAddress;
            // fEmail is replaced by the stored email even when the check below then rejects it.
            fEmail = fPrefs.GetStringValue("email", String.Empty);
            // A stored password is used only when the stored email matches the manager's email,
            // ignoring case.
            if (!fEmail.ToLower().Equals(email.ToLower())) return;

            var encPassword = fPrefs.GetStringValue("encpassword", String.Empty);
            if (!encPassword.Equals(String.Empty))
            {
                fPasswd = DecryptAES(encPassword, mcode);
                return;
            }
            // Older records keep a TripleDES value under "password". When it decrypts, it is
            // re-encrypted with AES and moved to "encpassword", and the old entry is cleared.
            encPassword = fPrefs.GetStringValue("password", String.Empty);
            if (!encPassword.Equals(String.Empty)) fPasswd = DecryptSha(encPassword, mcode);
                
            if (String.IsNullOrWhiteSpace(fPasswd)) return;

            encPassword = EncryptAES(fPasswd, mcode);
            if (!SecurityElement.IsValidText(encPassword))
                encPassword = SecurityElement.Escape(encPassword);

            if (String.IsNullOrEmpty(encPassword)) return;

            fPrefs.SetValue("password", String.Empty);
            fPrefs.SetValue("encpassword", encPassword);
        }

        /// <summary>
        /// Keys the AES helper with the part of the seed's SHA-256 hash string after its first 32
        /// characters. Both methods derive the key the same way, so a value encrypted here decrypts
        /// in DecryptAES with the same seed.
        /// </summary>
        private string EncryptAES(string input, string seed)
        {
            var encrypted = string.Empty;
            var hash = WCryptoUtil.GetSha256Hash(seed);
            if (!String.IsNullOrWhiteSpace(hash)) encrypted = WCryptoUtil.EncryptAES(input, hash.Substring(32));

            return encrypted;
        }

        private string DecryptAES(string cypher, string seed)
        {
            var decrypted = string.Empty;
            var hash = WCryptoUtil.GetSha256Hash(seed);
            if (!String.IsNullOrWhiteSpace(hash)) decrypted = WCryptoUtil.DecryptAES(cypher, hash.Substring(32));

            return decrypted;
        }

        /// <summary>
        /// Older TripleDES form in ECB mode, keyed by the 16-byte MD5 of the ASCII seed. A wrong
        /// key or bad padding gives a CryptographicException, which returns empty without logging,
        /// and other failures are logged.
        /// </summary>
        private string DecryptMd5(string input, string seed)
        {
            try
            {
                var hashMD5Provider = new MD5CryptoServiceProvider();
                var cryptoServiceProvider = new TripleDESCryptoServiceProvider
                {
                    Key = hashMD5Provider.ComputeHash(Encoding.ASCII.GetBytes(seed)),
                    Mode = CipherMode.ECB
                };
                var buffer = Convert.FromBase64String(input);
                return Encoding.ASCII.GetString(cryptoServiceProvider.CreateDecryptor().TransformFinalBlock(buffer, 0, buffer.Length));
            }
            catch (CryptographicException)
            {
                return String.Empty;
            }
            catch (Exception ex)
            {
                fLog.Error(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Same as DecryptMd5 but keyed by GetKeySha, so both return empty rather than throw on a
        /// mismatched seed.
        /// </summary>
        private string DecryptSha(string input, string seed)
        {
            try
            {
                var cryptoServiceProvider = new TripleDESCryptoServiceProvider
                {
                    Key = GetKeySha(seed),
                    Mode = CipherMode.ECB
                };
                var buffer = Convert.FromBase64String(input);
                return Encoding.ASCII.GetString(cryptoServiceProvider.CreateDecryptor().TransformFinalBlock(buffer, 0, buffer.Length));
            }
            catch (CryptographicException)
            {
                return String.Empty;
            }
            catch (Exception ex)
            {
                fLog.Error(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Takes a 24-byte window from the 32-byte SHA-256 of the seed. It starts at offset 0 and
        /// slides one byte at a time, up to offset 7, while TripleDES reports the window as a weak
        /// key. If all eight windows are weak, the last one is returned.
        /// </summary>
        private static byte[] GetKeySha(string seed)
        {
            var hash = new SHA256Managed();
            var seedValue = Encoding.ASCII.GetBytes(seed);
            var keyBytes = hash.ComputeHash(seedValue);
            var keyValue = new byte[24];
            var tries = 0;
            for (var loop = true; loop && tries < 8; tries++)
            {
                Array.Copy(keyBytes, tries, keyValue, 0, 24);
                loop = TripleDES.IsWeakKey(keyValue);
            }
            return keyValue;
        }

        #endregion
    }

    #endregion
}
