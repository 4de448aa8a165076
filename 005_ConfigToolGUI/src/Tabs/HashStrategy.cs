namespace ConfigToolGUI.Tabs
{
    /// <summary>
    /// How a configuration file's name gets its hash and what the file holds; the file name
    /// carries Prefix=hash of the content.
    /// </summary>
    public abstract class HashStrategy
    {
        public abstract string Name { get; set; }

        public string Prefix { get; set; }

        public abstract string GetHash(string text);

        public abstract string GetFile(string text);

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// CRC-16 (ARC: polynomial 0x8005 reflected, initial value 0) of the text's UTF-8 bytes as
    /// four hex digits; the file holds the text unchanged.
    /// </summary>
    public class Crc16HashStrategy : HashStrategy
    {
        public Crc16HashStrategy()
        {
            Name = "CRC-16";
            Prefix = "CRC16";
        }

        public sealed override string Name { get; set; }

        public override string GetHash(string text)
        {
            ushort crc = 0;
            foreach (var b in System.Text.Encoding.UTF8.GetBytes(text ?? string.Empty))
            {
                crc ^= b;
                for (var bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                }
            }
            return crc.ToString("X4");
        }

        public override string GetFile(string text)
        {
            return text;
        }
    }

    /// <summary>
    /// Where the FTP tab's preview text came from.
    /// </summary>
    public enum EditingType
    {
        NotStarted,
        GeneraterdOnProfiles,
        LoadedFromFiles,
        EditedManualy,
        Saved
    }
}
