/*
 * Pairs a channel's identifier with its display name; the constructor stores both arguments
 * unchanged and leaves them settable.
 */
using System;

namespace Mivolix.DocumentCapture.Action
{
    public class ChannelInfo
    {
        public string Id { get; set; }
        public string DisplayName {  get; set; }

        public ChannelInfo(string id, string displayName)
        {
            Id = id;
            DisplayName = displayName;
        }
    }
}
