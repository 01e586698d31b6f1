/*
 * Reads resources embedded in the executing assembly, looked up by a partial, case-insensitive
 * name. GetResourceStream opens the first manifest resource whose name contains the given name
 * starting after its first character. ReadEmbeddedFile turns that stream into text, and
 * WriteBinaryAssembly copies it to a file; they report failure as an empty string or false rather
 * than throwing.
 */
using System;

using System.Text;
using System.Reflection;
using System.IO;

namespace BeST
{
    public class EmbeddedResource
    {
        /// <summary>
        ///     Returns the contents of the file specified.  File 
        ///     must be an embedded resource
        /// </summary>
        /// <param name="Name">name of the file</param>
        /// <returns>contents of the file</returns>
        public static string ReadEmbeddedFile(string Name)
        {
            StringBuilder sb = new StringBuilder();
            Stream oStreamResourse;

            // When no resource matches, the null stream makes the StreamReader constructor throw,
            // and the outer catch turns that into an empty string.
            oStreamResourse = GetResourceStream(Name);
            try
            {
                StreamReader sr = new StreamReader(oStreamResourse);
                try
                {
                    sb.Append(sr.ReadToEnd());
                }
                catch (Exception ex)
                {
                    return "";
                }
                finally
                {
                    sr.Close();
                }
            }
            catch (Exception ex)
            {
                return "";
            }

            return (sb.ToString());
        }

        public static Stream GetResourceStream(string Name)
        {
            Stream oStreamResourse;

            string sName = "";
            Assembly ThisExe = System.Reflection.Assembly.GetExecutingAssembly();
            string[] oNames = ThisExe.GetManifestResourceNames();

            foreach (string sTemp in oNames)
            {
                // The match ignores case and must begin past index 0, so "folder.gif" matches
                // "App.Folder.gif" but not a resource named exactly "Folder.gif"; the first match
                // in manifest order wins.
                if (sTemp.ToUpper().IndexOf(Name.ToUpper()) > 0)
                {
                    sName = sTemp;
                    break;
                }
            }

            if (sName == "")
            {
                return (null);
            }

            oStreamResourse = ThisExe.GetManifestResourceStream(sName);

            return (oStreamResourse);
        }

        public static bool WriteBinaryAssembly(string Name, string outFile)
        {
            Stream oStreamResource;
            oStreamResource = EmbeddedResource.GetResourceStream(Name);
            try
            {
                BinaryReader br = new BinaryReader(oStreamResource);

                BinaryWriter bw = new BinaryWriter(File.Create(outFile));

                byte[] Bytes;
                try
                {
                    // Copies in 1024-byte chunks; ReadBytes returns fewer bytes at the end of the
                    // stream and an empty array once it is exhausted, which ends the loop.
                    do
                    {
                        Bytes = br.ReadBytes(1024);
                        if (Bytes.Length > 0)
                        {
                            bw.Write(Bytes, 0, Bytes.Length);
                        }
                    } while (Bytes.Length > 0);
                }
                catch (Exception ex)
                {
                    return false;
                }
                finally
                {
                    br.Close();
                    bw.Close();
                }
            }
            catch (Exception ex)
            {
                // Reached when the resource is missing or the output file can't be created, before
                // the inner finally is entered, so only the resource stream is closed here.
                if (oStreamResource != null)
                {
                    oStreamResource.Close();
                }
                return false;
            }
            return true;
        }
    }
}
