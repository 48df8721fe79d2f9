/*
 * Writes an embedded zip resource to disk and extracts its contents into a target directory.
 */
using System.IO;
using System.IO.Compression;
using System.Reflection;

namespace DraravoAPITests
{
    public class SetupTestData
    {
        public static void ExtractEmbeddedResource(string resourceFile, string extractPath)
        {
            // The archive is first copied to temp.zip inside the target directory and then
            // extracted there, so temp.zip stays next to the extracted files.
            var assembly = Assembly.GetExecutingAssembly();

            // Load zipfile as a stream
            using (Stream resource = assembly.GetManifestResourceStream(resourceFile))
            {
                // Save zipfile to disk in directory extractPath
                using (Stream file = File.Create(Path.Combine(extractPath, "temp.zip")))
                {
                    CopyStream(resource, file);
                }
            }

            // Unzip the zipfile on disk to directory extractPath
            ZipFile.ExtractToDirectory(Path.Combine(extractPath, "temp.zip"), extractPath);
        }

        public static void CopyStream(Stream input, Stream output)
        {
            byte[] buffer = new byte[8192];
            int bytesRead;
            // Copies in 8192-byte chunks until Read returns 0 at the end of the stream; only
            // bytesRead bytes are written each time, so a short final read is handled.
            while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, bytesRead);
            }
        }
    }
}
