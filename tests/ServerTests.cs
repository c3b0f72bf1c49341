using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// The player's whole scene with one Observer_Server, which keeps 127.0.0.1:1234 bound for the
/// rest of the process. The test plays the detector on 127.0.0.1:9999.
/// </summary>
public class ServerScene : IDisposable
{
    public readonly Observer_Server server;
    public readonly TcpClient detector;

    public ServerScene()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 9999);
        listener.Start();
        Engine.Clear();
        server = Program.BuildScene();
        Engine.Frame(0.033f);
        detector = listener.AcceptTcpClient();
        listener.Stop();
    }

    /// <summary>Both of the server's loops see runflag false once their sockets wake them.</summary>
    public void Dispose()
    {
        Engine.Quit();
        detector.Close();
        new TcpClient("127.0.0.1", 1235).Close();
        Engine.Clear();
    }
}

public class ServerTests : IClassFixture<ServerScene>
{
    readonly ServerScene scene;

    public ServerTests(ServerScene scene)
    {
        this.scene = scene;
    }

    /// <summary>Sends one packet: a count, then eight ints a record.</summary>
    uint Send(int count, params int[] records)
    {
        uint head = scene.server.raymanager.queue_head;
        MemoryStream packet = new MemoryStream();
        BinaryWriter writer = new BinaryWriter(packet);
        writer.Write(count);
        Array.ForEach(records, writer.Write);
        scene.detector.GetStream().Write(packet.ToArray());
        SpinWait.SpinUntil(() => scene.server.raymanager.queue_head >= head + records.Length / 8, 5000);
        // Time for any record beyond those sent to show up.
        Thread.Sleep(100);
        return scene.server.raymanager.queue_head - head;
    }

    [Fact]
    public void Intake_puts_each_record_in_the_ring_buffer_and_raises_the_indicators()
    {
        byte[] greeting = new byte[16];
        scene.detector.GetStream().ReadExactly(greeting);
        Assert.Equal("DORBELIX(ISON3D)", Encoding.UTF8.GetString(greeting));

        Ray_manger rays = scene.server.raymanager;
        uint head = rays.queue_head;
        Assert.Equal(2u, Send(2, 7, 185, 279, 150, 60, 1033, 1, 0, 12, 12, 270, 140, 50, 1066, 2, 1));
        ison_t first = rays.queue_buffer[head];
        ison_t second = rays.queue_buffer[head + 1];
        Assert.Equal(new[] { 7, 185, 279, 150, 60, 1033, 1, 0 }, new[] { first.id, first.posx, first.posy, first.posw, first.posh, first.time, first.cls, first.camera });
        Assert.Equal(new[] { 12, 12, 270, 140, 50, 1066, 2, 1 }, new[] { second.id, second.posx, second.posy, second.posw, second.posh, second.time, second.cls, second.camera });

        Engine.Frame(0.033f);
        Assert.Equal(1.5f, scene.server.updata_signal_object.transform.position.y);
        Assert.Equal(1.5f, scene.server.updata_o_signal_object.transform.position.y);
    }

    [Fact]
    public void A_packet_count_is_cut_to_the_records_it_holds()
    {
        Assert.Equal(1u, Send(3, 7, 185, 279, 150, 60, 1033, 1, 0));
    }

    [Fact]
    public void The_video_client_gets_whole_frames()
    {
        using TcpClient client = new TcpClient("127.0.0.1", 1235);
        NetworkStream stream = client.GetStream();
        stream.ReadTimeout = 5000;
        stream.WriteByte(1);
        byte[] frame = new byte[1920 * 1080 * 3];
        Assert.Equal(frame.Length, stream.ReadAtLeast(frame, frame.Length, false));
    }
}
