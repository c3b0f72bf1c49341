// The player: builds in code the scene that the scripts expect, with their inspector values, and
// runs its frames on the engine stand-in (stubs/UnityEngine) for the seconds given, then quits.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

public static class Program
{
    const int camera_num = 4;
    const int class_num = 9;

    /// <summary>
    /// Cameras stand 20 units apart along the road (the x axis), 8 above it on its near side,
    /// looking across it (+z) and pitched 30 degrees down, so the lower half of each frame sees the
    /// road.
    /// </summary>
    static Camera MakeCamera(string name, float x)
    {
        GameObject obj = new GameObject(name);
        obj.transform.position = new Vector3(x, 8.89f, -5.0f);
        obj.transform.rotation = Quaternion.Euler(30.0f, 0.0f, 0.0f);
        return obj.AddComponent<Camera>();
    }

    /// <summary>Tags the object and gives it a box collider of the given size.</summary>
    static GameObject MakeBox(GameObject obj, string tag, Vector3 position, Vector3 size)
    {
        obj.tag = tag;
        obj.transform.position = position;
        obj.AddComponent<BoxCollider>().size = size;
        return obj;
    }

    /// <summary>Builds the road's part of the scene: cameras, road, vehicle prefabs and the two managers.</summary>
    public static Ray_manger BuildRoad()
    {
        Camera[] cameras = new Camera[camera_num];
        for(int ii = 0; ii < camera_num; ii++){
            cameras[ii] = MakeCamera("Camera" + (ii + 1).ToString(), ii * 20.0f);
        }
        // The road's top is the vehicles' ground height, 0.89.
        MakeBox(new GameObject("Road"), "ROAD", new Vector3(30.0f, 0.39f, 6.0f), new Vector3(200.0f, 1.0f, 40.0f));

        GameObject[] prefabs = new GameObject[class_num];
        for(int ii = 0; ii < class_num; ii++){
            prefabs[ii] = MakeBox(Engine.Prefab("Vehicle" + ii.ToString()), "CAR", new Vector3(), new Vector3(4.5f, 1.5f, 1.8f));
            prefabs[ii].AddComponent<cube_move>().Camera_objs = new GameObject[camera_num];
        }

        ObjectManager obj_manager = new GameObject("ObjectManager").AddComponent<ObjectManager>();
        obj_manager.camera_obj = cameras;
        obj_manager.obj_array = prefabs;

        Ray_manger ray_manager = new GameObject("Ray_manger").AddComponent<Ray_manger>();
        ray_manager.camera_list = cameras;
        ray_manager.buffer_size = 1024;
        ray_manager.obj_manager = obj_manager;
        return ray_manager;
    }

    /// <summary>Builds the whole scene: the road's part, the server with its indicators, and TEST5.</summary>
    public static Observer_Server BuildScene()
    {
        // Built after the road's part, so Ray_manger's buffer is there before the server's threads start.
        Ray_manger ray_manager = BuildRoad();
        Observer_Server server = new GameObject("Observer_Server").AddComponent<Observer_Server>();
        server.raymanager = ray_manager;
        server.main_camera = MakeCamera("MainCamera", 30.0f);
        server.main_camera.targetTexture = new RenderTexture(1920, 1080, 24);
        server.updata_signal_object = new GameObject("LinkSignal");
        server.updata_v_signal_object = new GameObject("VideoSignal");
        server.updata_o_signal_object = new GameObject("PacketSignal");

        new GameObject("TEST5").AddComponent<TEST5>();
        return server;
    }

    public static void Main(string[] args)
    {
        float seconds = args.Length > 0 ? float.Parse(args[0]) : 20.0f;
        Observer_Server server = BuildScene();
        ObjectManager obj_manager = server.raymanager.obj_manager;

        Stopwatch clock = Stopwatch.StartNew();
        double last_frame = 0.0;
        double next_print = 1.0;
        while(clock.Elapsed.TotalSeconds < seconds){
            double now = clock.Elapsed.TotalSeconds;
            Engine.Frame((float)(now - last_frame));
            last_frame = now;
            if(now >= next_print){
                next_print += 1.0;
                Console.WriteLine("t " + Time.time.ToString("F1") + "  signals link " + server.updata_signal_object.transform.position.y + " video " + server.updata_v_signal_object.transform.position.y + " packets " + server.updata_o_signal_object.transform.position.y);
                foreach(KeyValuePair<int, GameObject> entry in obj_manager.total_object_dict){
                    cube_move vehicle = entry.Value.GetComponent<cube_move>();
                    Console.WriteLine("  vehicle " + entry.Key + " class " + vehicle.class_ID + " at " + entry.Value.transform.position + " camera " + vehicle.camera_state);
                }
            }
            // About 30 frames a second.
            Thread.Sleep(Math.Max(0, (int)((last_frame + 1.0 / 30.0 - clock.Elapsed.TotalSeconds) * 1000.0)));
        }
        Engine.Quit();
        // Observer_Server's threads block on their sockets, so the process ends here, as a player does on quit.
        Environment.Exit(0);
    }
}
