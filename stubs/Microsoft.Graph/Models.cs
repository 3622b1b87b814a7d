/*
 * Stand-in for the Microsoft Graph client library: the resources the plug-ins read and write, as
 * Graph's JSON names them (see GraphClient.cs for why this stands in).
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Microsoft.Graph
{
    public class User
    {
        public string Mail { get; set; }

        public string DisplayName { get; set; }
    }

    public class Team
    {
        public string Id { get; set; }

        public string DisplayName { get; set; }
    }

    public class Channel
    {
        public string Id { get; set; }

        public string DisplayName { get; set; }
    }

    public class DriveItem
    {
        public string Id { get; set; }

        public string Name { get; set; }

        /// <summary>Set when the item is a folder.</summary>
        public Folder Folder { get; set; }

        /// <summary>Set when the item is a file.</summary>
        public FileFacet File { get; set; }

        /// <summary>Written and read as top-level properties, such as instance annotations.</summary>
        [JsonExtensionData]
        public IDictionary<string, object> AdditionalData { get; set; }
    }

    public class Folder
    {
    }

    public class FileFacet
    {
    }

    public class UploadSession
    {
        public string UploadUrl { get; set; }
    }
}
