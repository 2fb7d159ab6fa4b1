/*
 * Keeps the index of quarantined files as an in-memory dictionary keyed by ID and persists it as
 * an XML list in q.dat. Each add or removal rewrites the whole file and records its checksum.
 * GetAllQuarantinedFiles reloads from disk when no checksum is held or the file no longer matches
 * it, so changes written by another writer are picked up. IDs added here are stored lower-case,
 * while IDs read from the file keep their case.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml.Serialization;

using SoldeRia.SecurityShield;

namespace SoldeRia.AV {
    internal class MetadataManager {
        private Dictionary<string, QuarantinedFile> m_data;
        private string m_metaFilePath = FileManagement.GetAbsolutePath("q.dat");
        private Encoding m_encoding = Encoding.UTF8;
        /// <summary>
        /// Empty means no known checksum, which forces a reload on the next GetAllQuarantinedFiles.
        /// </summary>
        private string m_lastChecksum;

        public MetadataManager() {
            m_data = new Dictionary<string, SoldeRia.AV.QuarantinedFile>();
            m_lastChecksum = String.Empty;
            LoadData();
        }

        /// <summary>
        /// The ref parameter hands the final ID back to the caller. Serialization errors from
        /// SaveData are not caught here and reach the caller.
        /// </summary>
        public bool AddFileToQuarantine(ref QuarantinedFile qfile) {
            // Replaces the given object's ID until it is non-empty and unused. Given and generated
            // keys are lower case.
            if (qfile.ID != null) {
                qfile.ID = qfile.ID.ToLower();
            }
            while (qfile.ID == null || (qfile.ID.Length == 0 || m_data.ContainsKey(qfile.ID))) {
                qfile.ID = GenerateKey();
            }

            m_data.Add(qfile.ID, qfile);
            SaveData();
            return (m_data[qfile.ID] != null);
        }

        /// <summary>
        /// A null id throws inside the try and yields false. The file is rewritten even when
        /// nothing was removed.
        /// </summary>
        public bool RemoveFileFromQuarantine(string id) {
            bool success = false;
            try {
                if (IsQuarantined(id)) {
                    success = m_data.Remove(id.ToLower());
                }
            } catch { }

            SaveData();

            return success;
        }

        public bool IsQuarantined(string id) {
            return m_data.ContainsKey(id.ToLower());
        }

        public int Count {
            get { return m_data.Count; }
        }

        /// <summary>
        /// A FileNotFoundException here means only that the ID is absent from the index.
        /// </summary>
        public QuarantinedFile GetQuarantinedFile(string id) {
            if (m_data.ContainsKey(id.ToLower())) {
                return m_data[id.ToLower()];
            }

            throw new FileNotFoundException(String.Format("Quarantined File with ID '{0}' was not found.", id));
        }

        /// <summary>
        /// Returns a new list, so changes to the list leave the store alone, though the
        /// QuarantinedFile objects are shared.
        /// </summary>
        public List<QuarantinedFile> GetAllQuarantinedFiles() {
            if (m_lastChecksum.Length == 0 || HasMetaChecksumChanged()) {
                LoadData();
            }
            return new List<SoldeRia.AV.QuarantinedFile>(m_data.Values);
        }

        /// <summary>
        /// When the file is missing the checksum keeps its earlier value, empty at construction, so
        /// each GetAllQuarantinedFiles reloads until a save creates the file.
        /// </summary>
        private int LoadData() {
            DeserializeMetaData();
            try {
                m_lastChecksum = FileEncryptor.GenerateChecksum(m_metaFilePath);
            } catch (FileNotFoundException) {
                return 0;
            }

            return m_data.Keys.Count;
        }

        /// <summary>
        /// Clears the checksum when the file cannot be found, so the next GetAllQuarantinedFiles
        /// reloads.
        /// </summary>
        private int SaveData() {
            SerializeMetaData();
            try {
                m_lastChecksum = FileEncryptor.GenerateChecksum(m_metaFilePath);
            } catch (FileNotFoundException) {
                m_lastChecksum = String.Empty;
                return 0;
            }

            return m_data.Keys.Count;
        }

        private bool HasMetaChecksumChanged() {
            return !FileEncryptor.CheckChecksum(m_lastChecksum, m_metaFilePath);
        }

        private void DeserializeMetaData() {
            XmlSerializer metaSerializer = new XmlSerializer(typeof(List<SoldeRia.AV.QuarantinedFile>));
            metaSerializer.UnknownNode += new XmlNodeEventHandler(serializer_UnknownNode);
            metaSerializer.UnknownAttribute += new XmlAttributeEventHandler(serializer_UnknownAttribute);
            List<QuarantinedFile> deserializedData;
            // A missing or unparsable file leaves an empty store, and the next save overwrites
            // the file with that store. A file that cannot be opened fails the load and keeps the
            // store as it was.
            try {
                using (FileStream metaFile = new FileStream(m_metaFilePath, FileMode.Open)) {
                    deserializedData = (List<QuarantinedFile>)metaSerializer.Deserialize(metaFile);
                }
            } catch (FileNotFoundException) {
                m_data = new Dictionary<string, QuarantinedFile>();
                return;
            } catch (InvalidOperationException) {
                m_data = new Dictionary<string, QuarantinedFile>();
                return;
            } catch (Exception) {
                throw;
            }
            
            // Entries without an ID get a new generated key; of entries sharing an ID only the
            // first is kept, so two entries with ID "a" leave one. IDs are not lower-cased here.
            Dictionary<string, QuarantinedFile> newDict = new Dictionary<string, QuarantinedFile>();

            int corruptedCount = 0;
            foreach (QuarantinedFile qf in deserializedData) {
                if (qf.ID == null || qf.ID.Length == 0) {
                    qf.ID = GenerateKey();
                }
                string id = qf.ID;
				if (!string.IsNullOrEmpty(id)) {
					if (!newDict.ContainsKey(id)) {
						newDict.Add(id, qf);
					}
					else {
						corruptedCount++;
					}
				}
            }
            m_data = newDict;
        }

        /// <summary>
        /// Overwrites the file (no append) in UTF-8 with every entry currently in the dictionary.
        /// </summary>
        private void SerializeMetaData() {
            XmlSerializer metaSerializer = new XmlSerializer(typeof(List<SoldeRia.AV.QuarantinedFile>));
            using (TextWriter metaFile = new StreamWriter(m_metaFilePath, false, m_encoding)) {
                List<QuarantinedFile> data = new List<QuarantinedFile>(m_data.Values);
                metaSerializer.Serialize(metaFile, data);
            }
        }

        static void serializer_UnknownNode(object sender, XmlNodeEventArgs e) {
            FileManagement.Log("SerializerError", "Unknown Node:" + e.Name + "\t" + e.Text);
        }

        static void serializer_UnknownAttribute(object sender, XmlAttributeEventArgs e) {
            System.Xml.XmlAttribute attr = e.Attr;
            FileManagement.Log("SerializerError", "Unknown attribute " +
            attr.Name + "='" + attr.Value + "'");
        }

        /// <summary>
        /// Lower-cased so that lookups, which lower-case the requested ID, find generated keys.
        /// </summary>
        private static string GenerateKey() {
            return PocketGuid.NewGuid().ToString().ToLower();
        }
    }
}
