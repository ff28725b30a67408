/*
 * Describes one camera image entry read from the service's JSON list, with attributes that map
 * snake_case keys to these properties.
 */
namespace LorveLin
{
    using System.Collections.Generic;
    using System.Text.Json.Serialization;
    using Newtonsoft.Json;

    public class ImageItemModel
    {
        [JsonProperty("cam_id")]
        public int Cam_Id { get; set; }

        [JsonProperty("image_id")]
        public int Image_Id { get; set; }

        public string Name { get; set; }

        [JsonProperty("settings")]
        public string Settings { get; set; }

        [JsonProperty("distributor_logo")]
        public string Distributor_logo { get; set; }

        /// <summary>
        /// System.Text.Json, which ImageService uses, ignores JsonProperty. Its case-insensitive
        /// matching already pairs "cam_id" with Cam_Id, but "image_url" needs this explicit name to
        /// reach Image.
        /// </summary>
        [JsonProperty("image_url")]
        [JsonPropertyName("image_url")]
        public string Image { get; set; }

        [JsonProperty("has_bestshot")]
        public bool Has_bestshot { get; set; }

        public string Status { get; set; }

        [JsonProperty("customer_id")]
        public int Customer_Id { get; set; }

        [JsonProperty("customer_name")]
        public string Customer_Name { get; set; }

        [JsonProperty("live_ticker")]
        public string Live_Ticker { get; set; }

        [JsonProperty("live_ticker_height")]
        public string Live_Ticker_Height { get; set; }

        public List<ImageItemLogoModel> Logos { get; set; }

        /// <summary>
        /// Joins the customer and camera names, e.g. Customer_Name "Shop" and Name "Gate" give
        /// "Shop - Gate"; the settings window sorts and lists cameras by it.
        /// </summary>
        public string FullName { get { return this.Customer_Name + " - " + this.Name; } }

        public bool IsSelected { get; set; }
    }
}
