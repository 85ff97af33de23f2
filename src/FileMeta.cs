/*
 * Entry of the local file store index; DataContractJsonSerializer maps the short JSON keys to
 * these properties when H_WriteFile and H_EditFile parse a command's parameter.
 */
using System.Runtime.Serialization;

namespace SYRIVO.Net.Client45
{
    [DataContract]
    public class FileMeta
    {
        [DataMember(Name = "vn")]
        public string Version { get; set; }
        [DataMember(Name = "nn")]
        public string Title { get; set; }
        [DataMember(Name = "pd")]
        public string Path { get; set; }
        [DataMember(Name = "dt")]
        public string Date { get; set; }
        [DataMember(Name = "da")]
        public string Content { get; set; }
        [DataMember(Name = "fn")]
        public string FileName { get; set; }
    }
}
