/*
 * Plain data item pairing a title and an icon source with a target Type.
 */
using System;

namespace edge.Model
{
    public class MasterPageItem
    {
        public MasterPageItem()
        {

        }

        public string Title { get; set; }

        public string IconSource { get; set; }

        public System.Type TargetType { get; set; }
    }
}
