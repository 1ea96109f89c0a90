using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace SecurityAssessmentTool.Common.Services.UpdatabilityService
{
    /// <summary>
    /// Data collected from "url" and "description" attributes in an element.
    /// </summary>
    public class Content
    {
        /// <summary>
        /// The data from the "url" attribute.
        /// </summary>
        [JsonProperty("url", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public string Url { get; set; }

        /// <summary>
        /// The data from the "description" attribute.
        /// </summary>
        [JsonProperty("description", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public string Description { get; set; }
    }
}
