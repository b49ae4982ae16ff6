using System.Runtime.Serialization;

namespace MobilePrintAPI
{
    /// <summary>
    /// Class co-relating to UIParam received from cloud service
    /// </summary>
    [DataContract]
    public class UIParam
    {
        /// <summary>
        /// Text about the UI Param
        /// </summary>
        [DataMember(Name = "Description")]
        public string Description { get; set; }

        /// <summary>
        /// currently same as parameter key
        /// </summary>
        [DataMember(Name = "DictionaryName")]
        public string DictionaryName { get; set; }

        /// <summary>
        /// current parameter value
        /// </summary>
        [DataMember(Name = "DictionaryValue")]
        public string DictionaryValue { get; set; }

        /// <summary>
        /// Indicates whether the parameter is a required field?
        /// </summary>
        [DataMember(Name = "IsRequired")]
        public bool IsRequired { get; set; }

        /// <summary>
        /// Indicates whether the parameter is a secure parameter?  E.g. password
        /// </summary>
        [DataMember(Name = "IsSecure")]
        public bool IsSecure { get; set; }

        /// <summary>
        /// Indicates whether this parameter should be visible in UI - usually null/False means not show it
        /// </summary>
        [DataMember(Name = "IsVisible")]
        public bool IsVisible { get; set; }

        /// <summary>
        /// Native UI Keyboard Type 
        /// (default text - 0, password - 1, IpAddress -2, Port Number -3), default text -0.
        /// </summary>
        [DataMember(Name = "KeyboardType")]
        public int KeyboardType { get; set; }

        /// <summary>
        /// Label text for the parameter
        /// </summary>
        [DataMember(Name = "Label")]
        public string Label { get; set; }

        /// <summary>
        /// PlaceHolder for the parameter
        /// </summary>
        [DataMember(Name = "PlaceHolder")]
        public string PlaceHolder { get; set; }
    }
}
