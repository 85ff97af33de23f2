/*
 * Loads assemblies embedded in this program's resources. Creating a resHlp registers an
 * AssemblyResolve handler for the whole AppDomain, so it must exist before any code needs such an
 * assembly. The handler maps the requested assembly to a resource name and loads its bytes through
 * StreamToBytes, and the extra method loads the embedded Newtonsoft.Json directly. Every failure
 * is appended to a fixed log file and otherwise ignored.
 */
using System;
using System.IO;
using System.Reflection;

namespace SYRIVO.Net.Client45
{
    public class resHlp
    {
        internal resHlp()
        {
            // Hiermit kann die vorhandene .dll geladen (und verwendet) werden
            // Sie wird bei Aufruf geladen, ohne daß ich genau erkenne warum die Abhängigkeit geladen werden muß :-(
            try
            {
                // The runtime calls this only after normal probing has failed; returning null lets
                // that failure stand.
                AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
                {
                    try
                    {
                        // Only the simple name before the first comma is used, so a request for
                        // "Newtonsoft.Json, Version=…" looks for the resource ending in
                        // Newtonsoft.Json.dll, and version and key are ignored.
                        String resourceName = "BT.Net.Client45.a." + args.Name.Split(',')[0] + ".dll";
                        using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
                        {
                            return stream != null ? Assembly.Load(StreamToBytes(stream)) : null;
                        }
                    } catch (Exception ex)
                    {
                        try
                        {
                            // Append mode with shared read and write lets several writers add to
                            // the log; a failure to log is swallowed too.
                            FileStream fs = new FileStream(@"C:\TEMP\BTNET.log", FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                            fs.Seek(0, SeekOrigin.End);
                            StreamWriter fi = new StreamWriter(fs);
                            fi.WriteLine(ex.ToString());
                            fi.Flush();
                            fs.Close();

                        }
                        catch { }
                    }
                    return null;
                };
            }
            catch (Exception ex)
            {
                try
                {
                    FileStream fs = new FileStream(@"C:\TEMP\BTNET.log", FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                    fs.Seek(0, SeekOrigin.End);
                    StreamWriter fi = new StreamWriter(fs);
                    fi.WriteLine(ex.ToString());
                    fi.Flush();
                    fs.Close();

                }
                catch { }
            }


        }

        private static byte[] StreamToBytes(Stream input)
        {
            // A seekable stream presizes the buffer to its length. Reading goes on in 4096-byte
            // chunks until Read returns 0, and that last pass writes nothing.
            using (MemoryStream ms = new MemoryStream(input.CanSeek ? (int)input.Length : 0))
            {
                int read;
                byte[] buffer = new byte[4096];

                do
                {
                    read = input.Read(buffer, 0, buffer.Length);
                    ms.Write(buffer, 0, read);
                } while (read != 0);

                return ms.ToArray();
            }
        }

        // ziemlich dusselige Hilfskonstruktion, damit das Release-Tool keine Relevanten Dateien löscht (hier die Newtonsoft-Komponente)
        internal void do_something_Stupid_so_the_release_optimizer_will_not_throw_you_away()
        {
            try
            {
                String resourceName = "BT.Net.Client45.a." + "Newtonsoft.Json" + ".dll";
                using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
                {
                    // A missing resource gives a null stream, so StreamToBytes throws and the
                    // exception goes to the log.
                    Assembly.Load(StreamToBytes(stream));
                }
            }
            catch (Exception ex)
            {
                try
                {
                    FileStream fs = new FileStream(@"C:\TEMP\BTNET.log", FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                    fs.Seek(0, SeekOrigin.End);
                    StreamWriter fi = new StreamWriter(fs);
                    fi.WriteLine(ex.ToString());
                    fi.Flush();
                    fs.Close();

                }
                catch { }
            }
        }
    }
}
