/*
 * Holds one bidder's details as seven string properties, each a plain pass-through to its own
 * private field, with System.Text.Json attributes naming the JSON key. The keys do not all follow
 * the property names: Template is read from "name", Legal from "person" and Phone from "iphone".
 * Renaming a property therefore leaves the JSON unchanged, but changing an attribute breaks the
 * mapping.
 */
using CloudBiddingFileTool.Class;
using SqlSugar;
using System.Text.Json.Serialization;

namespace CloudBiddingFileTool.Class
{
    class CBidder
    {
        [JsonPropertyName("id")]
        public string ID
        {
            get => this._ID;
            set
            {
                this._ID = value;
            }
        }

        [JsonPropertyName("name")]
        public string Template
        {
            get => this._Template;
            set
            {
                this._Template = value;
            }
        }

        [JsonPropertyName("person")]
        public string Legal
        {
            get => this._Legal;
            set
            {
                this._Legal = value;
            }
        }

        [JsonPropertyName("contact")]
        public string Contact
        {
            get => this._Contact;
            set
            {
                this._Contact = value;
            }
        }

        [JsonPropertyName("iphone")]
        public string Phone
        {
            get => this._Phone;
            set
            {
                this._Phone = value;
            }
        }

        [JsonPropertyName("email")]
        public string EMail
        {
            get => this._EMail;
            set
            {
                this._EMail = value;
            }
        }

        [JsonPropertyName("addr")]
        public string Address
        {
            get => this._Address;
            set
            {
                this._Address = value;
            }
        }

        /// <summary>
        /// The backing fields start as null, so any key missing from the JSON leaves its property
        /// null rather than empty.
        /// </summary>
        private string _ID;
        private string _Template;
        private string _Legal;
        private string _Contact;
        private string _Phone;
        private string _EMail;
        private string _Address;
    }
}
