using System;
using System.Collections.Generic;

namespace NORREMEX.ExtraBackup.Common
{
    /// <summary>
    /// What CreateRestoreTask restores, and where to.
    /// </summary>
    [Serializable]
    public class RestoreOptions
    {
        public RestoreOptions()
        {
            FilesToRestore = new List<long>();
            DestinationFolder = string.Empty;
        }

        public long TaskID { get; set; }
        /// <summary>
        /// Catalogue file IDs, as GetFiles returns them.
        /// </summary>
        public List<long> FilesToRestore { get; set; }
        public bool OverwriteExisting { get; set; }
        public RestoreDestination Destination { get; set; }
        public string DestinationFolder { get; set; }
        /// <summary>
        /// With a Custom destination, keeps each file's original path under DestinationFolder.
        /// </summary>
        public bool KeepFullPath { get; set; }
    }
}
