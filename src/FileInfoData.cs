using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Nordalix.TemplateManager.Addin
{
    /// <summary>
    /// Class-list of all files in the Recovery folder to restore.
    /// </summary>
    public class FileInfoData : List<InfoData>
    {
        public FileInfoData()
        {
            // Reads the recovery files when the list is created; calling AddItems again appends
            // duplicates.
            AddItems();
        }

        /// <summary>
        /// Adding all InfoData from the recovery files.
        /// </summary>
        public void AddItems()
        {
            foreach (FileInfo fi in TemplateProperties.GetRecoveryFiles())
            {
                Add(new InfoData(fi));
            }
        }
    }

    /// <summary>
    /// Contains the File Info used in the restore form.
    /// </summary>
    public class InfoData
    {
        private bool toRemove;
        private FileInfo fi;

        /// <summary>
        /// Setting the Fileinfo.
        /// </summary>
        /// <param name="_fi">Fileinfo to set to the Info.</param>
        public InfoData(FileInfo _fi)
        {
            // Every recovery file is marked for removal by default until the user clears the mark.
            this.toRemove = true;
            fi = _fi;
        }

        /// <summary>
        /// The File name of the info, used to Visualize in the form.
        /// </summary>
        public string Name
        {
            get { return fi.Name; }
        }

        /// <summary>
        /// The Extensions of the file.
        /// </summary>
        public string Extention
        {
            get { return fi.Extension; }
        }

        /// <summary>
        /// The fileInfo from the file.
        /// </summary>
        public FileInfo GetFileInfo
        {
            get { return fi; }
        }

        /// <summary>
        /// Choice to remove this file from the recovery folder after being finished.
        /// </summary>
        public bool ToRemove
        {
            get { return toRemove; }
            set { toRemove = value; }
        }

        /// <summary>
        /// Path to the file.
        /// Used in the form to show different icons based on the file extension.
        /// </summary>
        public string ImgPath
        {
            get
            {
                string tempPath = IconStore.IconPath;

                // The extension comes with a leading dot, for example ".docx", and becomes "docx".
                string ext = Extention.TrimStart('.');
                if (string.Compare(ext, "doc", true) == 0 || string.Compare(ext, "docx", true) == 0)
                {
                    tempPath += "doc16.png";
                }
                else if (ext.StartsWith("xls", System.StringComparison.OrdinalIgnoreCase))
                {
                    tempPath += "xls16.png";
                }
                else if (string.Compare(ext, "msg", true) == 0)
                {
                    tempPath += "msg16.png";
                }
                else
                {
                    // Files of any other type get the generic icon file in the same icon folder.
                    tempPath += "16.png";
                }

                return tempPath;
            }
        }
    }
}
