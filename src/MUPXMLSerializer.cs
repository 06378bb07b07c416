using System;
using System.Xml;
using System.IO;
using System.Xml.Serialization;


namespace ObdaRel
{
    public class MUPXMLSerializer
    {
        /// <summary>
        /// Returns null when the file is missing or unreadable, when the root element does not
        /// match MUPDefinition, or when deserialization fails. Callers must check for null.
        /// </summary>
        public MUPDefinition MupXmlDeSerializer(string xmlPath)
        {
            MUPDefinition mupData = null;
            try
            {
                XmlSerializer reader = new XmlSerializer(typeof(MUPDefinition));
                // FileShare.None denies other opens while the file is read.
                using (FileStream stream = new FileStream(xmlPath, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    XmlReaderSettings settings = new XmlReaderSettings();
                    //Disable any network communication when deserializing the file. This will help block export of sensitive hardware data by a constructed XML file
                    settings.DtdProcessing = DtdProcessing.Prohibit;
                    settings.XmlResolver = null;

                    using (XmlReader xmlReader = XmlReader.Create(stream, settings))
                    {
                        if (reader.CanDeserialize(xmlReader))
                        {
                            mupData = reader.Deserialize(xmlReader) as MUPDefinition;
                        }
                    }
                }
            }
            catch (Exception)
            {
                mupData = null;
            }
            return mupData;
        }

        /// <summary>
        /// CreateNew throws if the file already exists, so an existing file is left untouched. That
        /// and every other error are thrown on to the caller.
        /// </summary>
        public void MUPXmlSerializer(MUPDefinition mupData, String mupXmlPath)
        {
            using (FileStream fs = new FileStream(mupXmlPath, FileMode.CreateNew))
            {
                using (StreamWriter tw = new StreamWriter(fs))
                {
                    XmlSerializer x = new XmlSerializer(typeof(MUPDefinition));
                    x.Serialize(tw, mupData);
                    tw.Close();
                }
                fs.Close();
            }
        }
    }
}
