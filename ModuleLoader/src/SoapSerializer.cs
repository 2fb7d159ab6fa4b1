using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

// Provides a serializer for the logs in the specified SOAP format
public class SoapSerializer {
	// XML namespace constants
	internal const string SoapNamespace = "http://schemas.xmlsoap.org/soap/envelope/";
	internal const string SoapEncoding = "http://schemas.xmlsoap.org/soap/encoding/";
	internal const string SoapEnvelope = "Envelope";
	internal const string SoapBody = "Body";
	internal const string SoapEncodingStyle = "encodingStyle";

	internal XmlSerializer serializer;

	/// <summary>
	/// Builds the serializer from a SOAP-encoded type mapping, so the XML is read using SOAP
	/// encoding rules instead of literal XML element mapping.
	/// </summary>
	public SoapSerializer(Type type){
		// Declare and instantiate a SoapReflectionImporter instance
		SoapReflectionImporter ri = new SoapReflectionImporter();
		// Declare and instantiate an XmlTypeMapping instance
		XmlTypeMapping typeMapping = ri.ImportTypeMapping(type);
		// Create an instance of an XmlSerializer
		serializer = new XmlSerializer(typeMapping);
	}

	#region Deserialization methods
	
	// Deserialize from a SOAP-encoded stream.
	public Object Deserialize(Stream stream) {
		XmlTextReader xmlreader = new XmlTextReader(stream);
		// Keeps only significant whitespace, so indentation between elements is not reported as
		// text nodes.
		xmlreader.WhitespaceHandling = WhitespaceHandling.Significant;
		xmlreader.Normalization = true;
		// With no resolver set, external entities and DTDs referenced by the input are not fetched
		// while reading.
		xmlreader.XmlResolver = null;
		return Deserialize(xmlreader);
	}
	public Object Deserialize(TextReader textReader) {
		XmlTextReader xmlreader = new XmlTextReader(textReader);
		xmlreader.WhitespaceHandling = WhitespaceHandling.Significant;
		xmlreader.Normalization = true;
		xmlreader.XmlResolver = null;
		return Deserialize(xmlreader);
	}
	public Object Deserialize(XmlReader xmlReader) {
		return serializer.Deserialize(xmlReader);
	}



#endregion
}
