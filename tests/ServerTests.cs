/*
 * One fixture builds the player's scene once for all these tests and holds the detector's end of
 * the link. Each test writes packets on that socket and counts the records by how far Ray_manger's
 * queue_head moves. Others check the indicators, a redial after a reset, or the video port.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// The player's whole scene with one Observer_Server. The test plays the detector on 127.0.0.1:9999.
/// </summary>
public class ServerScene : IDisposable
{
    public readonly Observer_Server server;
    /// <summary>
    /// This is not readonly because the redial test replaces it with the newly accepted link.
    /// </summary>
    public TcpClient detector;

    public ServerScene()
    {
        // Listening starts before the scene is built, so the server's dial after that frame finds
        // the port open; AcceptTcpClient then blocks until the dial arrives.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 9999);
        listener.Start();
        // Removes whatever other tests left in the one scene of the process.
        Engine.Clear();
        server = Program.BuildScene();
        Engine.Frame(0.033f);
        detector = listener.AcceptTcpClient();
        listener.Stop();
    }

    /// <summary>Quit stops the video listener at once; the detector loop ends when its socket closes.</summary>
    public void Dispose()
    {
        Engine.Quit();
        detector.Close();
        // After Quit, a connection to the video port must be refused.
        Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", 1235));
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

    /// <summary>One packet: a count, then eight ints a record.</summary>
    static byte[] Packet(int count, params int[] records)
    {
        MemoryStream packet = new MemoryStream();
        BinaryWriter writer = new BinaryWriter(packet);
        writer.Write(count);
        // Each int is written as four little-endian bytes. The count is written as given and is
        // not checked against the number of records.
        Array.ForEach(records, writer.Write);
        return packet.ToArray();
    }

    /// <summary>Writes the parts 100 ms apart, so each comes in a read of its own, and counts the new records.</summary>
    uint Send(int expected, params byte[][] parts)
    {
        uint head = scene.server.raymanager.queue_head;
        foreach (byte[] part in parts)
        {
            scene.detector.GetStream().Write(part);
            Thread.Sleep(100);
        }
        // Waits up to five seconds; on timeout the smaller count returned makes the caller's
        // assert fail.
        SpinWait.SpinUntil(() => scene.server.raymanager.queue_head >= head + expected, 5000);
        // Time for any record beyond those expected to show up.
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
        Assert.Equal(2u, Send(2, Packet(2, 7, 185, 279, 150, 60, 1033, 1, 0, 12, 12, 270, 140, 50, 1066, 2, 1)));
        ison_t first = rays.queue_buffer[head];
        ison_t second = rays.queue_buffer[head + 1];
        Assert.Equal(new[] { 7, 185, 279, 150, 60, 1033, 1, 0 }, new[] { first.id, first.posx, first.posy, first.posw, first.posh, first.time, first.cls, first.camera });
        Assert.Equal(new[] { 12, 12, 270, 140, 50, 1066, 2, 1 }, new[] { second.id, second.posx, second.posy, second.posw, second.posh, second.time, second.cls, second.camera });

        Engine.Frame(0.033f);
        Assert.Equal(1.5f, scene.server.updata_signal_object.transform.position.y);
        Assert.Equal(1.5f, scene.server.updata_o_signal_object.transform.position.y);
    }

    [Fact]
    public void Packets_are_taken_whole_however_the_reads_cut_them()
    {
        byte[] one = Packet(1, 7, 185, 279, 150, 60, 1033, 1, 0);
        byte[] two = Packet(2, 7, 190, 279, 150, 60, 1066, 1, 0, 12, 12, 270, 140, 50, 1066, 2, 1);
        Assert.Equal(3u, Send(3, one.Concat(two).ToArray()));
        // The cut falls at byte 20: the four-byte count plus the first 16 bytes of the first
        // 32-byte record.
        Assert.Equal(2u, Send(2, two[..20], two[20..]));
        Assert.Equal(12, scene.server.raymanager.queue_buffer[scene.server.raymanager.queue_head - 1].id);
        // A count beyond what the read buffer can hold is cut to the records read.
        Assert.Equal(1u, Send(1, Packet(40, 7, 185, 279, 150, 60, 1033, 1, 0)));
    }

    [Fact]
    public void A_detector_that_resets_the_link_is_dialled_again()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 9999);
        listener.Start();
        // Close(0) sends a reset instead of a normal close; the listener is already open for the
        // redial.
        scene.detector.Client.Close(0);
        scene.detector = listener.AcceptTcpClient();
        listener.Stop();
        Assert.Equal(1u, Send(1, Packet(1, 7, 185, 279, 150, 60, 1033, 1, 0)));
    }

    [Fact]
    public void The_video_client_gets_whole_frames_after_a_client_that_reset()
    {
        // This client resets without sending anything, and the next client must still be served.
        new TcpClient("127.0.0.1", 1235).Client.Close(0);
        using TcpClient client = new TcpClient("127.0.0.1", 1235);
        NetworkStream stream = client.GetStream();
        stream.ReadTimeout = 5000;
        stream.WriteByte(1);
        byte[] frame = new byte[1920 * 1080 * 3];
        // 1920 × 1080 × 3 = 6,220,800 bytes, one RGB24 frame. A stream that ends early returns
        // fewer bytes and fails the assert, and a stall longer than five seconds throws.
        Assert.Equal(frame.Length, stream.ReadAtLeast(frame, frame.Length, false));
    }
}
