// Stand-in for the roadside detector, written from Observer_Server's side of the wire: it listens
// on 127.0.0.1:9999, takes one connection, reads the greeting, then sends the packets of a text
// file, one line a packet about every 33 ms. A line holds records of eight integers:
// id posx posy posw posh time cls camera. A packet is a little-endian int count, then 32-byte
// records of eight little-endian ints.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public static class Detector
{
    public static void Main(string[] args)
    {
        TcpListener listener = new TcpListener(IPAddress.Parse("127.0.0.1"), 9999);
        listener.Start();
        Console.WriteLine("detector: waiting on 127.0.0.1:9999");
        using TcpClient client = listener.AcceptTcpClient();
        // Only one connection: Observer_Server's retries are refused from here on.
        listener.Stop();
        NetworkStream stream = client.GetStream();
        byte[] greeting = new byte[1024];
        Console.WriteLine("detector: greeting " + Encoding.UTF8.GetString(greeting, 0, stream.Read(greeting)));

        string[] lines = File.ReadAllLines(args[0]);
        for(int ii = 0; ii < lines.Length; ii++){
            string[] words = lines[ii].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if(words.Length == 0 || words.Length % 8 != 0 || !words.All(word => int.TryParse(word, out _))){
                Console.WriteLine("detector: line " + (ii + 1) + " skipped, it is not records of eight integers: " + lines[ii]);
                continue;
            }
            MemoryStream packet = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(packet);
            writer.Write(words.Length / 8);
            foreach(string word in words){
                writer.Write(int.Parse(word));
            }
            stream.Write(packet.ToArray());
            Thread.Sleep(33);
        }
        Console.WriteLine("detector: all packets sent");
    }
}
