// Stands in for the IxvoNo server: keeps its data in memory, in the JSON data file, and in folders beside it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using IxvoNo.Server.Model;
using Newtonsoft.Json;

namespace IxvoNo.Server
{
    /// <summary>
    /// The server's storage. Beside the data file: <c>outbox/</c> (mails it "sends"), <c>blobs/images/</c> (image bytes) and
    /// <c>files/</c> (what GET_FILE serves). Not thread-safe by itself: callers hold <see cref="Gate"/>.
    /// </summary>
    public class DataStore
    {
        public const string EmbeddedSeedName = "IxvoNo.Server.seed.json";

        private static readonly JsonSerializerSettings jsonSettings = new JsonSerializerSettings
        {
            Formatting = Formatting.Indented,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            NullValueHandling = NullValueHandling.Include,
        };

        public readonly object Gate = new object();

        public ServerData Data { get; private set; }
        public string DataFile { get; }
        public string OutboxFolder { get; }
        public string ImagesFolder { get; }
        public string FilesFolder { get; }

        private int mailCounter;

        /// <param name="dataFile">the JSON data file; created from the seed when missing</param>
        /// <param name="seedFile">seed to use instead of the built-in seed.json, or null</param>
        public DataStore(string dataFile, string seedFile)
        {
            DataFile = Path.GetFullPath(dataFile);
            string folder = Path.GetDirectoryName(DataFile);
            OutboxFolder = Path.Combine(folder, "outbox");
            ImagesFolder = Path.Combine(folder, "blobs", "images");
            FilesFolder = Path.Combine(folder, "files");

            if (File.Exists(DataFile))
            {
                Data = Parse(File.ReadAllText(DataFile, Encoding.UTF8));
            }
            else
            {
                Data = Parse(seedFile != null ? File.ReadAllText(seedFile, Encoding.UTF8) : ReadEmbeddedSeed());
                Directory.CreateDirectory(folder);
                Save();
            }
        }

        public static string ReadEmbeddedSeed()
        {
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(EmbeddedSeedName))
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        private static ServerData Parse(string json)
        {
            return JsonConvert.DeserializeObject<ServerData>(json, jsonSettings) ?? new ServerData();
        }

        /// <summary>Writes the whole data to the data file (through a temporary file, so a crash leaves the old one).</summary>
        public void Save()
        {
            string tmp = DataFile + ".tmp";
            File.WriteAllText(tmp, JsonConvert.SerializeObject(Data, jsonSettings), new UTF8Encoding(false));
            File.Move(tmp, DataFile, true);
        }

        // IMAGES ===============================================================================================================

        public void SaveImageBytes(Guid id, byte[] bytes)
        {
            Directory.CreateDirectory(ImagesFolder);
            File.WriteAllBytes(ImagePath(id), bytes ?? new byte[0]);
        }

        public byte[] LoadImageBytes(Guid id)
        {
            string path = ImagePath(id);
            return File.Exists(path) ? File.ReadAllBytes(path) : new byte[0];
        }

        private string ImagePath(Guid id)
        {
            return Path.Combine(ImagesFolder, id.ToString("D") + ".bin");
        }

        // FILES ================================================================================================================

        /// <summary>Reads a file below files/; null when it does not exist or the path leaves the folder.</summary>
        public byte[] TryReadFile(string relativePath)
        {
            if (string.IsNullOrEmpty(relativePath))
            {
                return null;
            }
            string root = Path.GetFullPath(FilesFolder) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(Path.Combine(FilesFolder, relativePath.Replace('\\', '/').TrimStart('/')));
            if (!full.StartsWith(root, StringComparison.Ordinal) || !File.Exists(full))
            {
                return null;
            }
            return File.ReadAllBytes(full);
        }

        // OUTBOX ===============================================================================================================

        /// <summary>
        /// "Sends" a mail: writes outbox/&lt;time&gt;-&lt;n&gt;-&lt;kind&gt;/mail.json and the attachments beside it.
        /// Throws IOException when the outbox cannot be written.
        /// </summary>
        /// <returns>the mail's folder</returns>
        public string WriteMail(OutboxMail mail, IList<KeyValuePair<string, byte[]>> attachments)
        {
            string folder;
            do
            {
                int number = ++mailCounter;
                folder = Path.Combine(OutboxFolder, string.Format("{0:yyyyMMdd-HHmmss-fff}-{1:D4}-{2}", DateTime.UtcNow, number, mail.Kind));
            }
            while (Directory.Exists(folder));
            Directory.CreateDirectory(folder);

            HashSet<string> used = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "mail.json" };
            for (int i = 0; i < attachments.Count; i++)
            {
                string name = SafeFileName(attachments[i].Key, i);
                while (!used.Add(name))
                {
                    name = i + "_" + name;
                }
                File.WriteAllBytes(Path.Combine(folder, name), attachments[i].Value ?? new byte[0]);
                mail.Attachments.Add(name);
            }

            File.WriteAllText(Path.Combine(folder, "mail.json"), JsonConvert.SerializeObject(mail, jsonSettings), new UTF8Encoding(false));
            return folder;
        }

        private static string SafeFileName(string name, int index)
        {
            name = Path.GetFileName((name ?? "").Replace('\\', '/'));
            if (string.IsNullOrWhiteSpace(name) || name == "." || name == "..")
            {
                return "attachment" + index;
            }
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c, '_');
            }
            return name;
        }
    }
}
