/*
 * Extends Msg so that a response carries a list of Person records as data.
 */
using System.Collections.Generic;

namespace CloudBiddingFileTool.Class.HttpEntitys
{
    internal class PersonMsg : Msg
    {
        public List<Person> data { get; set; }
    }
}
