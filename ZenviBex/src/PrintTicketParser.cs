/************************************************************************
 * Parses the XPIF print ticket that accompanies a job submit request.
 * 
 * Parser doesn't validate the XML. It just looks for specific 
 * elements within the XML and then extracts that textual data.   
 ***********************************************************************/
using System;
using System.Xml;
using PrintJobSettings;
using System.Collections.Generic;

using Utilities;

namespace ZenviBex
{
    /// <summary>
    /// Reads nothing until ParsePrintTicket runs; every private getter depends on the elements that
    /// method stores, so none may be called before it.
    /// </summary>
    internal class PrintTicketParser
    {
        private SafeDataManager m_oDataManager;
        /// <summary>
        /// Passed unchanged to XmlDocument.Load, which accepts a file path or URL.
        /// </summary>
        private String          m_sXMLFile;
        /// <summary>
        /// Set by ParsePrintTicket to the root's print-settings/xpif element; every getter except
        /// GetPlatformVersion looks under it.
        /// </summary>
        private XmlElement      m_oXPIFPrintSettingsElement;
        private XmlDocument     m_oXMLDoc;

        public PrintTicketParser(String sXMLFile, SafeDataManager oDataManager) 
        {
            m_sXMLFile = sXMLFile;
            m_oDataManager = oDataManager;
        }

        /// <summary>
        /// Builds a fresh document on each call. If print-settings is missing, the indexer returns
        /// null and the next line throws; if xpif is missing, the first getter throws. Either way
        /// the catch below returns null.
        /// </summary>
        public JobSettings ParsePrintTicket() 
        {
            m_oXMLDoc = new XmlDocument();
            // Without a resolver, Load does not fetch external DTDs or entities the ticket refers
            // to.
            m_oXMLDoc.XmlResolver = null;
            JobSettings oJobSettings = null;
            // Any exception makes the result null, so a ticket that cannot be read is never
            // taken with only part of its settings.
            try {
                m_oXMLDoc.Load(m_sXMLFile);
                m_oXPIFPrintSettingsElement = m_oXMLDoc.DocumentElement["print-settings"];
                m_oXPIFPrintSettingsElement = m_oXPIFPrintSettingsElement["xpif"];

                // Most settings are passed on as raw element text with no validation here; for
                // example a copies value of "abc" is stored as it stands.
                oJobSettings = new JobSettings();
                oJobSettings.SetVersion( GetPlatformVersion() );
                oJobSettings.SetCopies( GetCopies() );
                oJobSettings.SetMediaSizeX( GetMediaSizeX() );
                oJobSettings.SetMediaSizeY( GetMediaSizeY() );
                oJobSettings.SetMediaMismatchPolicy( GetMediaMismatchPolicy() );
                oJobSettings.SetHoldPrint( GetHoldPrint() );
                oJobSettings.SetServicePassword( GetServicePassword() );
                oJobSettings.SetSaveState(GetSaveState());
                oJobSettings.SetSaveLocations( GetSaveLocations() );
            } catch ( Exception ex ) {
                ex.HelpLink = "";
                oJobSettings = null;
            }
            return oJobSettings;
        }
        /* This function gets the servicePassword from the Xpif XML
         */
        private String GetServicePassword()
        {
            // The indexer returns the first child element of that name, or null, so each missing
            // level falls through to the default.
            XmlElement oOpAttribute = m_oXPIFPrintSettingsElement["xpif-operation-attributes"];
            if (oOpAttribute != null)
            {
                XmlElement oPwdElement = oOpAttribute["job-originating-user-password"];
                if (oPwdElement != null)
                {
                    // InnerText is the element's text, "" when the element is empty.
                    return oPwdElement.InnerText;
                }
            }

            return "";
        }

        /// <summary>
        /// Returns the job-hold-until text as is, or "" when the element is absent; no meaning is
        /// given to the value here.
        /// </summary>
        private String GetHoldPrint()
        {
            XmlElement oJobTemplateAttribute = m_oXPIFPrintSettingsElement["job-template-attributes"];
            if (oJobTemplateAttribute != null)
            {
                XmlElement oHoldPrintElement = oJobTemplateAttribute["job-hold-until"];
                if (oHoldPrintElement != null)
                {
                    return oHoldPrintElement.InnerText;
                }
            }

            return "";
        }

        /* This function gets the mediaMismatchPolicy from the Xpif XML
         */
        private String GetMediaMismatchPolicy()
        {
            // Returns the policy text unchanged, or "" when either element is missing.
            XmlElement oJobTemplateAttribute = m_oXPIFPrintSettingsElement["job-template-attributes"];
            if (oJobTemplateAttribute != null)
            {
                XmlElement oMediaMismatchElement = oJobTemplateAttribute["media-mismatch-size-policy"];
                if (oMediaMismatchElement != null)
                {
                    return oMediaMismatchElement.InnerText;
                }
            }

            return "";
        }

        /* This function gets the Media-size-Y from the XPIF XML
         */
        private String GetMediaSizeY()
        {
            // Walks job-template-attributes, media-col, media-size and y-dimension, taking the
            // first match at each level.
            XmlElement oJobTemplateAttribute = m_oXPIFPrintSettingsElement["job-template-attributes"];
            if (oJobTemplateAttribute != null) 
            {
                XmlElement oMediaCol = oJobTemplateAttribute["media-col"];
                if (oMediaCol != null) 
                {
                    XmlElement oMediaSize = oMediaCol["media-size"];
                    if (oMediaSize != null) 
                    {
                        XmlElement oYDim = oMediaSize["y-dimension"];
                        if (oYDim != null) 
                        {
                            return oYDim.InnerText;
                        }
                    }
                }
            }

            // The default applies only when some element on the path is missing; an empty
            // y-dimension element yields "" instead.
            return "17780";
        }

        /* This function gets the Media-size-X from the XPIF XML
         */
        private String GetMediaSizeX() 
        {
            // Same walk as GetMediaSizeY, ending at x-dimension.
            XmlElement oJobTemplateAttribute = m_oXPIFPrintSettingsElement["job-template-attributes"];
            if (oJobTemplateAttribute != null) 
            {
                XmlElement oMediaCol = oJobTemplateAttribute["media-col"];
                if (oMediaCol != null) 
                {
                    XmlElement oMediaSize = oMediaCol["media-size"];
                    if (oMediaSize != null) 
                    {
                        XmlElement oXDim = oMediaSize["x-dimension"];
                        if (oXDim != null) 
                        {
                            return oXDim.InnerText;
                        }
                    }
                }
            }

            // As with the Y size, only a missing element gives this default; an empty one yields
            // "".
            return "12700";
        }


        /* This function gets the copies from the Xpif XML file
         */
        private String GetCopies()
        {
            XmlElement oJobTemplateAttribute = m_oXPIFPrintSettingsElement["job-template-attributes"];
            if (oJobTemplateAttribute != null)
            {
                XmlElement oCopies = oJobTemplateAttribute["copies"];
                if (oCopies != null)
                {
                    return oCopies.InnerText;
                }
            }

            // An absent copies element gives "1"; a present but empty one gives "".
            return "1";
        }

        /* This function gets the Platform Version from the Xpif XML file
         */
        private String GetPlatformVersion()
        {
            // Read directly under the document root, not under the xpif element used by the other
            // getters.
            XmlElement oVersion = m_oXMLDoc.DocumentElement["print-agent-platform-version"];
            if (oVersion != null)
            {
                return oVersion.InnerText;
            }

            return "";
        }

        /* This function gets the SaveType from the Xpif XML file
         */
        private JobSettings.PrintJobSaveStates GetSaveState()
        {
            XmlElement JobTemplateAttribute = m_oXPIFPrintSettingsElement["job-template-attributes"];
            if (JobTemplateAttribute != null)
            {
                XmlElement JobSaveDispositionAttribute = JobTemplateAttribute["job-save-disposition"];
                if (JobSaveDispositionAttribute != null)
                {
                    XmlElement SaveDisposition = JobSaveDispositionAttribute["save-disposition"];
                    if (SaveDisposition != null)
                    {
                        string dispType = SaveDisposition.InnerText;
                        // Lower-casing lets "Print-Save" and "print-save" match alike; any other
                        // text maps to None.
                        switch (dispType.ToLower())
                        {
                            case "none":
                                return JobSettings.PrintJobSaveStates.None;
                            case "save-only":
                                return JobSettings.PrintJobSaveStates.SaveOnly;
                            case "print-save":
                                return JobSettings.PrintJobSaveStates.PrintAndSave;
                            default:
                                return JobSettings.PrintJobSaveStates.None;
                        }
                    }
                }
            }

            // A missing job-template-attributes, job-save-disposition or save-disposition element
            // also gives None.
            return JobSettings.PrintJobSaveStates.None;
        }

        /* This function gets the SaveLocation from the Xpif XML file if it was specified
         */
        private List<string> GetSaveLocations()
        {
            // Stays null when save-info is absent; a present save-info with no child elements
            // gives an empty list, so callers can tell the two apart.
            List<string> saveLocs = null;
            XmlElement JobTemplateAttribute = m_oXPIFPrintSettingsElement["job-template-attributes"];
            if (JobTemplateAttribute != null)
            {
                XmlElement JobSaveDispositionAttribute = JobTemplateAttribute["job-save-disposition"];
                if (JobSaveDispositionAttribute != null)
                {
                    XmlElement SaveInfoTable = JobSaveDispositionAttribute["save-info"];
                    if (SaveInfoTable != null)
                    {
                        saveLocs = new List<string>();
                        // foreach casts each child node to XmlElement; a comment or text node
                        // inside save-info fails the cast, and ParsePrintTicket then returns null.
                        foreach (XmlElement elem in SaveInfoTable)
                        {
                            // InnerText joins the text of all descendants of each child, so nested
                            // markup is flattened into one string.
                            saveLocs.Add(elem.InnerText);
                        }
                    }
                }
            }
            return saveLocs;
        }
    }
}
