/*
 * Pairs a team's identifier with its display name, storing both constructor arguments unchanged
 * and leaving them settable.
 */
using System;

namespace Mivolix.DocumentCapture.Action
{
    public class TeamInfo
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }

        public TeamInfo(string id, string displayName)
        {
            Id = id;
            DisplayName = displayName;
        }
    }
}
