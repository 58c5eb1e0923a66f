/*
 * xUnit tests drive MyTorrent against a hand-built single-file torrent of ten bytes split into two
 * 8-byte pieces. They check the printed details, the message for a file that is not bencoded, and
 * a download from a local HTTP web seed. Each test instance redirects the console to its own
 * writer, so assertions see only that test's output.
 */
using ConsoleTorrentClient;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace Tests
{
    public class MyTorrentTests
    {
        static readonly byte[] content = "two pieces"u8.ToArray();
        readonly StringWriter output = new StringWriter();

        public MyTorrentTests()
        {
            Console.SetOut(output);
        }

        static string WriteTorrent(string webSeed)
        {
            // Splitting the ten content bytes into 8-byte chunks gives 8 and 2 bytes, hence two
            // 20-byte SHA-1 digests; Latin1 maps each byte to one char, so the string is exactly
            // the 40 characters the "40:" prefix promises.
            string pieces = string.Concat(content.Chunk(8).Select(SHA1.HashData).Select(Encoding.Latin1.GetString));
            // The file is written as Latin1 so the raw digest bytes reach disk unchanged, and the
            // url-list length prefix is computed so an empty web seed still encodes as "0:".
            File.WriteAllText("a.torrent", "d8:announce10:http://t/a7:comment4:note10:created by4:test4:infod6:lengthi10e" +
                $"4:name1:a12:piece lengthi8e6:pieces40:{pieces}e8:url-list{webSeed.Length}:{webSeed}e", Encoding.Latin1);
            return "a.torrent";
        }

        [Fact]
        public void PrintsDetails()
        {
            new MyTorrent(WriteTorrent("")).PreparingDownload();
            Assert.Contains("Comment: note\nPublisher Url: \nSize: 10\nPiece length: 8\nPiece count: 2\nAnnounce Urls: http://t/a\n",
                output.ToString());
        }

        [Fact]
        public void PrintsDecodingError()
        {
            File.WriteAllText("text.torrent", "not a torrent");
            new MyTorrent("text.torrent").PreparingDownload();
            Assert.Equal("Decoding error\n", output.ToString());
        }

        [Fact]
        public void DownloadsFromWebSeed()
        {
            using var listener = new HttpListener { Prefixes = { "http://127.0.0.1:48213/" } };
            listener.Start();
            // The listener answers one request only: "/a" gets the content and any other path an
            // empty body, which works because the web seed ends in "/" and the file is named "a".
            listener.GetContextAsync().ContinueWith(request =>
                request.Result.Response.Close(request.Result.Request.RawUrl == "/a" ? content : [], false));
            var torrent = new MyTorrent(WriteTorrent("http://127.0.0.1:48213/"), "out");
            torrent.PreparingDownload();
            // Running StartDownload on the pool and waiting at most ten seconds keeps a stalled
            // download from hanging the test run.
            Assert.True(Task.Run(torrent.StartDownload).Wait(10000));
            Assert.Equal(content, File.ReadAllBytes("out/a"));
            Assert.Contains("To path: out\n", output.ToString());
        }
    }
}
