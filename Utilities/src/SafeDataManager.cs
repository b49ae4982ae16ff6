/*
 * Stores the program's settings and state as named values under one registry key, reading and
 * writing them through a RegistryManager on every property access instead of keeping copies in
 * memory. Each property accessor takes the same per-instance lock around its registry call, so
 * accessors on one instance never overlap, but separate instances do not block each other. Several
 * string values, including EmailPassword, the BoxNet tokens and most MobilePrint strings, pass
 * through UtilitiesManager.AESEncrypt before storage and AESDecrypt after retrieval; the
 * auth-parameter dictionary is turned into JSON first. The constructor opens the registry and
 * job-count helpers on the shared key and, when SupportVersion reads as null, writes a full set of
 * defaults. Job counting goes to JobCountManager, and Close releases the registry helper.
 */
using System;
using System.Web.Script.Serialization;
using System.Collections.Generic;
using JobCountManagerNamespace;

namespace Utilities
{
    /// <summary>
    /// Typed properties over registry values plus a job counter; nothing is cached, so every get
    /// re-reads the registry and every set writes through immediately.
    /// </summary>
    public class SafeDataManager
    {
        /// <summary>
        /// Registry key path given to both RegistryManager and JobCountManager in the constructor,
        /// so settings and the job count live under the same key.
        /// </summary>
        private const string m_sXEROXPRINT_REGISTRY_PATH = "Software\\\\Obrefen\\\\Obrefen PrintBack";
        /// <summary>
        /// This path starts with a backslash so that it can be appended directly to a folder path.
        /// For example, a local application data folder of C:\Users\&lt;user&gt;\AppData\Local
        /// gives C:\Users\&lt;user&gt;\AppData\Local\temp\Obrefen\Obrefen PrintBack.
        /// </summary>
        private const string m_sTEMP_XEROXPRINT_FILE_PATH = "\\temp\\Obrefen\\Obrefen PrintBack";
        /// <summary>
        /// Created in the constructor before the SupportVersion check, because every property,
        /// including that check, reads through it.
        /// </summary>
        private RegistryManager m_RegistryManager;
        /// <summary>
        /// Assigned first in the constructor; it supplies both debug logging and the
        /// AESEncrypt/AESDecrypt calls used by the encrypted properties.
        /// </summary>
        private UtilitiesManager m_UtilitiesManager;
        /// <summary>
        /// Guards only the registry-backed property accessors of this instance. A caller that reads
        /// a value and then writes a changed one makes two separate locked calls, so the pair is
        /// not atomic.
        /// </summary>
        private object m_DataManagerLock = new object();
        /// <summary>
        /// Holds the pending job count under the same registry key; reached only through the three
        /// job-count methods, which do not take m_DataManagerLock.
        /// </summary>
        private JobCountManager m_oJobCountManager;

        /// <summary>
        /// Stored as plain text under the value name "DropboxPrintFolder"; the constructor's
        /// defaults set it to an empty string.
        /// </summary>
        public String DropBoxPrintFolder
        {
            get
            {
                lock (m_DataManagerLock) return m_RegistryManager.GetStringRegistryValue("DropboxPrintFolder");
            }
            set
            {
                lock (m_DataManagerLock) m_RegistryManager.SetStringRegistryValue("DropboxPrintFolder", value);
            }
        }

        public String InstallPath
        {
            get
            {
                lock (m_DataManagerLock) return m_RegistryManager.GetStringRegistryValue("InstallPath");
            }
            set
            {
                lock (m_DataManagerLock) m_RegistryManager.SetStringRegistryValue("InstallPath", value);
            }
        }

        /// <summary>
        /// Read and written through the registry helper's boolean accessors; the constructor's
        /// defaults set it to false.
        /// </summary>
        public bool MobilePrintRegistered
        {
            get
            {
                lock (m_DataManagerLock) return m_RegistryManager.GetBooleanRegistryValue("MobilePrintRegistered");
            }
            set
            {
                lock (m_DataManagerLock) m_RegistryManager.SetBooleanRegistryValue("MobilePrintRegistered", value);
            }
        }

        public bool MobilePrintAuthChanged
        {
            get
            {
                lock (m_DataManagerLock) return m_RegistryManager.GetBooleanRegistryValue("MobilePrintAuthChanged");
            }
            set
            {
                lock (m_DataManagerLock) m_RegistryManager.SetBooleanRegistryValue("MobilePrintAuthChanged", value);
            }
        }

        public bool MobilePrintStopPolling
        {
            get
            {
                lock (m_DataManagerLock) return m_RegistryManager.GetBooleanRegistryValue("MobilePrintStopPolling");
            }
            set
            {
                lock (m_DataManagerLock) m_RegistryManager.SetBooleanRegistryValue("MobilePrintStopPolling", value);
            }
        }

        /// <summary>
        /// The getter passes AESDecrypt the same arguments the setter passes AESEncrypt, including
        /// this value's own name, so the pair stays matched; changing the arguments on one side
        /// only would leave values stored earlier unreadable through this property.
        /// </summary>
        public String MobilePrintResponse
        {
            get
            {
                lock (m_DataManagerLock)
                {
                    String sData = m_RegistryManager.GetStringRegistryValue("MobilePrintResponse");
                    // Decrypts the raw registry string with the same six extra arguments the
                    // setter uses for encryption.
                    return m_UtilitiesManager.AESDecrypt(sData,"MobilePrintResponse", "ObrefenPrint", "SHA1",2, "IV_PLACEHOLDER__", 128);
                }
            }
            set
            {
                lock (m_DataManagerLock)
                {
                    // Encrypts before storing, so the registry holds only the encrypted form; the
                    // value name doubles as an argument, so each property's data is encrypted with
                    // different input.
                    m_RegistryManager.SetStringRegistryValue("MobilePrintResponse", m_UtilitiesManager.AESEncrypt(value, "MobilePrintResponse", "ObrefenPrint", "SHA1", 2, "IV_PLACEHOLDER__", 128));
                };
            }
        }

        public String MobilePrintResult
        {
            get
            {
                lock (m_DataManagerLock)
                {
                    String sData = m_RegistryManager.GetStringRegistryValue("MobilePrintResult");
                    return m_UtilitiesManager.AESDecrypt(sData, "MobilePrintResult", "ObrefenPrint", "SHA1", 2, "IV_PLACEHOLDER__", 128);
                }
            }
            set
            {
                lock (m_DataManagerLock)
                {
                    m_RegistryManager.SetStringRegistryValue("MobilePrintResult", m_UtilitiesManager.AESEncrypt(value, "MobilePrintResult", "ObrefenPrint", "SHA1", 2, "IV_PLACEHOLDER__", 128));
                };
            }
        }

        public String MobilePrintServerAddress
        {
            get
            {
                lock (m_DataManagerLock)
                {
                    String sData = m_RegistryManager.GetStringRegistryValue("MobilePrintServerAddress");
                    return m_UtilitiesManager.AESDecrypt(sData, "MobilePrintServerAddress", "ObrefenPrint", "SHA1", 2, "IV_PLACEHOLDER__", 128);
                }
            }
            set
            {
                lock (m_DataManagerLock)
                {
                    m_RegistryManager.SetStringRegistryValue("MobilePrintServerAddress", m_UtilitiesManager.AESEncrypt(value, "MobilePrintServerAddress", "ObrefenPrint", "SHA1", 2, "IV_PLACEHOLDER__", 128));
                };
            }
        }

          /// <summary>
          /// Round trip on set is dictionary to JSON, JSON to encrypted text, encrypted text to
          /// registry; get runs the same steps backwards. Each get returns a new dictionary, so
          /// editing it changes nothing stored until it is assigned back.
          /// </summary>
          public Dictionary<String, String> MobliePrintAuthParameters
          {
              get
              {
                  lock (m_DataManagerLock)
                  {
                      // A new serializer per call keeps serializer state out of the shared object;
                      // the lock still serializes the registry and encryption work.
                      JavaScriptSerializer oSerializer = new JavaScriptSerializer();
                      string sData = m_RegistryManager.GetStringRegistryValue("MobliePrintAuthParameters");
                      String sOut = m_UtilitiesManager.AESDecrypt(sData, "MobliePrintAuthParameters", "ObrefenPrint", "SHA1",2, "IV_PLACEHOLDER__", 128);
                      // Deserialize with a Type argument returns object, hence the cast; for
                      // example, decrypted text {"a":"1"} becomes a dictionary with key "a" mapped
                      // to "1".
                      return (Dictionary<String, String>)oSerializer.Deserialize(sOut, typeof(Dictionary<String, String>));
                  }
              }
              set
              {
                  lock (m_DataManagerLock)
                  {
                      JavaScriptSerializer oSerializer = new JavaScriptSerializer();
                      // Serializes whatever value is assigned, including null as the constructor
                      // does, then encrypts the JSON text as one string.
                      string sData = oSerializer.Serialize(value);
                      String sOut = m_UtilitiesManager.AESEncrypt(sData, "MobliePrintAuthParameters", "ObrefenPrint", "SHA1",2, "IV_PLACEHOLDER__", 128);
                      m_RegistryManager.SetStringRegistryValue("MobliePrintAuthParameters", sOut);
                  }
              }
          }

        public String MobilePrintEmailAddress
        {
            get
            {
                lock (m_DataManagerLock)
                {
                    String sData = m_RegistryManager.GetStringRegistryValue("MobilePrintEmailAddress");
                    return m_UtilitiesManager.AESDecrypt(sData, "MobilePrintEmailAddress", "ObrefenPrint", "SHA1", 2, "IV_PLACEHOLDER__", 128);
                }
            }
            set
            {
                lock (m_DataManagerLock)
                {
                    m_RegistryManager.SetStringRegistryValue("MobilePrintEmailAddress", m_UtilitiesManager.AESEncrypt(value, "MobilePrintEmailAddress", "ObrefenPrint", "SHA1", 2, "IV_PLACEHOLDER__", 128));
                };
            }
        }

        /// <summary>
        /// Kept as an unparsed string; this class neither checks nor converts its format, and the
        /// constructor's defaults set it to an empty string.
        /// </summary>
        public String MobilePrintNextAuthTime
        {
            get
            {
                lock (m_DataManagerLock)
                {
                    return m_RegistryManager.GetStringRegistryValue("MobilePrintNextAuthTime");
                }
            }
            set
            {
                lock (m_DataManagerLock)
                {
                    m_RegistryManager.SetStringRegistryValue("MobilePrintNextAuthTime", value);
                };
            }
        }


        /// <summary>
        /// Plain-text string like MobilePrintNextAuthTime; whatever format a caller writes is what
        /// later reads return.
        /// </summary>
        public String MobilePrintNextRegisterTime
        {
            get
            {
                lock (m_DataManagerLock)
                {
                    return m_RegistryManager.GetStringRegistryValue("MobilePrintNextRegisterTime");
                }
            }
            set
            {
                lock (m_DataManagerLock)
                {
                    m_RegistryManager.SetStringRegistryValue("MobilePrintNextRegisterTime", value);
                };
            }
        }


        /// <summary>
        /// Stored and returned unchanged, with no encryption step, unlike MobilePrintServerAddress.
        /// </summary>
        public String MobilePrintHomeWorkerURL
        {
            get
            {
                lock (m_DataManagerLock)
                {
                    return  m_RegistryManager.GetStringRegistryValue("MobilePrintHomeWorkerURL");
                }
            }
            set
            {
                lock (m_DataManagerLock)
                {
                    m_RegistryManager.SetStringRegistryValue("MobilePrintHomeWorkerURL", value);
                };
            }
        }

        /// <summary>
        /// Plain-text string; the constructor's defaults set it to an empty string.
        /// </summary>
        public String MobilePrintRegistrationID
        {
            get
            {
                lock (m_DataManagerLock)
                {
                    return m_RegistryManager.GetStringRegistryValue("MobilePrintRegistrationID");
               }
            }
            set
            {
                lock (m_DataManagerLock)
                {
                    m_RegistryManager.SetStringRegistryValue("MobilePrintRegistrationID", value);
                };
            }
        }

        /// <summary>
        /// Encrypted with this value's own name as an argument, the same scheme as the MobilePrint
        /// strings above.
        /// </summary>
        public String EmailAddressToPoll
        {
            get
            {
                lock (m_DataManagerLock)
                {
                    String sData = m_RegistryManager.GetStringRegistryValue("EmailAddressToPoll");
                    return m_UtilitiesManager.AESDecrypt(sData, "EmailAddressToPoll", "ObrefenPrint", "SHA1", 2, "IV_PLACEHOLDER__", 128);
                }
            }
            set
            {
                lock (m_DataManagerLock)
                {
                    m_RegistryManager.SetStringRegistryValue("EmailAddressToPoll", m_UtilitiesManager.AESEncrypt(value, "EmailAddressToPoll", "ObrefenPrint", "SHA1", 2, "IV_PLACEHOLDER__", 128));
                };
            }
        }

        /// <summary>
        /// Encrypted on set and decrypted on get; the constructor's defaults store an encrypted
        /// empty string here.
        /// </summary>
        public String EmailPassword
        {
            get
            {
                lock (m_DataManagerLock)
                {
                    String sData = m_RegistryManager.GetStringRegistryValue("EmailPassword");
                    return m_UtilitiesManager.AESDecrypt(sData, "EmailPassword", "ObrefenPrint", "SHA1", 2, "IV_PLACEHOLDER__", 128);
                }
            }
            set
            {
                lock (m_DataManagerLock)
                {
                    m_RegistryManager.SetStringRegistryValue("EmailPassword", m_UtilitiesManager.AESEncrypt(value, "EmailPassword", "ObrefenPrint", "SHA1", 2, "IV_PLACEHOLDER__", 128));
                };
            }
        }

        /// <summary>
        /// Stored unencrypted, unlike EmailAddressToPoll and EmailPassword.
        /// </summary>
        public String EmailDomain
        {
            get
            {
                lock (m_DataManagerLock)
                {
                    return m_RegistryManager.GetStringRegistryValue("EmailDomain");
                }
            }
            set
            {
                lock (m_DataManagerLock)
                {
                    m_RegistryManager.SetStringRegistryValue("EmailDomain", value);
                };
            }
        }

        /// <summary>
        /// Besides holding a version string, this value marks first run: the constructor writes
        /// every default only when this getter returns null.
        /// </summary>
        public String SupportVersion
        {
            get
            {
                lock (m_DataManagerLock)
                {
                    return m_RegistryManager.GetStringRegistryValue("SupportVersion");
                }
            }
            set
            {
                lock (m_DataManagerLock)
                {
                    m_RegistryManager.SetStringRegistryValue("SupportVersion", value);
                };
            }
        }

        /// <summary>
        /// SMTPHost is one of seven properties the constructor's defaults never write, with
        /// SMTPPort, SendEndOfJobNotifications, SendErrorStatusNotifications, UseSSL, PortNumber
        /// and AirPrintEnabled; what they return before first being set depends on RegistryManager.
        /// </summary>
        public String SMTPHost
        {
            get
            {
                lock (m_DataManagerLock)
                {
                    return m_RegistryManager.GetStringRegistryValue("SMTPHost");
                }
            }
            set
            {
                lock (m_DataManagerLock)
                {
                    m_RegistryManager.SetStringRegistryValue("SMTPHost", value);
                };
            }
        }

        /// <summary>
        /// Read and written through the registry helper's Int32 accessors; no range check is made
        /// here, so any int is stored as given.
        /// </summary>
        public int SMTPPort
        {
            get
            {
                lock (m_DataManagerLock)
                {
                    return m_RegistryManager.GetInt32RegistryValue("SMTPPort");
                }
            }
            set
            {
                lock (m_DataManagerLock)
                {
                    m_RegistryManager.SetInt32RegistryValue("SMTPPort", value);
                };
            }
        }

        /// <summary>
        /// The constructor's defaults set this to true; it is the only boolean default that is
        /// true.
        /// </summary>
        public bool DeletePrintJobs
        {
            get
            {
                lock (m_DataManagerLock)
                {
                    return m_RegistryManager.GetBooleanRegistryValue("DeletePrintJobs");
                }
            }
            set
            {
                lock (m_DataManagerLock)
                {
                    m_RegistryManager.SetBooleanRegistryValue("DeletePrintJobs", value);
                };
            }
        }


        /// <summary>
        /// Not written by the constructor's defaults, so its first value comes from the registry
        /// helper's handling of an absent value.
        /// </summary>
        public bool SendEndOfJobNotifications
        {
            get
            {
                lock (m_DataManagerLock)
                {
                    return m_RegistryManager.GetBooleanRegistryValue("SendEndOfJobNotifications");
                }
            }
            set
            {
                lock (m_DataManagerLock)
                {
                    m_RegistryManager.SetBooleanRegistryValue("SendEndOfJobNotifications", value);
                };
            }
        }

        /// <summary>
        /// Like SendEndOfJobNotifications, absent from the constructor's defaults.
        /// </summary>
        public bool SendErrorStatusNotifications
        {
            get
            {
                lock (m_DataManagerLock)
                {
                    return m_RegistryManager.GetBooleanRegistryValue("SendErrorStatusNotifications");
                }
            }
            set
            {
                lock (m_DataManagerLock)
                {
                    m_RegistryManager.SetBooleanRegistryValue("SendErrorStatusNotifications", value);
                };
            }
        }

        /// <summary>
        /// Plain string; the constructor seeds it with a time two days before construction,
        /// formatted by DateTime.ToString.
        /// </summary>
        public String TrackingDate
        {
            get
            {
                lock (m_DataManagerLock)
                {
                    return m_RegistryManager.GetStringRegistryValue("TrackingDate");
                }
            }
            set
            {
                lock (m_DataManagerLock)
                {
                    m_RegistryManager.SetStringRegistryValue("TrackingDate", value);
                };
            }
        }

        /// <summary>
        /// Boolean flag not written by the constructor's defaults.
        /// </summary>
        public bool UseSSL
        {
            get
            {
                lock (m_DataManagerLock)
                {
                    return m_RegistryManager.GetBooleanRegistryValue("UseSSL");
                }
            }
            set
            {
                lock (m_DataManagerLock)
                {
                    m_RegistryManager.SetBooleanRegistryValue("UseSSL", value);
                };
            }
        }

        /// <summary>
        /// A separate Int32 value from SMTPPort; the two are read and written independently.
        /// </summary>
        public int PortNumber
        {
            get
            {
                lock (m_DataManagerLock)
                {
                    return m_RegistryManager.GetInt32RegistryValue("PortNumber");
                }
            }
            set
            {
                lock (m_DataManagerLock)
                {
                    m_RegistryManager.SetInt32RegistryValue("PortNumber", value);
                };
            }
        }


        /// <summary>
        /// Int32 value; the constructor's default is 60000, stored and returned without any unit
        /// conversion here.
        /// </summary>
        public int EmailPollingDelay
        {
            get
            {
                lock (m_DataManagerLock)
                {
                    return m_RegistryManager.GetInt32RegistryValue("EmailPollingDelay");
                }
            }
            set
            {
                lock (m_DataManagerLock)
                {
                    m_RegistryManager.SetInt32RegistryValue("EmailPollingDelay", value);
                };
            }
        }

        /// <summary>
        /// Plain string; the constructor builds its default from the local application data folder
        /// plus m_sTEMP_XEROXPRINT_FILE_PATH.
        /// </summary>
        public String PrintJobPath
        {
            get
            {
                lock (m_DataManagerLock)
                {
                    return m_RegistryManager.GetStringRegistryValue("PrintJobPath");
                }
            }
            set
            {
                lock (m_DataManagerLock)
                {
                    m_RegistryManager.SetStringRegistryValue("PrintJobPath", value);
                };
            }
        }

        /// <summary>
        /// The registry value name is "SysShutdown", not the property name, so a search for
        /// "SystemShutdown" in the registry finds nothing.
        /// </summary>
        public bool SystemShutdown
        {
            get
            {
                lock (m_DataManagerLock)
                {
                    return m_RegistryManager.GetBooleanRegistryValue("SysShutdown");
                }
            }
            set
            {
                lock (m_DataManagerLock)
                {
                    m_RegistryManager.SetBooleanRegistryValue("SysShutdown", value);
                };
            }
        }

        /// <summary>
        /// Registry value name is "UseDropbox"; Windows registry value names are case-insensitive,
        /// so the casing difference from the property name has no effect.
        /// </summary>
        public bool UseDropBox
        {
            get
            {
                lock (m_DataManagerLock)
                {
                    return m_RegistryManager.GetBooleanRegistryValue("UseDropbox");
                }
            }
            set
            {
                lock (m_DataManagerLock)
                {
                    m_RegistryManager.SetBooleanRegistryValue("UseDropbox", value);
                };
            }
        }

        /// <summary>
        /// Boolean flag; the constructor's defaults set it to false.
        /// </summary>
        public bool UseBoxNet
        {
            get
            {
                lock (m_DataManagerLock)
                {
                    return m_RegistryManager.GetBooleanRegistryValue("UseBoxNet");
                }
            }
            set
            {
                lock (m_DataManagerLock)
                {
                    m_RegistryManager.SetBooleanRegistryValue("UseBoxNet", value);
                };
            }
        }

        public bool UseMobilePrint
        {
            get
            {
                lock (m_DataManagerLock)
                {
                    return m_RegistryManager.GetBooleanRegistryValue("UseMobilePrint");
                }
            }
            set
            {
                lock (m_DataManagerLock)
                {
                    m_RegistryManager.SetBooleanRegistryValue("UseMobilePrint", value);
                };
            }
        }

        /// <summary>
        /// Boolean flag stored unencrypted, while the BoxNet code and tokens below are encrypted.
        /// </summary>
        public bool BoxNetAuthenticated
        {
            get
            {
                lock (m_DataManagerLock)
                {
                    return m_RegistryManager.GetBooleanRegistryValue("BoxNetAuthenticated");
                }
            }
            set
            {
                lock (m_DataManagerLock)
                {
                    m_RegistryManager.SetBooleanRegistryValue("BoxNetAuthenticated", value);
                };
            }
        }

        /// <summary>
        /// Encrypted like the other credential strings, with "BoxNetAuthCode" passed as both value
        /// name and encryption argument.
        /// </summary>
        public String BoxNetAuthCode
        {
            get
            {
                lock (m_DataManagerLock)
                {
                    String sData = m_RegistryManager.GetStringRegistryValue("BoxNetAuthCode");                  
                    return m_UtilitiesManager.AESDecrypt(sData, "BoxNetAuthCode", "ObrefenPrint", "SHA1", 2, "IV_PLACEHOLDER__", 128);
                }
            }
            set
            {
                lock (m_DataManagerLock)
                {
                    m_RegistryManager.SetStringRegistryValue("BoxNetAuthCode", m_UtilitiesManager.AESEncrypt(value, "BoxNetAuthCode", "ObrefenPrint", "SHA1", 2, "IV_PLACEHOLDER__", 128));
                };
            }
        }

        /// <summary>
        /// Encrypted on set and decrypted on get, using its own value name as an argument.
        /// </summary>
        public String BoxNetAccessToken
        {
            get
            {
                lock (m_DataManagerLock)
                {
                    String sData = m_RegistryManager.GetStringRegistryValue("BoxNetAccessToken");
                    return m_UtilitiesManager.AESDecrypt(sData, "BoxNetAccessToken", "ObrefenPrint", "SHA1", 2, "IV_PLACEHOLDER__", 128);
                }
            }
            set
            {
                lock (m_DataManagerLock)
                {
                    m_RegistryManager.SetStringRegistryValue("BoxNetAccessToken", m_UtilitiesManager.AESEncrypt(value, "BoxNetAccessToken", "ObrefenPrint", "SHA1", 2, "IV_PLACEHOLDER__", 128));
                };
            }
        }

        /// <summary>
        /// Same encrypted round trip as BoxNetAccessToken, keyed by its own name.
        /// </summary>
        public String BoxNetRefreshToken
        {
            get
            {
                lock (m_DataManagerLock)
                {
                    String sData = m_RegistryManager.GetStringRegistryValue("BoxNetRefreshToken");
                    return m_UtilitiesManager.AESDecrypt(sData, "BoxNetRefreshToken", "ObrefenPrint", "SHA1", 2, "IV_PLACEHOLDER__", 128);
                }
            }
            set
            {
                lock (m_DataManagerLock)
                {
                    m_RegistryManager.SetStringRegistryValue("BoxNetRefreshToken", m_UtilitiesManager.AESEncrypt(value, "BoxNetRefreshToken", "ObrefenPrint", "SHA1", 2, "IV_PLACEHOLDER__", 128));
                };
            }
        }

        /// <summary>
        /// Uses the registry helper's long accessors, the only 64-bit value here; the constructor's
        /// default is 0.
        /// </summary>
        public long BoxNetAccessTokenExpiration
        {
            get
            {
                lock (m_DataManagerLock)
                {
                    return m_RegistryManager.GetLongRegistryValue("BoxNetAccessTokenExpiration");
                }
            }
            set
            {
                lock (m_DataManagerLock)
                {
                    m_RegistryManager.SetLongRegistryValue("BoxNetAccessTokenExpiration", value);
                };
            }
        }

        /// <summary>
        /// The BoxNet ID strings from here on are stored as plain text and default to empty
        /// strings.
        /// </summary>
        public String BoxNetPrintQueueID
        {
            get
            {
                lock (m_DataManagerLock)
                {
                    return m_RegistryManager.GetStringRegistryValue("BoxNetPrintQueueID");
                }
            }
            set
            {
                lock (m_DataManagerLock)
                {
                    m_RegistryManager.SetStringRegistryValue("BoxNetPrintQueueID", value);
                };
            }
        }

        /// <summary>
        /// Plain-text ID string, defaulting to an empty string.
        /// </summary>
        public String BoxNetPrintBackID
        {
            get
            {
                lock (m_DataManagerLock)
                {
                    return m_RegistryManager.GetStringRegistryValue("BoxNetPrintBackID");
                }
            }
            set
            {
                lock (m_DataManagerLock)
                {
                    m_RegistryManager.SetStringRegistryValue("BoxNetPrintBackID", value);
                };
            }
        }

        /// <summary>
        /// Plain-text ID string, defaulting to an empty string.
        /// </summary>
        public String BoxNetDocumentsID
        {
            get
            {
                lock (m_DataManagerLock)
                {
                    return m_RegistryManager.GetStringRegistryValue("BoxNetDocumentsID");
                }
            }
            set
            {
                lock (m_DataManagerLock)
                {
                    m_RegistryManager.SetStringRegistryValue("BoxNetDocumentsID", value);
                };
            }
        }

        /// <summary>
        /// Plain-text ID string, defaulting to an empty string.
        /// </summary>
        public String BoxNetPhotosID
        {
            get
            {
                lock (m_DataManagerLock)
                {
                    return m_RegistryManager.GetStringRegistryValue("BoxNetPhotosID");
                }
            }
            set
            {
                lock (m_DataManagerLock)
                {
                    m_RegistryManager.SetStringRegistryValue("BoxNetPhotosID", value);
                };
            }
        }

        /// <summary>
        /// Plain-text ID string, defaulting to an empty string.
        /// </summary>
        public String BoxNetLogFileID
        {
            get
            {
                lock (m_DataManagerLock)
                {
                    return m_RegistryManager.GetStringRegistryValue("BoxNetLogFileID");
                }
            }
            set
            {
                lock (m_DataManagerLock)
                {
                    m_RegistryManager.SetStringRegistryValue("BoxNetLogFileID", value);
                };
            }
        }

        /// <summary>
        /// Boolean flag not among the constructor's defaults.
        /// </summary>
        public bool AirPrintEnabled
        {
            get
            {
                lock (m_DataManagerLock)
                {
                    return m_RegistryManager.GetBooleanRegistryValue("AirPrintEnabled");
                }
            }
            set
            {
                lock (m_DataManagerLock)
                {
                    m_RegistryManager.SetBooleanRegistryValue("AirPrintEnabled", value);
                };
            }
        }

        /// <summary>
        /// Stored and returned unchanged, with no AESEncrypt or AESDecrypt step; the constructor's
        /// default is an empty string.
        /// </summary>
        public String SecurityKey
        {
            get
            {
                lock (m_DataManagerLock)
                {
                    return m_RegistryManager.GetStringRegistryValue("SecurityKey");
                }
            }
            set
            {
                lock (m_DataManagerLock)
                {
                    m_RegistryManager.SetStringRegistryValue("SecurityKey", value);
                };
            }
        }

        /// <summary>
        /// Delegates straight to JobCountManager without taking m_DataManagerLock, so any
        /// coordination between threads comes from JobCountManager alone.
        /// </summary>
        public void IncrementJobCount()
        {
            m_oJobCountManager.IncrementJobCount();
        }

        /// <summary>
        /// Delegates to JobCountManager without the lock, like IncrementJobCount.
        /// </summary>
        public void DecrementJobCount()
        {
            m_oJobCountManager.DecrementJobCount();
        }

        /// <summary>
        /// Returns JobCountManager's answer directly; the count may change on another thread as
        /// soon as it returns.
        /// </summary>
        public bool NoJobsPending()
        {
            return m_oJobCountManager.NoJobsPending();
        }

        /// <summary>
        /// Order matters: the utilities manager is stored first for logging and encryption, then
        /// the registry helper is created, and only then can SupportVersion be read for the
        /// first-run check.
        /// </summary>
        public SafeDataManager(UtilitiesManager utilitiesManager)
        {
            this.m_UtilitiesManager = utilitiesManager;
            m_UtilitiesManager.DebugLogMessage("SafeDataManager::SafeDataManager (Constructor): Entered");

            // Both helpers receive the same key path, so the settings and the job count share one
            // registry location.
            this.m_RegistryManager = new RegistryManager(m_sXEROXPRINT_REGISTRY_PATH, m_UtilitiesManager);
            this.m_oJobCountManager = new JobCountManager(m_sXEROXPRINT_REGISTRY_PATH);
            // A null SupportVersion is taken as "nothing stored yet". On any later run it holds
            // "1.0" or another non-null value, and no defaults are written.
            if (SupportVersion == null)
            {
                m_UtilitiesManager.DebugLogMessage("SafeDataManager::SafeDataManager (Constructor): No registry values set, setting default values");
                // Each assignment below goes through its property setter, so every default takes
                // the lock separately and encrypted properties store encrypted empty strings.
                InstallPath = "";
                EmailAddressToPoll = "";
                EmailPassword = "";
                EmailDomain = "";
                // SupportVersion is the fifth default written; if a later write throws, the null
                // check is already satisfied on the next construction, and the remaining defaults
                // are not retried.
                SupportVersion = "1.0";
                DeletePrintJobs = true;
                SystemShutdown = false;
                DropBoxPrintFolder = "";
                UseDropBox = false;
                UseBoxNet = false;
                BoxNetAuthenticated = false;
                BoxNetPrintQueueID = "";
                BoxNetPrintBackID = "";
                BoxNetDocumentsID = "";
                BoxNetPhotosID = "";
                BoxNetLogFileID = "";
                BoxNetAuthCode = "";
                BoxNetAccessToken = "";
                BoxNetRefreshToken = "";
                BoxNetAccessTokenExpiration = 0;
                UseMobilePrint = false;
                MobilePrintEmailAddress = "";
                MobilePrintServerAddress = "";
                MobilePrintResult = "";
                MobilePrintResponse = "";
                MobilePrintAuthChanged = false;
                MobilePrintRegistered = false;
                MobilePrintNextAuthTime = "";
                MobilePrintNextRegisterTime = "";
                MobilePrintHomeWorkerURL = "";
                MobilePrintRegistrationID = "";
                // Through the setter, null is serialized to JSON and then encrypted like any other
                // dictionary value.
                MobliePrintAuthParameters = null;
                MobilePrintStopPolling = false;
                SecurityKey = "";
                // Default delay value, stored as an Int32 with no unit conversion in this class.
                EmailPollingDelay = 60000;
                // Returns the current user's local application data folder;
                // m_sTEMP_XEROXPRINT_FILE_PATH starts with a backslash, so plain concatenation
                // yields a valid subfolder path.
                String AppDataPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
                PrintJobPath = AppDataPath + m_sTEMP_XEROXPRINT_FILE_PATH;
                m_UtilitiesManager.DebugLogMessage("SafeDataManager::SafeDataManager (Constructor): PrintAttachmentPath = {0}", PrintJobPath);
                // Seeds the value with the construction time minus two days, at the same time of
                // day, as text in the current culture's date and time format.
                TrackingDate = DateTime.Now.AddDays(-2).ToString();
            }
            m_UtilitiesManager.DebugLogMessage("SafeDataManager::SafeDataManager (Constructor): Exited");
        }

        /// <summary>
        /// Closes only the registry helper. It takes no lock and leaves m_oJobCountManager open, so
        /// it is not ordered against accessors still running on other threads.
        /// </summary>
        public void Close()
        {
            m_RegistryManager.Close();
        }
    }
}
