using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Projection, spawn, hand-over, expiry and motion, on the player's road: camera N stands at x 20*N,
/// and on the row posy 279 a box lands on the road at z 5, with x = camera x + (posx - 400) / 30.7.
/// </summary>
public class VehicleTests
{
    readonly Ray_manger rays;
    readonly ObjectManager objects;
    int time = 1000;

    public VehicleTests()
    {
        Engine.Clear();
        rays = Program.BuildRoad();
        objects = rays.obj_manager;
        Engine.Frame(0.033f);
    }

    /// <summary>Puts a box in the ring buffer, as the network thread does, and plays a frame.</summary>
    void Detect(int id, int posx, int camera, int cls = 1, int posy = 279, int posw = 150, int posh = 60, int times = 1)
    {
        for(int ii = 0; ii < times; ii++){
            time += 33;
            rays.queue_buffer[rays.queue_head % rays.buffer_size] = new ison_t { id = id, posx = posx, posy = posy, posw = posw, posh = posh, time = time, cls = cls, camera = camera };
            rays.queue_head += 1;
            Engine.Frame(0.033f);
        }
    }

    GameObject Spawned()
    {
        return objects.total_object_dict.Values.Single();
    }

    [Fact]
    public void Projection_puts_a_box_on_the_road()
    {
        Detect(7, 185, 0, times: 6);
        Vector3 at = Spawned().transform.position;
        Assert.Equal(-7.0f, at.x, 1);
        Assert.Equal(0.89f, at.y, 2);
        Assert.Equal(5.0f, at.z, 1);
    }

    [Theory]
    [InlineData(0, 185, 1.0f)]
    [InlineData(3, 615, -1.0f)]
    public void Sixth_detection_at_an_end_camera_spawns_its_class_facing_inward(int camera, int posx, float heading)
    {
        // posy 150 lands beyond the road band, at about z 17.
        Detect(4, posx, camera, cls: 4, posy: 150, times: 5);
        Assert.Empty(objects.total_object_dict);
        Detect(4, posx, camera, cls: 4, posy: 150);
        GameObject vehicle = Spawned();
        Assert.Equal("Vehicle4(Clone)", vehicle.name);
        Assert.Equal(4, vehicle.GetComponent<cube_move>().class_ID);
        Assert.Equal(11.54f, vehicle.transform.position.z, 3);
        Assert.Equal(heading, vehicle.transform.forward.x, 3);
    }

    [Theory]
    [InlineData(185, 9, 60, 0)]
    [InlineData(185, 150, 9, 0)]
    [InlineData(185, 150, 60, 4)]
    [InlineData(185, 150, 60, -1)]
    [InlineData(600, 150, 60, 0)]
    [InlineData(200, 150, 60, 3)]
    public void Small_boxes_unknown_cameras_and_the_outer_halves_never_spawn(int posx, int posw, int posh, int camera)
    {
        Detect(7, posx, camera, posw: posw, posh: posh, times: 8);
        Assert.Empty(objects.total_object_dict);
    }

    [Theory]
    [InlineData(1, true)]
    [InlineData(2, false)]
    public void Hand_over_joins_the_nearest_vehicle_of_the_same_class(int cls, bool joins)
    {
        Detect(7, 185, 0, times: 6);
        GameObject vehicle = Spawned();
        cube_move move = vehicle.GetComponent<cube_move>();
        Detect(12, 12, 1, cls: cls, times: 6);
        Assert.Equal(joins, objects.camera_object_dict[1].TryGetValue(12, out GameObject joined) && joined == vehicle);
        Assert.Single(objects.total_object_dict);
        if(!joins) return;

        float before = vehicle.transform.position.x;
        Detect(12, 100, 1, cls: cls, times: 10);
        Assert.Equal(1, move.camera_state);
        Assert.True(vehicle.transform.position.x > before + 1.0f);
        // Heading +x, the vehicle does not go back to a camera behind it.
        Detect(7, 185, 0);
        Assert.Equal(1, move.camera_state);
    }

    [Fact]
    public void A_vehicle_expires_three_seconds_after_its_last_detection()
    {
        Detect(7, 185, 0, times: 6);
        GameObject vehicle = Spawned();
        // A second id on the same camera joins it; its Start, a frame after the spawn, takes the
        // time again.
        Detect(8, 185, 0, times: 6);
        Assert.Equal(vehicle, objects.camera_object_dict[0][8]);
        Engine.Frame(1.0f);
        Engine.Frame(1.7f);
        Assert.Single(objects.total_object_dict);
        Engine.Frame(0.2f);
        Assert.Empty(objects.total_object_dict);
        Assert.Empty(objects.camera_object_dict[0]);
        Engine.Frame(0.2f);
        Assert.False(vehicle);
    }

    [Fact]
    public void A_vehicle_moves_toward_its_detection_no_faster_than_the_cap()
    {
        Detect(7, 185, 0, times: 6);
        Transform vehicle = Spawned().transform;
        // The next detection is 12 units on, 33 ms later.
        Detect(7, 790, 0);
        float start = vehicle.position.x;
        for(int ii = 0; ii < 30; ii++){
            Engine.Frame(1.0f / 30.0f);
        }
        Assert.InRange(vehicle.position.x - start, 1.0f, 27.75f);
        Assert.Equal(5.0f, vehicle.position.z, 1);
        // A detection with the time of the one before keeps the default step.
        time -= 33;
        Detect(7, 700, 0);
        Assert.InRange(vehicle.position.x, start, start + 27.75f);
    }
}
