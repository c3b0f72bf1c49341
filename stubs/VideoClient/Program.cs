// Stand-in for the video client, written from Observer_Server's side of the wire: it connects to
// 127.0.0.1:1235, sends one message, then reads the number of frames given (1920*1080*3 bytes
// each, RGB24) and prints how many bytes each one brought.
using System;
using System.Net.Sockets;
using System.Text;

public static class VideoClient
{
    const int frame_size = 1920 * 1080 * 3;

    public static void Main(string[] args)
    {
        int frames = args.Length > 0 ? int.Parse(args[0]) : 10;
        using TcpClient client = new TcpClient("127.0.0.1", 1235);
        NetworkStream stream = client.GetStream();
        stream.Write(Encoding.UTF8.GetBytes("VIDEO"));
        byte[] frame = new byte[frame_size];
        for(int ii = 0; ii < frames; ii++){
            int got = stream.ReadAtLeast(frame, frame_size, false);
            Console.WriteLine("frame " + (ii + 1) + ": " + got + " bytes");
            if(got < frame_size) break;
        }
    }
}
