/*
 * Describes folders: FolderInfo stores a folder's identifier, the identifier of its drive and a
 * display name exactly as passed to its constructor. The remaining classes are plain settable
 * property holders for a root folder's identifier, name and parent drive reference, creation and
 * modification times, and a child count.
 */
using System;

namespace Mivolix.DocumentCapture.Action
{
    public class FolderInfo
    {
        public string Id { get; set; }
        public string DriveId {  get; set; }
        public string DisplayName {  get; set; }

        public FolderInfo(string id, string driveId, string displayName)
        {
            Id = id;
            DriveId = driveId;
            DisplayName = displayName;
        }
    }

    /// <summary>
    /// A channel's files folder as the filesFolder request returns it.
    /// </summary>
    public class RootFolderInfo
    {
        public string id { get; set; }
        public string name { get; set; }
        /// <summary>
        /// Stays null until assigned, since RootFolderInfo has no constructor that sets it.
        /// </summary>
        public ParentReference parentReference { get; set; }
    }

    public class FileSystemInfo
    {
        public DateTime createdDateTime { get; set; }
        public DateTime lastModifiedDateTime { get; set; }
    }

    public class Folder
    {
        public int childCount { get; set; }
    }

    public class ParentReference
    {
        public string driveId { get; set; }
        public string driveType { get; set; }
    }
}
