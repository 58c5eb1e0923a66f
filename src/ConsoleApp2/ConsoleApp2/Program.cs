/*
 * Parses one to three arguments (torrent path, optional save folder, optional port), loads and
 * shows the torrent, then starts the download only if the user presses Enter.
 */
using System;

namespace ConsoleTorrentClient
{
    class Program
    {
        static void Main(string[] args)
        {
            MyTorrent mt=null;
            switch (args.Length)
            {
                case 1:
                    mt = new MyTorrent(args[0]);
                    mt.PreparingDownload();
                    break;
                case 2:
                    mt = new MyTorrent(args[0], args[1]);
                    mt.PreparingDownload();
                    break;
                case 3:
                    // The port argument goes through int.Parse, so non-numeric text throws here.
                    mt = new MyTorrent(args[0], args[1], int.Parse(args[2]));
                    mt.PreparingDownload();
                    break;
                default:
                    Console.WriteLine("Input error\n");
                    Console.ReadKey();
                    return;
            }
            var key = Console.ReadKey();
            if (key.Key == ConsoleKey.Enter)
            {
                mt.StartDownload();
            }
            else
            {
                // Any other key ends the process with exit code 0.
                Environment.Exit(0);
            }
        }
    }
}
