/*
 * Bridges script in a hosted WPF WebBrowser to the local machine. The page calls startMsg with a
 * JSON envelope, and startMsg reduces it to a one-line command plus optional payload lines.
 * HandleMessage runs that command, and the result goes back through the page function
 * AnswerFromWinOffline together with the caller's id. Commands cover starting programs, file and
 * folder queries and deletion, encoding conversion, a hidden file store with a JSON-line index,
 * mail export of stored files, and a hand-off of interface data with the App class. The static
 * field target carries state from H_GetInterfaceData to the next H_AddData call.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Json;
using System.IO;
using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace SYRIVO.Net.Client45
{
    /// <summary>
    /// ComVisible is needed so the page's script can call the public members when an instance is
    /// set as the WebBrowser's ObjectForScripting.
    /// </summary>
    [ComVisible(true)]
    public class ObjectForScriptingHelper
    {
        /// <summary>
        /// Browser whose page receives every answer; the constructor stores it and startMsg invokes
        /// script on it.
        /// </summary>
        private WebBrowser wb;

        /// <summary>
        /// Returned unchanged to the page by the GetPRGversion command.
        /// </summary>
        const string PRGversion = "000019";

        const string VersionHistory = @"
000010 20140507 Neue Befehle für die BTnetTouch
000011 20140507 H_DeleteFile für BTnet Touch
000012 20140507 H_DeleteFile für BTnet Touch
000019 20160808 H_EditFile für BTnet Touch
";

        public ObjectForScriptingHelper(WebBrowser _wb)
        {
            wb = _wb;
        }

        /// <summary>
        /// Reads the envelope by position, not by name. The first property's value is the call id,
        /// and the second must be a string holding either a plain command or a JSON object with cmd
        /// and optional para and data. A call like
        /// {"id":5,"d":"{\"cmd\":\"ExistFile\",\"para\":\"x.txt\"}"} becomes the command "ExistFile
        /// x.txt" and is answered with {"type":"say","data":"&lt;OK&gt;","callID":5} or
        /// "&lt;NOK&gt;". Input that is not a JSON container gets no answer.
        /// </summary>
        public void startMsg(string result)
        {
            var o = JsonConvert.DeserializeObject(result);
            if (o is JContainer)
            {
                JContainer oc = o as JContainer;
                var callID = oc.First as JProperty;
                // The call id stays "0" when the first child is not a property.
                string sCallID = "0";
                if (callID != null)
                {
                    // The (int) cast needs a numeric value; any other value throws out of startMsg
                    // and no answer is sent.
                    sCallID = ((int)callID.Value).ToString();
                }
                var gData = oc.First.Next as JProperty;
                if (gData != null)
                {
                    string sData = (string)gData.Value;
                    // In object form, para has its line breaks removed so it stays on the command
                    // line, and data follows after a \r. HandleMessage leaves that data in its ref
                    // argument as the payload.
                    if (sData.StartsWith("{") && sData.EndsWith("}"))
                    {
                        var oData = (JContainer)JsonConvert.DeserializeObject(sData);
                        // First throws if the object has no cmd property.
                        sData = (string)(oData.OfType<JProperty>().First(x => (x.Name == "cmd")).Value);
                        if (oData.OfType<JProperty>().Any(x => (x.Name == "para")))
                        {
                            sData = sData + " " + oData.OfType<JProperty>().First(x => (x.Name == "para")).Value.ToString().Replace("\r", "").Replace("\n", "");
                        }
                        if (oData.OfType<JProperty>().Any(x => (x.Name == "data")))
                        {
                            sData = sData + "\r" + oData.OfType<JProperty>().First(x => (x.Name == "data")).Value.ToString();
                        }
                    }
                    var sOrg = sData;
                    string dbg = HandleMessage(ref sData).Replace("\\", "\\\\"); // damit die Backslashs von Pfadangaben nicht dem JSON-Parser verlorengehen
                    // Only H_ commands whose result already looks like a JSON array are embedded
                    // raw; every other result is escaped (quotes, \r, \n, \t) and wrapped as a
                    // JSON string. The backslash doubling above must come first, or the escapes
                    // added here would be doubled too.
                    if (!sOrg.StartsWith("H_") || !dbg.StartsWith("[") || !dbg.EndsWith("]"))
                    {
                        dbg = '"' + dbg.Replace("\"", "\\\"").Replace("\r", "\\r").Replace("\n", "\\n").Replace("\t", "\\t") + '"';
                    } 
                    string retMsg = "{\"type\":\"say\",\"data\":" + dbg + ",\"callID\":" + sCallID + "}";

                    // The page must define AnswerFromWinOffline; it receives the whole answer as
                    // one JSON text argument.
                    wb.InvokeScript("AnswerFromWinOffline", new object[] { retMsg });
                }
            }
        }

        /// <summary>
        /// Shared by all instances: set by H_GetInterfaceData when interface data was handed out,
        /// then read and cleared by the next H_AddData, which returns it once.
        /// </summary>
        static string target = "";

        /// <summary>
        /// Runs only the first line of gData and leaves the rest in gData, which Convert2UTF8,
        /// H_WriteFile and H_WriteInterfaceData read as their payload. The command blocks below are
        /// not chained with else: each tests the line on its own, and whatever dbg holds at the end
        /// is returned, "unknown Command" when nothing matched. Older commands tag results with
        /// &lt;OK&gt;, &lt;NOK&gt;, &lt;IN&gt;, &lt;ER&gt; or &lt;EX&gt;; the H_ commands use OK,
        /// EX: or bare data.
        /// </summary>
        internal static string HandleMessage(ref string gData)
        {
            // lines are separated by \r to do all commands
            string szData;
            int x = gData.IndexOf("\r");
            if (x == -1)
            {
                szData = gData;
                gData = "";
            }
            else
            {
                // For "ReadFile a\rxyz" the command is "ReadFile a" and gData becomes "xyz".
                szData = gData.Substring(0, x);
                gData = gData.Substring(x + 1);
            }


            // war das ein auszuführendes Programm?
            string dbg = "unknown Command";
            // Any line whose first word ends in .exe starts a program. The text before the first
            // space is the program path and the rest is the argument string, so "OWNPATH|tool.exe
            // -x 1" runs tool.exe from this assembly's folder with "-x 1".
            if (TextHelper.word1(szData).EndsWith(".exe"))
            {
                var s = szData;
                var p = "";
                int x1 = s.IndexOf(" ");
                if (x1 > -1)
                {
                    p = s.Substring(x1 + 1);
                    s = s.Substring(0, x1);
                }
                s = TranslatePath(s);
                try
                {
                    var pr = System.Diagnostics.Process.Start(s, p);
                    // The answer carries the started process's name and id, separated by |.
                    dbg = "ProcessStart:[OK]|" + pr.ProcessName + "|" + pr.Id;
                }
                catch (System.Exception ex)
                {
                    dbg = "ProcessStart:[EX]|" + ex.ToString();
                }
            }


            if (szData == ("GetPRGversion"))
            {
                dbg = PRGversion;
            }

            // The path is used as given, without the TranslatePath prefixes; the whole file comes
            // back as Base64 after <OK>.
            if (szData.StartsWith("ReadFile "))
            {
                // Everything after the first space is the path, so a path with spaces needs no
                // quoting.
                int x1 = szData.IndexOf(" ");
                string s = szData.Substring(x1 + 1);
                try
                {
                    if (File.Exists(s))
                    {
                        var sr = File.OpenRead(s);
                        byte[] buffer = new byte[sr.Length];
                        sr.Read(buffer, 0, buffer.Length);
                        sr.Close();
                        dbg = "<OK>" + Convert.ToBase64String(buffer);
                    }
                    else
                    {
                        dbg = "<IN>FileNotFound";
                    }
                }
                catch (Exception ex)
                {
                    dbg = "<ER>LeseDatei Fehler!: " + ex.ToString();
                }
            }

            // Accepts the OWNPATH| and BTPLUSPATH| prefixes through TranslatePath and answers only
            // <OK> or <NOK>, unless an exception occurs.
            if (szData.StartsWith("ExistFile "))
            {
                int x1 = szData.IndexOf(" ");
                string s = szData.Substring(x1 + 1);
                s = TranslatePath(s);
                try
                {
                    if (File.Exists(s))
                    {
                        dbg = "<OK>";
                    }
                    else
                    {
                        dbg = "<NOK>";
                    }
                }
                catch (Exception ex)
                {
                    dbg = "<ER>LeseDatei Fehler!: " + ex.ToString();
                }
            }

            // Lists subfolders with full paths, each followed by |. "<OK>" alone means there are
            // none, and a non-empty list always ends with |.
            if (szData.StartsWith("DirDirectories "))
            {
                // Dateiliste zurückgeben
                int x1 = szData.IndexOf(" ");
                string s = szData.Substring(x1 + 1);
                try
                {
                    if (Directory.Exists(s))
                    {
                        var dl = Directory.GetDirectories(s);
                        dbg = "<OK>";
                        foreach (var element in dl)
                        {
                            dbg = dbg + element + "|";
                        }
                    }
                    else
                    {
                        dbg = "<IN>DirectoryNotFound";
                    }
                }
                catch (Exception ex)
                {
                    dbg = "<ER>LeseOrdner Fehler!: " + ex.ToString();
                }
            }

            // Same format as DirDirectories, but for the files of the folder.
            if (szData.StartsWith("ListFiles "))
            {
                // Dateiliste zurückgeben
                int x1 = szData.IndexOf(" ");
                string s = szData.Substring(x1 + 1);
                try
                {
                    if (Directory.Exists(s))
                    {
                        var dl = Directory.GetFiles(s);
                        dbg = "<OK>";
                        foreach (var element in dl)
                        {
                            dbg = dbg + element + "|";
                        }
                    }
                    else
                    {
                        dbg = "<IN>DirectoryNotFound";
                    }
                }
                catch (Exception ex)
                {
                    dbg = "<ER>LeseOrdner Fehler!: " + ex.ToString();
                }
            }

            // Personal is the user's Documents folder; the path is returned without any status
            // tag.
            if (szData == "GetDocumentPath")
            {
                dbg = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }

            if (szData.StartsWith("ShellExec "))
            {
                int x1 = szData.IndexOf(" ");
                string s = szData.Substring(x1 + 1);
                try
                {
                    if (s.StartsWith("file://")) { s = s.Substring(7); }
                    if (File.Exists(s))
                    {
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo()
                        {
                            FileName = s,
                            UseShellExecute = true,
                            Verb = "open"
                        });
                        dbg = "<OK>";
                    }
                    else
                    {
                        dbg = "<IN>FileNotFound";
                    }
                }
                catch (Exception ex)
                {
                    dbg = "<ER>LeseDatei Fehler!: " + ex.ToString();
                }
            }

            // Deletes one file; a missing file answers <IN>FileNotFound rather than an error.
            if (szData.StartsWith("DeleteFile "))
            {
                int x1 = szData.IndexOf(" ");
                string s = szData.Substring(x1 + 1);
                try
                {
                    if (File.Exists(s))
                    {
                        File.Delete(s);
                        dbg = "<OK>";
                    }
                    else
                    {
                        dbg = "<IN>FileNotFound";
                    }
                }
                catch (Exception ex)
                {
                    dbg = "<ER>LeseDatei Fehler!: " + ex.ToString();
                }
            }

            // Deletes the folder together with all its contents.
            if (szData.StartsWith("DelFolder "))
            {
                int x1 = szData.IndexOf(" ");
                string s = szData.Substring(x1 + 1);
                try
                {
                    if (Directory.Exists(s))
                    {
                        Directory.Delete(s, true);
                        dbg = "<OK>";
                    }
                    else
                    {
                        dbg = "<IN>DirNotFound";
                    }
                }
                catch (Exception ex)
                {
                    dbg = "<ER>LöscheVerzecihnis Fehler!: " + ex.ToString();
                }
            }

            // The payload after the \r is Base64 of text in Encoding.Default, the system ANSI code
            // page on .NET Framework. On success the answer is the same text as UTF-8, again in
            // Base64, with no <OK> tag.
            if (TextHelper.word1(szData) == "Convert2UTF8")
            {
                dbg = "<OK>";
                try
                {
                    string s = System.Text.Encoding.Default.GetString(System.Convert.FromBase64String(gData));
                    dbg = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(s));
                }
                catch (Exception ex)
                {
                    dbg = "<EX>" + ex.ToString();
                }
            }
            if (TextHelper.word1(szData) == "GetClientData")
            {
                dbg = "<OK>";
                try
                {
                    dbg = Environment.UserDomainName + "\\" + Environment.UserName + "|" + Environment.MachineName;
                }
                catch (Exception ex)
                {
                    dbg = "<EX>" + ex.ToString();
                }
            }

            // The file store is a hidden, system-flagged .s folder below a fixed path in
            // Documents; each H_ store command recreates it and resets the attributes before use.
            // Its index file s holds one JSON object per line. This command joins those lines with
            // commas into a JSON array, "[]" when the index is missing or empty, and startMsg then
            // passes the array on unescaped.
            if (TextHelper.word1(szData) == "H_FileList")
            {
                dbg = "[";
                string s = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "EvradorBT", "tc1");
                Directory.CreateDirectory(s);
                File.SetAttributes(s, FileAttributes.Hidden | FileAttributes.System);
                s = Path.Combine(s, ".s");
                Directory.CreateDirectory(s);
                File.SetAttributes(s, FileAttributes.Hidden | FileAttributes.System);
                if (File.Exists(Path.Combine(s, "s")))
                {
                    StreamReader sr = new StreamReader(Path.Combine(s, "s"));
                    while (!sr.EndOfStream)
                    {
                        var st = sr.ReadLine();
                        dbg = dbg + st + ",";
                    }
                    sr.Close();
                }
                // Drops the comma after the last entry.
                dbg = dbg.TrimEnd(',', ' ');
                dbg = dbg + "]";
            }

            // The parameter is a file name inside the store. The answer is the file as bare
            // Base64, or EX: with the exception, which includes the case where SharePathFile
            // rejects the name.
            if (TextHelper.word1(szData) == "H_ReadFile")
            {
                try
                {
                    string s = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "EvradorBT", "tc1");
                    Directory.CreateDirectory(s);
                    File.SetAttributes(s, FileAttributes.Hidden | FileAttributes.System);
                    s = Path.Combine(s, ".s");
                    Directory.CreateDirectory(s);
                    File.SetAttributes(s, FileAttributes.Hidden | FileAttributes.System);
                    dbg = Convert.ToBase64String(System.IO.File.ReadAllBytes(SharePathFile(s, TextHelper.word1_a(szData))));
                }
                catch (Exception ex)
                {
                    dbg = "EX:" + ex.ToString();
                }
            }

            // The parameter is one FileMeta JSON object, and the payload after the \r is the
            // Base64 file content. The object line is appended to the index as given, then the
            // file named by fn is created or overwritten. Writing the same name again adds a
            // second index line.
            if (TextHelper.word1(szData) == "H_WriteFile")
            {
                try
                {
                    string sSharePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "EvradorBT", "tc1");
                    Directory.CreateDirectory(sSharePath);
                    File.SetAttributes(sSharePath, FileAttributes.Hidden | FileAttributes.System);
                    sSharePath = Path.Combine(sSharePath, ".s");
                    Directory.CreateDirectory(sSharePath);
                    File.SetAttributes(sSharePath, FileAttributes.Hidden | FileAttributes.System);

                    using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(TextHelper.word1_a(szData))))
                    {
                        var ser = new DataContractJsonSerializer(typeof(FileMeta));
                        FileMeta fm = (FileMeta)ser.ReadObject(ms);
                        // The name check and Base64 decoding run before anything is written, so a
                        // rejected name or a bad payload leaves the index and the store unchanged.
                        string sFile = SharePathFile(sSharePath, fm.FileName);
                        Byte[] d = Convert.FromBase64String(gData);
                        Byte[] b = Encoding.UTF8.GetBytes(TextHelper.word1_a(szData) + Environment.NewLine);
                        FileStream fs = File.Open(Path.Combine(sSharePath, "s"), FileMode.Append, FileAccess.Write);
                        fs.Write(b, 0, b.Length);
                        fs.Close();
                        FileStream fr = File.Open(sFile, FileMode.Create, FileAccess.Write);
                        fr.Write(d, 0, d.Length);
                        fr.Close();
                    }
                    dbg = "OK";
                }
                catch (Exception ex)
                {
                    dbg = "EX:" + ex.ToString();
                }
            }

            // Rewrites the index without the entries for the given name, then deletes the stored
            // file if it exists. An entry is dropped when the name appears as a quoted string
            // anywhere in its object. A missing index makes StreamReader throw, so the answer is
            // EX: and the file is kept.
            if (TextHelper.word1(szData) == "H_DeleteFile")
            {
                try
                {
                    string sSharePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "EvradorBT", "tc1");
                    Directory.CreateDirectory(sSharePath);
                    File.SetAttributes(sSharePath, FileAttributes.Hidden | FileAttributes.System);
                    sSharePath = Path.Combine(sSharePath, ".s");
                    Directory.CreateDirectory(sSharePath);
                    File.SetAttributes(sSharePath, FileAttributes.Hidden | FileAttributes.System);
                    StreamReader sr = new StreamReader(Path.Combine(sSharePath, "s"));
                    string data = sr.ReadToEnd();
                    sr.Close();
                    // Matches one {...} object at a time. The quoted-string alternative lets a }
                    // inside a value stay part of the object, so {"fn":"a}b"} is a single match.
                    Regex regex = new Regex("\\{((\\\"[^\"]*\\\"|[^}])*)\\}", RegexOptions.Multiline);
                    MatchCollection matches = regex.Matches(data);
                    // Kept entries go to sn first; s is deleted before the move because File.Move
                    // fails when the target exists.
                    StreamWriter sw = new StreamWriter(File.Create(Path.Combine(sSharePath, "sn")));
                    foreach (Match match in matches)
                    {
                        if (!match.Value.Contains("\"" + TextHelper.word1_a(szData) + "\""))
                        {
                            sw.WriteLine(match.Value);
                        }
                    }
                    sw.Close();
                    File.Delete(Path.Combine(sSharePath, "s"));
                    File.Move(Path.Combine(sSharePath, "sn"), Path.Combine(sSharePath, "s"));
                    if (File.Exists(SharePathFile(sSharePath, TextHelper.word1_a(szData))))
                    {
                        File.Delete(SharePathFile(sSharePath, TextHelper.word1_a(szData)));
                    }
                    dbg = "OK";
                }
                catch (Exception ex)
                {
                    dbg = "EX:" + ex.ToString();
                }
            }

            // Replaces every index entry whose object contains the quoted fm.FileName with the new
            // parameter line and keeps all other entries. If no entry matches, nothing is added,
            // and the stored file itself is not touched.
            if (TextHelper.word1(szData) == "H_EditFile")
            {
                try
                {
                    string sSharePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "EvradorBT", "tc1");
                    Directory.CreateDirectory(sSharePath);
                    File.SetAttributes(sSharePath, FileAttributes.Hidden | FileAttributes.System);
                    sSharePath = Path.Combine(sSharePath, ".s");
                    Directory.CreateDirectory(sSharePath);
                    File.SetAttributes(sSharePath, FileAttributes.Hidden | FileAttributes.System);

                    using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(TextHelper.word1_a(szData))))
                    {
                        var ser = new DataContractJsonSerializer(typeof(FileMeta));
                        FileMeta fm = (FileMeta)ser.ReadObject(ms);
                        StreamReader sr = new StreamReader(Path.Combine(sSharePath, "s"));
                        string data = sr.ReadToEnd();
                        sr.Close();
                        Regex regex = new Regex("\\{((\\\"[^\"]*\\\"|[^}])*)\\}", RegexOptions.Multiline);
                        MatchCollection matches = regex.Matches(data);
                        StreamWriter sw = new StreamWriter(File.Create(Path.Combine(sSharePath, "sn")));
                        foreach (Match match in matches)
                        {
                            if (!match.Value.Contains("\"" + fm.FileName + "\""))
                            {
                                sw.WriteLine(match.Value);
                            }
                            else
                            {
                                sw.WriteLine(TextHelper.word1_a(szData));
                            }
                        }
                        sw.Close();
                        File.Delete(Path.Combine(sSharePath, "s"));
                        File.Move(Path.Combine(sSharePath, "sn"), Path.Combine(sSharePath, "s"));
                    }
                    dbg = "OK";
                }
                catch (Exception ex)
                {
                    dbg = "EX:" + ex.ToString();
                }
            }

            // The parameter is a JSON object whose first property holds an array of objects with
            // fn and txt. Each named store file is copied into the temp folder with a fixed
            // extension and attached, and each txt becomes a line of the message. SendMailPopup is
            // then called once with all attachments. The answer is OK even when the shape does not
            // match or sending fails; failures only show a message box.
            if (TextHelper.word1(szData) == "H_SendMail")
            {
                try
                {
                    var o = JsonConvert.DeserializeObject(TextHelper.word1_a(szData));
                    if (o is JContainer)
                    {
                        JContainer oc = o as JContainer;
                        if (oc.First is JProperty)
                        {
                            var p = (oc.First as JProperty);
                            if (p.Value is JArray)
                            {
                                oc = (p.Value as JArray).First as JContainer;
                                string sSharePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "EvradorBT", "tc1");
                                Directory.CreateDirectory(sSharePath);
                                File.SetAttributes(sSharePath, FileAttributes.Hidden | FileAttributes.System);
                                sSharePath = Path.Combine(sSharePath, ".s");
                                Directory.CreateDirectory(sSharePath);
                                File.SetAttributes(sSharePath, FileAttributes.Hidden | FileAttributes.System);
                                var sMsg = "Folgende Dateien werden verschickt:\n\n";
                                var m = new SendFileTo.MAPI();
                                while (oc != null)
                                {
                                    var fn = oc.Children().OfType<JProperty>().First(x => (x.Name == "fn")).Value;
                                    var text = oc.Children().OfType<JProperty>().First(x => (x.Name == "txt")).Value;
                                    // The copy overwrites an earlier temp copy of the same name.
                                    File.Copy(SharePathFile(sSharePath, fn.ToString()), Path.Combine(Path.GetTempPath(), fn.ToString() + ".btnet"), true);
                                    sMsg = sMsg + text.ToString() + "\n";
                                    m.AddAttachment(Path.Combine(Path.GetTempPath(), fn.ToString() + ".btnet"));
                                    // Moves to the next array element; null after the last one
                                    // ends the loop.
                                    oc = oc.Next as JContainer;
                                }
                                // A result above 1 is treated as failure and reported with
                                // GetLastError.
                                if (m.SendMailPopup("BTnet Dateiexport", sMsg) > 1)
                                {
                                    MessageBox.Show("Versenden fehlgeschlagen!" + m.GetLastError(), "Mail senden", MessageBoxButton.OK, MessageBoxImage.Hand);
                                }
                            }
                        }
                    }
                    dbg = "OK";
                }
                catch (Exception ex)
                {
                    dbg = "EX:" + ex.ToString();
                }
            }

            // Hands the App's startup data to the page once. The value is cleared after reading,
            // so a second call returns [{}], and target is set for the next H_AddData. Any
            // exception, for example when Application.Current is not an App, also gives [{}].
            if (TextHelper.word1(szData) == "H_GetInterfaceData")
            {
                try
                {
                    if (string.IsNullOrWhiteSpace((Application.Current as App).StartUpFilePath_Data))
                    {
                        dbg = "{}";
                    }
                    else
                    {
                        dbg = (Application.Current as App).StartUpFilePath_Data;
                        (Application.Current as App).StartUpFilePath_Data = "";
                        target = "hostGesundheit";
                    }
                    dbg = "[" + dbg + "]";
                }
                catch
                {
                    dbg = "[{}]";
                }
            }
            // Returns the marker set by H_GetInterfaceData and clears it, so only the first call
            // after data was handed out sees it; otherwise target is empty.
            if (TextHelper.word1(szData) == "H_AddData")
            {
                try
                {
                    dbg = "[{\"target\":\"" + target + "\"}]";
                    target = "";
                }
                catch
                {
                    dbg = "[{}]";
                }
            }

            // Replaces the App's startup file with the payload after the \r in Encoding.Default
            // and then ends the whole process. The OK is therefore never returned to the page;
            // only the EX: text is, on failure.
            if (TextHelper.word1(szData) == "H_WriteInterfaceData")
            {
                try
                {
                    File.Delete((Application.Current as App).StartUpFilePath);
                    FileStream fs = File.Open((Application.Current as App).StartUpFilePath, FileMode.Create, FileAccess.Write);
                    byte[] b = System.Text.Encoding.Default.GetBytes(gData);
                    fs.Write(b, 0, b.Length);
                    fs.Flush();
                    fs.Close();
                    dbg = "OK";
                    Process.GetCurrentProcess().Kill();
                }
                catch (Exception ex)
                {
                    dbg = "EX:" + ex.ToString();
                }
            }

            return dbg;
        }

        // Dateien der Ablage nur innerhalb des Ordners .s
        private static string SharePathFile(string sSharePath, string fn)
        {
            // GetFullPath resolves .. and rooted names before the prefix test. With store folder
            // P, "a.txt" gives P\a.txt, while "..\x", "C:\x" or an empty name resolve outside P or
            // to P itself and throw. The added separator keeps a sibling such as P2 from passing,
            // and the test is ordinal, so case must match.
            string s = Path.GetFullPath(Path.Combine(sSharePath, fn));
            if (!s.StartsWith(Path.GetFullPath(sSharePath) + Path.DirectorySeparatorChar, StringComparison.Ordinal))
            {
                throw new UnauthorizedAccessException("Datei außerhalb der Ablage: " + fn);
            }
            return s;
        }

        /// <summary>
        /// Expands two prefixes in program and ExistFile paths; other paths pass through unchanged.
        /// OWNPATH| puts the rest of the path under the folder of this assembly, taken from its
        /// CodeBase URL. BTPLUSPATH| follows a key under HKEY_CURRENT_USER\Software: its AktVersion
        /// value names a subkey whose ProgPath becomes the folder. If any key or value is missing,
        /// or the registry throws, only the prefix is removed.
        /// </summary>
        private static string TranslatePath(string s)
        {
            if (s.StartsWith("OWNPATH|"))
            {
                s = s.Substring(8);
                s = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().CodeBase.Replace("file:///", "")), s);
            }
            if (s.StartsWith("BTPLUSPATH|"))
            {
                s = s.Substring(11);
                try
                {
                    RegistryKey baseKey;
                    RegistryKey openKey;
                    RegistryKey subKey;
                    String strBT;
                    String strProgPath;
                    baseKey = Registry.CurrentUser.OpenSubKey("Software");
                    if (baseKey != null)
                    {
                        openKey = baseKey.OpenSubKey("EVRADOR");
                        if (openKey != null)
                        {
                            strBT = openKey.GetValue("AktVersion") as string;
                            if (strBT != null)
                            {
                                subKey = openKey.OpenSubKey(strBT);
                                if (subKey != null)
                                {
                                    strProgPath = subKey.GetValue("ProgPath") as string;
                                    if (strProgPath != null)
                                    {
                                        s = Path.Combine(strProgPath, s);
                                    }
                                    subKey.Close();
                                }
                            }
                            openKey.Close();
                        }
                        baseKey.Close();
                    }

                }
                catch
                {
                }
            }
            return s;
        }
    }
}
