/*
 * Downloads a single torrent with MonoTorrent from the console. A constructor fills the settings
 * and creates the client engine, PreparingDownload loads the .torrent file and prints its
 * metadata, and StartDownload registers a manager, starts it and polls progress until the download
 * completes. StartDownload depends on PreparingDownload having set the torrent first, and does
 * nothing if loading failed. The engine, manager and port are static, so each new instance
 * replaces the ones shared by earlier instances.
 */
using MonoTorrent;
using MonoTorrent.Client;
using System;
using System.Threading;

namespace ConsoleTorrentClient
{
    class MyTorrent
    {
        static int _port;
        /// <summary>
        /// Save folder used when only a torrent path is given.
        /// </summary>
        static string defaultDownloadPath = @"E:\Torent";
        Torrent torrent;
        static ClientEngine _engine;
        static TorrentManager _manager;

        TorrentSettings torrentSettings = new TorrentSettings();
        EngineSettings engineSettings = new EngineSettings();

        public string torrentPath { get; set; }
        public string downloadPath { get; set; }
        /// <summary>
        /// Uses the default save folder and port 31337, filling the settings before the engine is
        /// created from them.
        /// </summary>
        public MyTorrent(string torrentPath)
        {
            this.torrentPath = torrentPath;
            _port = 31337;
            downloadPath = defaultDownloadPath;
            engineSettings.SavePath = downloadPath;
            engineSettings.ListenPort = _port;
            _engine = new ClientEngine(engineSettings);
        }
        public MyTorrent(string torrentPath, string downloadPath)
        {
            this.torrentPath = torrentPath;
            this.downloadPath = downloadPath;
            _port = 31337;
            engineSettings.SavePath = downloadPath;
            engineSettings.ListenPort = _port;
            _engine = new ClientEngine(engineSettings);
        }
        public MyTorrent(string torrentPath, string downloadPath, int port)
        {
            this.torrentPath = torrentPath;
            this.downloadPath = downloadPath;
            _port = port;
            engineSettings.SavePath = downloadPath;
            engineSettings.ListenPort = _port;
            _engine = new ClientEngine(engineSettings);
        }
        public void PreparingDownload()
        {
            try
            {
                torrent = Torrent.Load(torrentPath);
            }
            catch
            {
                Console.Write("Decoding error\n");
                _engine.Dispose();
                return;
            }
            // Prints the metadata and ends with the prompt that the key read in Program answers.
            Console.WriteLine("\nCreated by: " + torrent.CreatedBy +
                "\n" + $"CreationDate: {torrent.CreationDate}\n" +
                "Comment: " + torrent.Comment +
                "\nPublisher Url: " + torrent.PublisherUrl +
                "\n" + $"Size: {torrent.Size}\n" +
                $"Piece length: {torrent.PieceLength}\n" +
                $"Piece count: {torrent.Pieces.Count}\n" +
                $"Announce Urls: {string.Join(", ", torrent.AnnounceUrls)}\n" +
                "\n" + "Press <Enter> to continue..." + "\n"
                );
        }
        public void StartDownload()
        {
            if (torrent == null)
                return;
            _manager = new TorrentManager(torrent, downloadPath, torrentSettings);
            _engine.Register(_manager);
            foreach(var i in _manager.Torrent.Files)
            {
                Console.WriteLine(i);
            }
            Console.WriteLine("\nStart Downloading...\n");
            // Blocks until the manager has started, before polling begins.
            _manager.StartAsync().Wait();
            while (_manager.Complete == false)
            {
                // The leading carriage return redraws the same console line every half second, and
                // the progress is truncated, so 42.9 shows as 42%.
                Console.Write("\r" +
                    $"\tSpeed: {_manager.Monitor.DownloadSpeed}\t|" +
                    $"\tDownload [{_manager.Monitor.DataBytesDownloaded}]\t|" +
                    $"\tProgress: [{(int)_manager.PartialProgress}%]");
                Thread.Sleep(500);
            }
            Console.WriteLine("\n\nDownolad succseful\n" + $"To path: {_manager.SavePath}\n");
        }
    }
}
