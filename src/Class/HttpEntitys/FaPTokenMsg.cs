/*
 * Carries a username/password pair, and a Msg subclass returning its data as one string.
 */
using System;
using Newtonsoft.Json;

namespace CloudBiddingFileTool.Class.HttpEntitys
{
    class FaPYH
    {
        public String username { get; set; }

        public String password { get; set; }
    }

    class FaPTokenMsg : Msg
    {
        public String data { get; set; }

    }

}
