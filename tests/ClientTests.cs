/*
 * Tests client helpers: splitting a command line into its command word and argument, reading a
 * short-keyed JSON store record into FileMeta through DataContractJsonSerializer, and loading
 * Newtonsoft.Json after resHlp is created. Each test stands alone, but the last one needs the
 * resHlp constructor to run before Assembly.Load.
 */
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Text;
using Xunit;

namespace SYRIVO.Net.Client45.Tests
{
    public class ClientTests
    {
        [Fact]
        public void Word1_SplitsCommandFromArgument()
        {
            Assert.Equal("H_ReadFile", TextHelper.word1("H_ReadFile f1.dat"));
            Assert.Equal("f1.dat", TextHelper.word1_a("H_ReadFile f1.dat"));
            Assert.Equal("GetPRGversion", TextHelper.word1("GetPRGversion"));
            // A command with no space gives an empty argument, not null.
            Assert.Equal("", TextHelper.word1_a("GetPRGversion"));
        }

        [Fact]
        public void FileMeta_ReadsStoreRecord()
        {
            // The asserts below tie the short keys to members: "fn" to FileName and "nn" to Title.
            string rec = "{\"vn\":\"1\",\"nn\":\"Bericht\",\"pd\":\"x\",\"dt\":\"20260101\",\"fn\":\"f1.dat\"}";
            using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(rec)))
            {
                FileMeta fm = (FileMeta)new DataContractJsonSerializer(typeof(FileMeta)).ReadObject(ms);
                Assert.Equal("f1.dat", fm.FileName);
                Assert.Equal("Bericht", fm.Title);
            }
        }

        [Fact]
        public void ResHlp_ServesNewtonsoftFromOwnResource()
        {
            new resHlp();
            // neben der exe liegt keine Newtonsoft.Json.dll (siehe csproj), nur der Handler kann antworten
            var a = Assembly.Load("Newtonsoft.Json, Version=13.0.0.0, Culture=neutral, PublicKeyToken=30ad4fe6b2a6aeed");
            Assert.Equal("Newtonsoft.Json", a.GetName().Name);
            // An empty Location means the assembly was loaded from bytes in memory, not from a
            // file on disk.
            Assert.Equal("", a.Location);
        }
    }
}
