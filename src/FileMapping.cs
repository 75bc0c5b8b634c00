/*
 * Pairs a source path with a destination path, both stored as plain mutable strings without any
 * checks; AddPathWindow compares these values to reject duplicate mappings.
 */
namespace ProfileCreator
{
    public class FileMapping
    {
        private string _source;
        private string _destination;

        public FileMapping(string source, string destination)
        {
            _source = source;
            _destination = destination;
        }

        public string SourcePath
        {
            get { return _source; }
            set { _source = value; }
        }

        public string DestinationPath
        {
            get { return _destination; }
            set { _destination = value; }
        }
    }
}
