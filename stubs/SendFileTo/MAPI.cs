// Stand-in for the user's mail program, reached on Windows through Simple MAPI: the mail goes to a text file in the temp folder.
using System;
using System.Collections.Generic;
using System.IO;

namespace SendFileTo
{
    public class MAPI
    {
        private List<string> m_attachments = new List<string>();
        private string m_lastError = "";

        public void AddAttachment(string strAttachmentFileName)
        {
            m_attachments.Add(strAttachmentFileName);
        }

        // 0 = versendet, über 1 = Fehler (siehe GetLastError)
        public int SendMailPopup(string strSubject, string strBody)
        {
            try
            {
                string s = "Betreff: " + strSubject + Environment.NewLine + strBody + Environment.NewLine;
                foreach (var a in m_attachments)
                {
                    s = s + "Anhang: " + a + Environment.NewLine;
                }
                File.WriteAllText(Path.Combine(Path.GetTempPath(), "BTnetMail.txt"), s);
                return 0;
            }
            catch (Exception ex)
            {
                m_lastError = ex.Message;
                return 2;
            }
        }

        public string GetLastError()
        {
            return m_lastError;
        }
    }
}
