/*
 * Pairs a device configuration with an image and a tag, and stores all three in one file.
 * SaveModelToFile lays out the configuration XML, the tag and the image as length-prefixed blocks,
 * encrypts the whole buffer through DeviceData.SecurityManager and appends a 4-byte byte sum.
 * LoadFromFile checks that sum, decrypts, and reads the blocks back in the same order. Both return
 * false instead of throwing and write the exception message to the console.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace DataModels
{
    public class DeviceTemplate : DeviceData.DeviceConfiguration, INotifyPropertyChanged
    {
        #region - Attributes & Properties -
        private MemoryStream imageStream;
        public MemoryStream ImageStream
        {
            get => imageStream;
            private set => SetField(ref imageStream, value);
        }
        private string tag;
        public string Tag
        {
            get => tag;
            private set => SetField(ref tag, value);
        }
        #endregion

        #region - Constructors & Destructor -
        public DeviceTemplate(DeviceData.DeviceConfiguration deviceConfiguration, MemoryStream imageStream, string tag)
            : base(deviceConfiguration)
        {
            ImageStream = imageStream;
            Tag = tag;
        }

        public DeviceTemplate(string deviceConfigurationPath, string imagePath, string tag)
            : base(deviceConfigurationPath)
        {
            // FileShare.ReadWrite lets the image be read while another process has it open; the
            // file is copied whole into memory and then closed.
            FileStream fs = new FileStream(imagePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            ImageStream = new MemoryStream();
            // After the copy, ImageStream's position is at its end; SaveModelToFile uses ToArray,
            // which ignores position.
            fs.CopyTo(ImageStream);
            fs.Close();
            Tag = tag;
        }

        #endregion

        #region - Events -
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected bool SetField<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected bool SetFieldNoEvent<T>(ref T field, T value)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            return true;
        }
        #endregion

        #region - Methods -
        public static bool SaveModelToFile(DeviceTemplate deviceTemplate, string filepath)
        {
            try
            {
                XmlDocument xmlDocument = new XmlDocument();
                deviceTemplate.CreateXmlModel(ref xmlDocument);
                List<byte> bytes = new List<byte>();

                // The XML is encoded as ASCII and the tag as UTF-16, so the tag block's length
                // counts bytes, e.g. "Rack" gives 8; LoadFromFile decodes each block with the
                // matching encoding.
                byte[] deviceConfigurationStream = Encoding.ASCII.GetBytes(xmlDocument.OuterXml);
                byte[] deviceTemplateTagStream = Encoding.Unicode.GetBytes(deviceTemplate.Tag);
                byte[] deviceTemplateImageStream = deviceTemplate.ImageStream.ToArray();

                // Each block is preceded by its length as a 4-byte int from BitConverter in
                // machine byte order, giving [len][xml][len][tag][len][image].
                bytes.AddRange(BitConverter.GetBytes(deviceConfigurationStream.Length));
                bytes.AddRange(deviceConfigurationStream);

                bytes.AddRange(BitConverter.GetBytes(deviceTemplateTagStream.Length));
                bytes.AddRange(deviceTemplateTagStream);

                bytes.AddRange(BitConverter.GetBytes(deviceTemplateImageStream.Length));
                bytes.AddRange(deviceTemplateImageStream);


                byte[] encryptedStream = DeviceData.SecurityManager.Encrypt(bytes.ToArray());
                // The trailer is the plain int sum of the encrypted bytes, e.g. bytes 0x10 and
                // 0xFF sum to 271; it is written after the encrypted data, not inside it.
                int crc = encryptedStream.Sum(x => (int)x);

                // File.Create replaces any existing file at the path.
                FileStream fileStream = File.Create(filepath);
                fileStream.Write(encryptedStream, 0, encryptedStream.Length);
                fileStream.Write(BitConverter.GetBytes(crc), 0, 4);
                fileStream.Flush();
                fileStream.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return false;
            }
            return true;
        }

        public static bool LoadFromFile(out DeviceTemplate deviceTemplate, string filepath)
        {
            deviceTemplate = null;

            try
            {
                XmlDocument xmlDocument = new XmlDocument();
                FileStream fileStream = File.Open(filepath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                // Everything but the last 4 bytes is encrypted payload; a file shorter than 4
                // bytes gives a negative size, throws and returns false.
                byte[] encryptedStream = new byte[fileStream.Length - 4];
                fileStream.Read(encryptedStream, 0, (int)fileStream.Length - 4);
                byte[] crcStream = new byte[4];
                fileStream.Read(crcStream, 0, 4);

                int crcFile = BitConverter.ToInt32(crcStream, 0);
                int sum = encryptedStream.Sum(x => (int)x);
                fileStream.Close();

                // A sum mismatch skips decryption and falls through to return false, with
                // deviceTemplate still null.
                if (crcFile == sum)
                {
                    byte[] decryptedStream = DeviceData.SecurityManager.Decrypt(encryptedStream);

                    int position = 0;

                    int documentStreamSize = BitConverter.ToInt32(decryptedStream, position);
                    position += 4;
                    string xmlDocumentString = Encoding.ASCII.GetString(decryptedStream, position, documentStreamSize);
                    position += documentStreamSize;
                    xmlDocument.LoadXml(xmlDocumentString);


                    int templateTagStreamSize = BitConverter.ToInt32(decryptedStream, position);
                    position += 4;
                    string templateTag = Encoding.Unicode.GetString(decryptedStream, position, templateTagStreamSize);
                    position += templateTagStreamSize;

                    int templateImageStreamSize = BitConverter.ToInt32(decryptedStream, position);
                    position += 4;
                    // The image stream wraps this slice of the decrypted buffer without copying
                    // it; its ToArray returns only the slice, so a loaded template can be saved
                    // again.
                    MemoryStream templateImageStream = new MemoryStream(decryptedStream, position, templateImageStreamSize);


                    deviceTemplate = new DeviceTemplate(new DeviceData.DeviceConfiguration(xmlDocument), templateImageStream, templateTag);
                    return true;
                }

            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return false;
            }
            return false;
        }
        #endregion
    }
}
