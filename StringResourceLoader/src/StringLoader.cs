/*
 * Finds a satellite resource assembly in a culture-named subfolder beside an assembly, loads it by
 * file path and wraps a ResourceManager over its strings table so strings can be looked up by id.
 * Each constructor sets the shared manager field, which the instance GetString overloads then
 * read. One constructor takes a ready manager, one takes an explicit culture folder and rethrows
 * load errors, and the parameterless one picks a supported language from the current culture and
 * falls back to English when that folder's file is absent.
 */
using System;
using System.Resources;
using System.Reflection;
using System.IO;
namespace StringResourceLoader
{
    public class StringLoader
    {
        ResourceManager m_oResourceManager;
        System.Globalization.CultureInfo m_oCultureInfo;

        /// <summary>
        /// Stores the given manager and culture as they are; no file is loaded.
        /// </summary>
        public StringLoader(ResourceManager oRM, System.Globalization.CultureInfo oCI)
        {
            m_oResourceManager = oRM;
            m_oCultureInfo = oCI;
        }
        public StringLoader(string sCulture)
        {
            // The folder is the one holding this library itself, not the caller's.
            string sAssemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string sAssemblyFullName = Assembly.GetExecutingAssembly().FullName;
            // FullName has the form "Name, Version=..., Culture=..., PublicKeyToken=..."; cutting
            // at the first comma keeps only the simple name.
            sAssemblyFullName = sAssemblyFullName.Remove(sAssemblyFullName.IndexOf(","));
            // With culture "de" this gives the folder, then \de\, then the simple name plus
            // ".resources.dll".
            string sResourcePath = sAssemblyPath + @"\" + sCulture + @"\" + sAssemblyFullName + ".resources.dll";
            try
            {
            string sNamespace = this.GetType().Namespace;
            Assembly oAssembly = Assembly.LoadFile(sResourcePath);
            // This must match the embedded table's manifest name, e.g.
            // "StringResourceLoader.Properties.strings.de"; GetType() takes the namespace of the
            // runtime type, so a subclass elsewhere changes it.
            string sResourceName = sNamespace + ".Properties.strings." + sCulture;
            m_oResourceManager = new ResourceManager(sResourceName, oAssembly);
            }
            catch (System.Exception ex)
            {
                // A load failure reaches the caller here, not as a NullReferenceException in a
                // later GetString.
                ex.HelpLink = "";
                m_oResourceManager = null;
                m_oCultureInfo = null;
                throw;
            }
        }
        /// <summary>
        /// Reduces the current culture to a two-letter language code from a fixed set, with "en"
        /// for anything else.
        /// </summary>
        private string GetCulture()
        {
            //Determine Current Culture        
            string sCulture = System.Globalization.CultureInfo.CurrentCulture.ToString();
            //Initialize local variables
            string[] sCultureInfo;
            string sLanguage, sCountry;
            //Split current culture string to get language and country values
            sCultureInfo = sCulture.Split(new char[] { '-' });
            sLanguage = sCultureInfo[0];
            // "fr-CA" splits into "fr" and "CA"; the invariant culture's empty name gives a single
            // empty part, which falls to the default.
            sCountry = sCultureInfo.Length > 1 ? sCultureInfo[1] : "";
            //Validate to allow only supported languages
            switch (sLanguage.ToLower() )
            {
                case "en":
                    sCulture = "en";
                    break;
                case "es":
                    sCulture = "es"; 
                    break;
                case "de":
                    sCulture = "de"; 
                    break;
                case "fr":
                    sCulture = "fr"; 
                    break;
                case "pt":
                    sCulture = "pt"; 
                    break;
                case "it":
                    sCulture = "it";
                    break;
                case "ru": 
                    sCulture = "ru";
                    break;
                default:
                    sCulture = "en";
                    break;
            }
            return sCulture;
        }

        public StringLoader()
        {
            string sCulture = GetCulture();
            // GetCallingAssembly is the assembly whose code called this constructor, so the
            // satellite files are looked for beside that caller.
            string sAssemblyPath = Path.GetDirectoryName(Assembly.GetCallingAssembly().Location);
            string sAssemblyFullName = Assembly.GetCallingAssembly().FullName;
            sAssemblyFullName = sAssemblyFullName.Remove(sAssemblyFullName.IndexOf(","));
            string sResourcePath = sAssemblyPath + @"\" + sCulture + @"\" + "EvnoVia" + ".resources.dll";
            if (!File.Exists(sResourcePath))
            {
                // No strings for this language: the English ones are used.
                sCulture = "en";
                sResourcePath = sAssemblyPath + @"\" + sCulture + @"\" + "EvnoVia" + ".resources.dll";
            }
            try
            {
                string sNamespace = this.GetType().Namespace;
                Assembly oAssembly = Assembly.LoadFile(sResourcePath);
                string sResourceName = sNamespace + ".Properties.strings." + sCulture;
                m_oResourceManager = new ResourceManager(sResourceName, oAssembly);
            }
            catch (System.Exception ex)
            {
                // This error is not rethrown, so the object is still built, with a null manager.
                ex.HelpLink = "";
                m_oResourceManager = null;
                m_oCultureInfo = null;
            }
        }

        public string GetString(string sId)
        {
            // Uses the current UI culture; ResourceManager returns null for an id it does not
            // find.
            return m_oResourceManager.GetString(sId);
        }
        public string GetString(string sId, System.Globalization.CultureInfo oCulture)
        {
            // The given culture overrides the current UI culture for this lookup only.
            return m_oResourceManager.GetString(sId, oCulture);
        }
        /// <summary>
        /// Uses only the passed manager and ignores this instance's state.
        /// </summary>
        public string GetStringFromResource(string sId, ResourceManager oRM)
        {
            return oRM.GetString(sId);
        }
    }
}
