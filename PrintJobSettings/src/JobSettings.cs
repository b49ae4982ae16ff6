/*
 * Holds one print job's settings. Most values are kept as the raw strings they were set with and
 * are converted only when read: copies and media size are parsed to integers, hold-print becomes a
 * yes/no test, and the service password can be read raw or passed through a position-wise XOR with
 * a fixed key. The setters do no checking, so bad input shows up later as exceptions from the
 * parsing getters.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace PrintJobSettings
{
    [Serializable]
    public class JobSettings
    {
        private string m_sFilePath;
        private string m_sFileName;
        private string m_sReplyToAddress;
        private string m_sJobHeldDateTime;
        private string m_sVersion;
        private string m_sCopies;
        private string m_sMediaSizeX;
        private string m_sMediaSizeY;
        private string m_sMediaMismatchPolicy;
        private string m_sHoldPrint;
        private string m_sServicePassword;
        /// <summary>
        /// Defaults to None (0) until SetSaveState is called.
        /// </summary>
        private PrintJobSaveStates m_eSaveState;
        /// <summary>
        /// SetSaveLocations keeps the caller's list and GetSaveLocations returns that same list, so
        /// changes made on either side are shared. The field is null until it is set.
        /// </summary>
        private List<String> m_aSaveLocations;

        public enum PrintJobSaveStates
        {
            None = 0,
            SaveOnly,
            PrintAndSave,
        }

        public JobSettings() { }

        #region Accessors

        public void SetFilePath(String sPath)
        {
            m_sFilePath = sPath;
        }
        public String GetFilePath()
        {
            return m_sFilePath;
        }

        public void SetFileName(String sName)
        {
            m_sFileName = sName;
        }
        public String GetFileName()
        {
            return m_sFileName;
        }

        public void SetReplyToAddress(String sEmailAddress)
        {
            m_sReplyToAddress = sEmailAddress;
        }
        public String GetReplyToAddress() 
        {
            return m_sReplyToAddress;
        } 

        public void SetHeldDateTime(String sDateTime)
        {
            m_sJobHeldDateTime = sDateTime;
        }
        public String GetHeldDateTime()
        {
            return m_sJobHeldDateTime;
        }

        public void SetVersion(String sVersion)
        {
            m_sVersion = sVersion;
        }
        public String GetVersion()
        {
            return m_sVersion;
        }

        public void SetCopies(String sCopies)
        {
            m_sCopies = sCopies;
        }
        /// <summary>
        /// int.Parse throws if the copies value was never set or isn't a plain integer. For
        /// example, "2" gives 2, but "2.0" throws.
        /// </summary>
        public int GetCopies()
        {
            return int.Parse(m_sCopies);
        }

        /// <summary>
        /// The image size is always the media size, because there is no separate image dimension.
        /// </summary>
        public Size GetImageSize()
        {
            return GetMediaSize();
        }
        public void SetMediaSizeX(String sSizeX)
        {
            m_sMediaSizeX = sSizeX;
        }
        public void SetMediaSizeY(String sSizeY)
        {
            m_sMediaSizeY = sSizeY;
        }
        /// <summary>
        /// Both axes must already hold integer strings. If either one is missing or malformed,
        /// int.Parse throws.
        /// </summary>
        public Size GetMediaSize()
        {
            return new Size(int.Parse(m_sMediaSizeX), int.Parse(m_sMediaSizeY));
        }

        public void SetMediaMismatchPolicy(String sPolicy)
        {
            m_sMediaMismatchPolicy = sPolicy;
        }
        public String GetMediaMismatchPolicy() 
        {
            return m_sMediaMismatchPolicy;
        }

        public void SetHoldPrint(String sHoldPrint)
        {
            m_sHoldPrint = sHoldPrint;
        }
        /// <summary>
        /// Only the exact, case-sensitive string "indefinite" counts as held. Any other value,
        /// including null, gives false.
        /// </summary>
        public bool IsHoldPrintSet()
        {
            if (m_sHoldPrint == "indefinite")
            {
                return true;
            }
            return false;
        }

        public void SetServicePassword(String sPassword)
        {
            m_sServicePassword = sPassword;
        }
        public String GetServicePassword()
        {
            return m_sServicePassword;
        }
        /// <summary>
        /// XOR with the same key is its own inverse, so this call turns an encoded password back
        /// into plain text.
        /// </summary>
        public String GetDecryptedServicePassword() 
        {
            return DecryptPassword(m_sServicePassword);
        }

        public void SetSaveState(PrintJobSaveStates eState)
        {
            m_eSaveState = eState;
        }
        public PrintJobSaveStates GetSaveState()
        {
            return m_eSaveState;
        }

        public void SetSaveLocations(List<String> aLocations)
        {
            m_aSaveLocations = aLocations;
        }
        public List<String> GetSaveLocations()
        {
            return m_aSaveLocations;
        }

        #endregion

        #region Helper Functions

        /// <summary>
        /// Each password character is XORed with the key character at the same index. For example,
        /// 'A' (65) with 'B' (66) gives char 3. A password longer than the key is returned
        /// unchanged, and a null password throws at the Length check.
        /// </summary>
        private String DecryptPassword(String sPassword)
        {
            String sKey = "PASSWORD_KEY_PLACEHOLDER";

            if (sPassword.Length > sKey.Length)
            {
                return sPassword;
            }

            String sDecrypted = "";

            // Longer passwords have already returned, so this loop covers every character of the
            // password.
            for (int pos = 0; (pos < sPassword.Length) && (pos < sKey.Length); ++pos)
            {
                Char decryptedChar = (Char)(sPassword[pos] ^ sKey[pos]);
                sDecrypted += decryptedChar;
            }

            return sDecrypted;
        }

        #endregion

    } // end of JobSettings class
}
