using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MobilePrintAPI
{
    /// <summary>
    /// Class co-relating to response UIParam group received from cloud service
    /// </summary>
    [DataContract]
    public class UIParamGroup
    {
        /// <summary>
        /// Text about the UI Param
        /// </summary>
        [DataMember(Name = "Description")]
        public string Description { get; set; }

        /// <summary>
        /// Contains list of UIParams in the current group
        /// </summary>
        [DataMember(Name = "UIParams")]
        public List<UIParam> UIParams { get; set; }
    }
}
