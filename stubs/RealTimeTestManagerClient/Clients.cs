// Stand-in for the RTT Manager server and its client library, which cannot be had here: the factory and the two
// clients that reach the simulated server of this process (boards, encoding) and its BCG service.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace torneTec.RealTimeTesting.RealTimeTestManagerClient
{
    /// <summary>
    /// Hands out the clients of the RTT Manager server.
    /// </summary>
    public class RealTimeTestManagerClientFactory
    {
        public IRTTManagerClient GetRTTManagerClient(int timeout, int retries)
        {
            return new RTTManagerClient();
        }

        public IBCGServiceProviderClient GetBCGServiceProviderClient(int timeout, int retries)
        {
            return new BCGServiceProviderClient();
        }
    }

    internal class RTTManagerClient : IRTTManagerClient, IDisposable
    {
        public string PythonToolsPath
        {
            get { return RTTManagerServer.PythonToolsPath; }
        }

        public IRTBoard AccessBoard(string boardName)
        {
            return RTTManagerServer.FindBoard(boardName);
        }

        public string GetApplicationRTTVersion(string boardName)
        {
            return RTTManagerServer.FindBoard(boardName).ApplicationRttVersion;
        }

        /// <summary>
        /// Writes the object's type name, then its XmlSerializer form.
        /// </summary>
        public byte[] EncodeToByteStream(object data)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new BinaryWriter(stream).Write(data.GetType().AssemblyQualifiedName);
                new XmlSerializer(data.GetType()).Serialize(stream, data);
                return stream.ToArray();
            }
        }

        public object DecodeFromByteStream(byte[] bytes)
        {
            using (MemoryStream stream = new MemoryStream(bytes))
            {
                Type type = Type.GetType(new BinaryReader(stream).ReadString(), true);
                return new XmlSerializer(type).Deserialize(stream);
            }
        }

        public void Dispose()
        {
        }
    }

    internal class BCGServiceProviderClient : IBCGServiceProviderClient, IDisposable
    {
        private static readonly Regex ImportedModule = new Regex(@"^[ \t]*(?:import|from)[ \t]+(?<module>[\w.]+)", RegexOptions.Multiline);

        /// <summary>
        /// Writes the BCG file beside the sequence file: its text and, when signed, a last line with the SHA-256 of that text.
        /// </summary>
        public string Generate(string fileName, string[] userSearchPaths, bool ignoreMissingModules, bool sign)
        {
            if (!File.Exists(fileName))
            {
                throw new FileNotFoundException($"The sequence file '{fileName}' does not exist.", fileName);
            }
            string source = File.ReadAllText(fileName);
            if (!ignoreMissingModules)
            {
                string[] folders = new[] { Path.GetDirectoryName(Path.GetFullPath(fileName)) }.Concat(userSearchPaths ?? new string[0]).ToArray();
                foreach (Match import in ImportedModule.Matches(source))
                {
                    string module = import.Groups["module"].Value;
                    string moduleFile = module.Replace('.', Path.DirectorySeparatorChar) + ".py";
                    if (!folders.Any(folder => File.Exists(Path.Combine(folder, moduleFile))))
                    {
                        throw new COMException($"The module '{module}' that '{fileName}' imports was not found.");
                    }
                }
            }

            string bcgFile = Path.ChangeExtension(fileName, ".bcg");
            string text = source;
            if (sign)
            {
                text += (source.EndsWith("\n") ? string.Empty : "\n") + Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(source))) + "\n";
            }
            File.WriteAllText(bcgFile, text);
            return bcgFile;
        }

        public void Dispose()
        {
        }
    }
}
