// Stand-in camera program: serves stand-in door-station cameras on 127.0.0.1 (HTTP, DraveRel
// channel, discovery answers); typed commands ring a camera or switch its hours.
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;

namespace CameraStandIn
{
    public static class Program
    {
        private const string Usage =
            "usage: CameraStandIn.exe --camera NAME --password PW [--general-password GP] [--http-port PORT]\n" +
            "         [--talk-file FILE] [--listen-file FILE] [--camera NAME ...]\n" +
            "commands: ring [N], hours on|off [N], quit   (N = camera number from 1, default 1)";

        public static int Main(string[] args)
        {
            // one option set per --camera: name, password, general password, http port, talk file, listen file
            List<string[]> specs = new List<string[]>();
            string[] names = { "--camera", "--password", "--general-password", "--http-port", "--talk-file", "--listen-file" };
            for (int i = 0; i < args.Length; i += 2)
            {
                int option = Array.IndexOf(names, args[i]);
                if (option == 0 && i + 1 < args.Length) specs.Add(new string[names.Length]);
                if (option < 0 || i + 1 >= args.Length || specs.Count == 0)
                {
                    Console.Error.WriteLine(Usage);
                    return 2;
                }
                specs[specs.Count - 1][option] = args[i + 1];
            }
            if (specs.Count == 0 || specs.Exists(s => s[1] == null))
            {
                Console.Error.WriteLine("each --camera needs a --password\n" + Usage);
                return 2;
            }

            List<StandInCamera> cameras = new List<StandInCamera>();
            DiscoveryResponder discovery = new DiscoveryResponder();
            try
            {
                foreach (string[] spec in specs)
                {
                    StandInCamera camera = new StandInCamera(spec[0], spec[1], spec[2]);
                    camera.TalkAudioFile = spec[4];
                    camera.ListenAudioFile = spec[5];
                    string label = "[" + spec[0] + "] ";
                    camera.Log += message => Console.WriteLine(label + message);
                    camera.Start(spec[3] == null ? 0 : int.Parse(spec[3]));
                    cameras.Add(camera);
                    discovery.Add(camera);
                    Console.WriteLine("Camera {0}: {1}  MAC {2}  HTTP port {3}  channel port {4}{5}", cameras.Count, camera.Name,
                        camera.MacString, camera.HttpPort, camera.ChannelPort, String.IsNullOrEmpty(spec[2]) ? "" : "  general protection on");
                }
                try
                {
                    discovery.Start();
                    Console.WriteLine("Discovery answered on UDP 127.0.0.1:" + DiscoveryResponder.Port);
                }
                catch (SocketException ex)
                {
                    Console.WriteLine("Discovery not answered, UDP 127.0.0.1:" + DiscoveryResponder.Port + ": " + ex.Message);
                }
                Console.WriteLine("Commands: ring [N], hours on|off [N], quit");
                string line;
                while ((line = Console.ReadLine()) != "quit")
                {
                    // no more input (e.g. started with </dev/null): serve until killed
                    if (line == null) Thread.Sleep(Timeout.Infinite);
                    string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length == 0) continue;
                    int at = words[0] == "hours" ? 2 : 1, number = 1;
                    if (words.Length > at && (!int.TryParse(words[at], out number) || number < 1 || number > cameras.Count))
                        Console.WriteLine("no camera " + words[at] + " (1 to " + cameras.Count + ")");
                    else if (words[0] == "ring")
                        cameras[number - 1].Ring();
                    else if (words[0] == "hours" && words.Length > 1 && (words[1] == "on" || words[1] == "off"))
                        cameras[number - 1].SetHours(words[1] == "on");
                    else
                        Console.WriteLine("unknown command; commands: ring [N], hours on|off [N], quit");
                }
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
            finally
            {
                discovery.Stop();
                foreach (StandInCamera camera in cameras) camera.Stop();
            }
        }
    }
}
