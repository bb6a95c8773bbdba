// Stands in for PowerShell's Pipeline. The one cmdlet it knows is Get-AuthenticodeSignature -FilePath, answered
// with the Authenticode check of the Evritra.CertificateValidation stand-in.
using System.Collections.ObjectModel;
using System.IO;
using Evritra.CertificateValidation;

namespace System.Management.Automation.Runspaces
{
    public class Pipeline
    {
        private readonly CommandCollection commands = new CommandCollection();

        public CommandCollection Commands
        {
            get { return commands; }
        }

        public Collection<PSObject> Invoke()
        {
            Collection<PSObject> output = new Collection<PSObject>();
            foreach (Command command in commands)
            {
                if (!string.Equals(command.CommandText, "Get-AuthenticodeSignature", StringComparison.OrdinalIgnoreCase))
                    throw new InvalidOperationException("The term '" + command.CommandText + "' is not recognized as the name of a cmdlet.");
                string path = (string)command.Parameters["FilePath"];
                if (path == null || !File.Exists(path))
                    throw new FileNotFoundException("Cannot find path '" + path + "' because it does not exist.", path);
                output.Add(new PSObject(GetSignature(path)));
            }
            return output;
        }

        private static Signature GetSignature(string path)
        {
            if (FileValidator.GetTrustStatus(path) == TrustStatus.Trusted)
                return new Signature(SignatureStatus.Valid, "Signature verified.");
            if (HasCertificateTable(path))
                return new Signature(SignatureStatus.NotTrusted, "The signature of the file is not trusted.");
            return new Signature(SignatureStatus.NotSigned, "The file is not digitally signed.");
        }

        // A portable executable carries its Authenticode signature in the certificate table (data directory 4).
        private static bool HasCertificateTable(string path)
        {
            using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
            {
                Stream stream = reader.BaseStream;
                if (stream.Length < 0x40 || reader.ReadUInt16() != 0x5A4D)
                    return false;
                stream.Position = 0x3C;
                long header = reader.ReadInt32();
                if (header < 0 || header + 24 + 2 > stream.Length)
                    return false;
                stream.Position = header;
                if (reader.ReadUInt32() != 0x00004550)
                    return false;
                stream.Position = header + 24;
                ushort magic = reader.ReadUInt16();
                long directories = header + 24 + (magic == 0x20B ? 112 : 96);
                if (directories + 5 * 8 > stream.Length)
                    return false;
                stream.Position = directories + 4 * 8 + 4;
                return reader.ReadUInt32() > 0;
            }
        }
    }
}
