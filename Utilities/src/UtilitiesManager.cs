/*
 * Writes timestamped lines to a debug log file, encrypts and decrypts strings with a key derived
 * from a passphrase, and reads file extensions and dates. Log writes from all instances go through
 * one static lock, and every failure inside DebugLogMessage is swallowed, so logging never throws
 * to callers. AESEncrypt and AESDecrypt must be given the same passphrase, salt, hash name,
 * iteration count, IV and key size to round-trip a value. AESDecrypt logs a failure and returns
 * "", while AESEncrypt lets exceptions through.
 */
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Utilities
{
    /// <summary>
    /// The helpers every part shares: the debug log, the encryption of the protected settings,
    /// file names, job folders and the dates the email jobs are filtered by.
    /// </summary>
    public class UtilitiesManager
    {
        /// <summary>
        /// Static, so instances writing to different log files still take turns within the process.
        /// </summary>
        private static object m_LogLock = new object();
        private string m_sLogFolder;
        private string m_sLogFile;

        /// <summary>
        /// The log path is the folder and file name joined with no separator added, so logFolder
        /// must end in one: "C:\Logs\" with "debug.log" gives "C:\Logs\debug.log".
        /// </summary>
        public UtilitiesManager(string logFolder, string logFileName)
        {
            // Where paths have no drive letters (Mono on Linux), "C:\Logs" is the folder "\Logs".
            if (Path.DirectorySeparatorChar == '/' && logFolder.Length > 1 && logFolder[1] == ':')
                logFolder = logFolder.Substring(2);
            m_sLogFolder = logFolder;
            m_sLogFile = logFolder + logFileName;
        }

        public void DebugLogMessage(string format, params object[] args)
        {
            try
            {
                // Formats only when arguments are given, so a message holding braces but no
                // arguments is written as it is instead of making String.Format throw.
                string sMessage = (args == null || args.Length == 0) ? format : String.Format(format, args);
                lock (m_LogLock)
                {
                    // The folder is created on every write, so a log folder deleted while running
                    // is made again.
                    Directory.CreateDirectory(m_sLogFolder);
                    // Each line starts with the local time to the millisecond and the managed
                    // thread id in brackets.
                    File.AppendAllText(m_sLogFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + System.Threading.Thread.CurrentThread.ManagedThreadId + "] " + sMessage + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }

        private static ICryptoTransform CreateTransform(bool encrypt, string passPhrase, string salt, string hashName, int iterations, string iv, int keySize)
        {
            // keySize is in bits, so 256 asks PasswordDeriveBytes for 32 key bytes; the salt is
            // used as its ASCII bytes.
            byte[] keyBytes = new PasswordDeriveBytes(passPhrase, Encoding.ASCII.GetBytes(salt), hashName, iterations).GetBytes(keySize / 8);
            RijndaelManaged cipher = new RijndaelManaged();
            cipher.Mode = CipherMode.CBC;
            // The IV's ASCII bytes must match the cipher's block size, 16 bytes for the default
            // 128-bit block, or creating the transform throws.
            byte[] ivBytes = Encoding.ASCII.GetBytes(iv);
            return encrypt ? cipher.CreateEncryptor(keyBytes, ivBytes) : cipher.CreateDecryptor(keyBytes, ivBytes);
        }

        public string AESEncrypt(string data, string passPhrase, string salt, string hashName, int iterations, string iv, int keySize)
        {
            // Null data is encrypted as the empty string; the result is returned as Base64 text.
            byte[] plain = Encoding.UTF8.GetBytes(data ?? "");
            using (ICryptoTransform transform = CreateTransform(true, passPhrase, salt, hashName, iterations, iv, keySize))
            {
                return Convert.ToBase64String(transform.TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        /// <summary>
        /// A missing or unreadable value gives "".
        /// </summary>
        public string AESDecrypt(string data, string passPhrase, string salt, string hashName, int iterations, string iv, int keySize)
        {
            if (String.IsNullOrEmpty(data))
                return "";
            try
            {
                // Bad Base64 throws here, and a wrong key or bad padding throws in
                // TransformFinalBlock; both end in the catch below.
                byte[] cipherBytes = Convert.FromBase64String(data);
                using (ICryptoTransform transform = CreateTransform(false, passPhrase, salt, hashName, iterations, iv, keySize))
                {
                    return Encoding.UTF8.GetString(transform.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length));
                }
            }
            catch (Exception e)
            {
                DebugLogMessage("UtilitiesManager::AESDecrypt(): Exception: {0}", e.Message);
                return "";
            }
        }

        public string GetFileExtension(string fileName)
        {
            // Uses the last dot and leaves it out, so "a.tar.gz" gives "gz" and "readme" gives "".
            int index = fileName.LastIndexOf('.');
            return index < 0 ? "" : fileName.Substring(index + 1);
        }

        /// <summary>
        /// Deletes the folder with everything under it. A folder that is already gone is skipped,
        /// and any failure is logged, not thrown.
        /// </summary>
        public void RemoveJobFromDisk(string folder)
        {
            try
            {
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
            catch (Exception e)
            {
                DebugLogMessage("UtilitiesManager::RemoveJobFromDisk(): Exception: {0}", e.ToString());
            }
        }

        public DateTime GetTrackingDateTime(SafeDataManager dataManager)
        {
            // DateTime.Parse uses the current culture and throws when TrackingDate is null or not
            // a date.
            return DateTime.Parse(dataManager.TrackingDate);
        }

        /// <summary>
        /// Reads a Date header such as "Fri, 1 Nov 2013 20:29:43 -0600" or
        /// "Sat, 02 Nov 2013 02:29:00 +0000 (UTC)" (any weekday word, "TBD" too) as local time.
        /// </summary>
        public DateTime GetEmailDateTime(string dateTime)
        {
            string sDate = dateTime;
            // Cuts off a trailing comment such as "(UTC)", then everything up to the weekday's
            // comma. A date with no comma keeps all its words.
            int comment = sDate.IndexOf('(');
            if (comment >= 0)
                sDate = sDate.Substring(0, comment);
            int comma = sDate.IndexOf(',');
            if (comma >= 0)
                sDate = sDate.Substring(comma + 1);
            string[] parts = sDate.Split(new char[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            // The first four words must be day, English month abbreviation, year and time. With
            // fewer than four words, String.Join throws.
            DateTime local = DateTime.ParseExact(String.Join(" ", parts, 0, 4), "d MMM yyyy H:m:s", CultureInfo.InvariantCulture);
            TimeSpan offset = TimeSpan.Zero;
            // The offset must be a sign and four digits; anything else, such as "GMT" or no fifth
            // word, leaves the offset at zero.
            if (parts.Length > 4 && parts[4].Length == 5 && (parts[4][0] == '+' || parts[4][0] == '-'))
            {
                // "-0600" gives 6 hours and 0 minutes, which is then negated, so "20:29:43 -0600"
                // is 02:29:43 UTC on the next day.
                offset = new TimeSpan(Int32.Parse(parts[4].Substring(1, 2)), Int32.Parse(parts[4].Substring(3, 2)), 0);
                if (parts[4][0] == '-')
                    offset = offset.Negate();
            }
            // ParseExact gives an Unspecified-kind clock time, which DateTimeOffset pairs with the
            // offset; LocalDateTime converts that instant to this machine's time zone.
            return new DateTimeOffset(local, offset).LocalDateTime;
        }
    }
}
