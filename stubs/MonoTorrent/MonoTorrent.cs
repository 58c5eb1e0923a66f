// Stand-in for the MonoTorrent package (not served here): reads torrents, downloads from their
// web seed over HTTP. No tracker, no peers, no listening port.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace MonoTorrent
{
    public class Torrent
    {
        Dictionary<string, object> root, info;

        public string CreatedBy => Text(root.GetValueOrDefault("created by"));
        public DateTime CreationDate => DateTime.UnixEpoch.AddSeconds((long)root.GetValueOrDefault("creation date", 0L));
        public string Comment => Text(root.GetValueOrDefault("comment"));
        public string PublisherUrl => Text(root.GetValueOrDefault("publisher-url"));
        public long Size => Files.Sum(file => file.Length);
        public long PieceLength => (long)info["piece length"];
        public List<byte[]> Pieces => ((byte[])info["pieces"]).Chunk(20).ToList();
        public List<(string Path, long Length)> Files => ((List<object>)info.GetValueOrDefault("files") ?? [info]).Cast<Dictionary<string, object>>()
            .Select(file => (Path.Combine(((List<object>)file.GetValueOrDefault("path") ?? []).Select(Text)
            .Prepend(Text(info["name"])).ToArray()), (long)file["length"])).ToList();
        public List<string> AnnounceUrls => ((List<object>)root.GetValueOrDefault("announce-list")
            ?? [new List<object> { root.GetValueOrDefault("announce") }]).SelectMany(tier => (List<object>)tier).Select(Text).ToList();
        public string WebSeed => Text(root.GetValueOrDefault("url-list") is List<object> seeds
            ? seeds[0] : root.GetValueOrDefault("url-list"));

        public static Torrent Load(string path)
        {
            int position = 0;
            var root = (Dictionary<string, object>)Decode(File.ReadAllBytes(path), ref position);
            return new Torrent { root = root, info = (Dictionary<string, object>)root["info"] };
        }

        static string Text(object value)
        {
            return Encoding.UTF8.GetString((byte[])value ?? []);
        }

        static object Decode(byte[] data, ref int position)
        {
            byte kind = data[position];
            if (kind == 'l' || kind == 'd')
            {
                var list = new List<object>();
                for (position++; data[position] != 'e';)
                {
                    list.Add(Decode(data, ref position));
                }
                position++;
                return kind == 'l' ? list : list.Chunk(2).ToDictionary(pair => Text(pair[0]), pair => pair[1]);
            }
            int start = position + (kind == 'i' ? 1 : 0);
            position = Array.IndexOf(data, kind == 'i' ? (byte)'e' : (byte)':', position) + 1;
            long number = long.Parse(data.AsSpan(start..(position - 1)));
            return kind == 'i' ? number : data[position..(position += (int)number)];
        }
    }
}

namespace MonoTorrent.Client
{
    public class EngineSettings
    {
        public string SavePath;
        public int ListenPort;
    }

    public class TorrentSettings
    {
    }

    /// <summary>
    /// The settings, including SavePath and ListenPort, are ignored by this stub, whereas the real
    /// engine uses them and opens a listening port.
    /// </summary>
    public class ClientEngine(EngineSettings settings)
    {
        /// <summary>
        /// Registering does nothing in this stub, so a manager downloads whether or not it was
        /// registered; the real engine takes the manager under its control.
        /// </summary>
        public void Register(TorrentManager manager)
        {
        }

        public void Dispose()
        {
        }
    }

    public class TorrentManager(Torrent torrent, string savePath, TorrentSettings settings)
    {
        int checkedPieces, goodPieces;
        long start;

        public Torrent Torrent => torrent;
        public string SavePath => savePath;
        public TorrentManager Monitor => this;
        public long DataBytesDownloaded;
        public long DownloadSpeed => DataBytesDownloaded * 1000 / (Environment.TickCount64 - start + 1);
        public double PartialProgress => 100.0 * goodPieces / Torrent.Pieces.Count;
        public bool Complete => goodPieces == Torrent.Pieces.Count;

        public Task StartAsync()
        {
            start = Environment.TickCount64;
            Task.Run(Download);
            return Task.CompletedTask;
        }

        async Task Download()
        {
            using var http = new HttpClient();
            var piece = new byte[Torrent.PieceLength];
            int filled = 0;
            long size = Torrent.Size;
            foreach (var file in Torrent.Files)
            {
                using var input = await http.GetStreamAsync(Torrent.WebSeed.EndsWith("/") ? Torrent.WebSeed + file.Path : Torrent.WebSeed);
                string path = Path.Combine(SavePath, file.Path);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using var output = File.Create(path);
                for (int read; (read = await input.ReadAsync(piece, filled, piece.Length - filled)) > 0;)
                {
                    output.Write(piece, filled, read);
                    filled += read;
                    DataBytesDownloaded += read;
                    if (filled == piece.Length || DataBytesDownloaded == size)
                    {
                        goodPieces += SHA1.HashData(piece[..filled]).SequenceEqual(Torrent.Pieces[checkedPieces++]) ? 1 : 0;
                        filled = 0;
                    }
                }
            }
        }
    }
}
