/*
 * Parses XML from a Unity TextAsset's bytes or from a raw byte array into an XmlDocument,
 * returning null for null input or for content that fails to load. It can also write a document
 * out to a file path.
 */
using System;
using System.Xml;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Stopwatch = System.Diagnostics.Stopwatch;

//////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
// XML Reader Class

[System.Serializable]
[ExecuteInEditMode]
public static class TGXmlReader
{
    public static XmlDocument loadXml(TextAsset xmlFile)
    {
        if (xmlFile == null)
            return null;

        return loadXml(xmlFile.bytes);
    }

    public static XmlDocument loadXml(byte[] buffer)
    {
        if (buffer == null)
            return null;

        using (MemoryStream mst = new MemoryStream(buffer))
        {
            XmlReader xmlReader = XmlReader.Create(mst);

            XmlDocument Document = new XmlDocument();

            try
            {
                Document.Load(xmlReader);
            }
            catch
            {
                // Any load exception is swallowed, so callers receive null rather than an error.
                return null;
            }

            return Document;
        }
    }

    public static void writeXml(string filepath, XmlDocument xmlDoc)
    {
        // File.CreateText creates the file, or overwrites an existing one, and writes UTF-8 text.
        StreamWriter sw = File.CreateText(filepath);
        xmlDoc.Save(sw);
        sw.Close();
    }
}
