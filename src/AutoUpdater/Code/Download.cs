/*
 * Holds a name, a file string and created and modified times for one download as a mutable record,
 * filled by the constructor and read or replaced through matching properties.
 */
namespace AutoUpdater
{
    using System;

    internal class Download
    {
        /// <summary>
        /// Backing fields: cd serves Created, md serves Modified.
        /// </summary>
        private DateTime cd;
        private string name;
        private string pathfile;
        private DateTime md;

        /// <summary>
        /// Values are stored unchecked, so nulls or default times pass through; filename becomes
        /// Name, file becomes File.
        /// </summary>
        public Download(string filename, string file, DateTime created, DateTime modified)
        {
            this.name = filename;
            this.pathfile = file;
            this.cd = created;
            this.md = modified;
        }

        public DateTime Created
        {
            get
            {
                return this.cd;
            }
            set
            {
                this.cd = value;
            }
        }

        public string File
        {
            get
            {
                return this.pathfile;
            }
            set
            {
                this.pathfile = value;
            }
        }

        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }

        public DateTime Modified
        {
            get
            {
                return this.md;
            }
            set
            {
                this.md = value;
            }
        }
    }
}
