/*
 * Holds the record for one quarantined file: original and quarantine paths, detected virus name
 * and ID, checksum and an ID. The public parameterless constructor and read/write properties let
 * XmlSerializer read and write it in the metadata list.
 */
namespace SoldeRia.AV {
    public class QuarantinedFile {

        private string m_originalFilePath; 
        private string m_quarantineFilePath; 
        private string m_virusName; 
        private string m_virusID;
        private string m_checksum;
        private string m_id;

        public QuarantinedFile() { }

        public string OriginalFilePath {
            get {
                return m_originalFilePath;
            }
            set {
                m_originalFilePath = value;
            }
        }

        public string QuarantinePath {
            get {
                return m_quarantineFilePath;
            }
            set {
                m_quarantineFilePath = value;
            }
        }

        public string Checksum {
            get {
                return m_checksum;
            }
            set {
                m_checksum = value;
            }
        }

        public string VirusName {
            get {
                return m_virusName;
            }
            set {
                m_virusName = value;
            }
        }

        public string VirusID {
            get {
                return m_virusID;
            }
            set {
                m_virusID = value;
            }
        }

        /// <summary>
        /// Key in MetadataManager's dictionary; a null or empty value is replaced with a generated
        /// lower-case key when the file is added or loaded.
        /// </summary>
        public string ID {
            get {
                return m_id;
            }
            set {
                m_id = value;
            }
        }
    }
}
