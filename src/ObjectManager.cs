/*
 * Turns per-camera detections into shared vehicle objects. Ray_manger feeds DetectObject with a
 * road-hit position. Each camera's detector id first goes through a qualifying count. It is then
 * either spawned as a new vehicle at an end camera or bound to the nearest existing vehicle of the
 * same class. camera_object_dict maps each camera's detector id to a vehicle, and
 * total_object_dict holds every spawned vehicle under a local id, so both refer to the same
 * GameObjects. Update drops a vehicle whose cube_move life_time is over 3 seconds old, together
 * with every id bound to it.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObjectManager : MonoBehaviour
{
    //list of cameras
    public Camera[] camera_obj;
    //dictionary for making vehicle with camera
    private Dictionary<int,int>[] id_qualified_dict;
    /// <summary>
    /// Number of extra detections an id needs before it is acted on: the first sighting stores 0
    /// and each later one adds 1, so with 5 the sixth detection qualifies.
    /// </summary>
    private int qualify_num = 5;
    public Dictionary<int,GameObject>[] camera_object_dict;
    private Dictionary<int,float>[] object_life_dict;
    /// <summary>
    /// Keyed by local_id; DetectObject searches it for the nearest vehicle and Update sweeps it for
    /// stale ones.
    /// </summary>
    public Dictionary<int, GameObject> total_object_dict;
    //id of making vehicle objects
    private int local_id=0; 
    public GameObject[] obj_array;
    public GameObject car;
    public GameObject truck;
    public float limit_min_z = 0.9f;
    public float limit_max_z = 11.54f;
    public int[] end_camera_idx;

    void Start()
    {        
        int cam_num = camera_obj.Length;
        if(camera_obj.Length != 0){            
            camera_object_dict = new Dictionary<int, GameObject>[cam_num];
            id_qualified_dict = new Dictionary<int, int>[cam_num];
            object_life_dict = new Dictionary<int, float>[cam_num];
            for(int ii=0;ii<cam_num;ii++){
                camera_object_dict[ii] = new Dictionary<int, GameObject>();
                id_qualified_dict[ii] = new Dictionary<int, int>();
                object_life_dict[ii] = new Dictionary<int, float>();
            }                        
            // Index 0 holds the first camera and index 1 the last; only these two may spawn
            // vehicles, and with a single camera both are 0.
            end_camera_idx = new int[2];
            end_camera_idx[0]= 0;
            end_camera_idx[1] = cam_num-1;     
        }
        total_object_dict = new Dictionary<int, GameObject>();
    }

    /// <summary>
    /// Spawns the prefab for ison_info.cls and hands it the detection, or returns null when
    /// obj_array is empty. Classes 0 to 8 pick the same index in obj_array and any other class
    /// falls back to index 0, so obj_array needs nine entries to cover every case.
    /// </summary>
    GameObject CreateObject(ison_t ison_info, Vector3 rot){
        int objclass = ison_info.cls;
        Vector3 targetpos = ison_info.target_position;
        Quaternion targetrot = Quaternion.Euler(rot.x, rot.y, rot.z);

        // Keeps depth within limit_min_z..limit_max_z, e.g. z 15 becomes 11.54 and z 0.2 becomes
        // 0.9.
        targetpos.z = Mathf.Clamp(targetpos.z,limit_min_z,limit_max_z);
        if(obj_array.Length != 0){
            GameObject go = null;
            switch (objclass){
                case 0://null
                    go = Instantiate(obj_array[0], targetpos, targetrot);                    
                    break;
                case 1://car
                    go = Instantiate(obj_array[1], targetpos, targetrot);                    
                    break;
                case 2://bus
                    go = Instantiate(obj_array[2], targetpos, targetrot);                    
                    break;
                case 3://truck
                    go = Instantiate(obj_array[3], targetpos, targetrot);                    
                    break;
                case 4://taxi
                    go = Instantiate(obj_array[4], targetpos, targetrot);                    
                    break;
                case 5 ://motorbike
                    go = Instantiate(obj_array[5], targetpos, targetrot);                    
                    break;
                case 6://SPU
                    go = Instantiate(obj_array[6], targetpos, targetrot);                    
                    break;
                case 7://Personal
                    go = Instantiate(obj_array[7], targetpos, targetrot);                    
                    break;
                case 8://TRAIN
                    go = Instantiate(obj_array[8], targetpos, targetrot);                    
                    break;
                default:
                    go = Instantiate(obj_array[0], targetpos, targetrot);                    
                    break;
            }
            // Init sizes the per-camera arrays that UpdateDetectionInfomation writes into, so it
            // has to come first; this runs right after Instantiate, before the object's own Start.
            go.GetComponent<cube_move>().Init(camera_obj.Length);
            go.GetComponent<cube_move>().life_time = Time.time;
            go.GetComponent<cube_move>().UpdateDetectionInfomation(ison_info);
            go.GetComponent<cube_move>().camera_state = ison_info.camera;
            // class_ID is the value the nearest-vehicle match in DetectObject compares against.
            go.GetComponent<cube_move>().class_ID = ison_info.cls;
        
            return go;
        }
        return null;
    }

    /// <summary>
    /// is_find comes from Ray_manger: it is true when the ray also hit a CAR collider or fell in
    /// the forced half of an end camera's view, and it chooses between binding to an existing
    /// vehicle and spawning one.
    /// </summary>
    public void DetectObject(ison_t ison_info, bool is_find){
        int objid = ison_info.id;
        int camera = ison_info.camera; 
        int cls = ison_info.cls;
        Vector3 targetpos = ison_info.target_position;

        // Detections from camera numbers outside the dictionary array are dropped.
        if(camera < 0 || camera >= camera_object_dict.Length){
            return;
        }

        // An id that is already bound refreshes its vehicle: the new detection, this camera's flag
        // read by cube_move.Update, and life_time, which keeps Update from removing it.
        if(camera_object_dict[camera].ContainsKey(objid)){//이전부터 탐지가 계속되던 것에 대한 정보 업데이트
            camera_object_dict[camera][objid].GetComponent<cube_move>().UpdateDetectionInfomation(ison_info);
            camera_object_dict[camera][objid].GetComponent<cube_move>().CameraUpdate[camera] = true;            
            camera_object_dict[camera][objid].GetComponent<cube_move>().life_time = Time.time;
            object_life_dict[camera][objid] = Time.time;
        }
        else if(id_qualified_dict[camera].ContainsKey(objid)){//검출 테이블에 넣어두고 몇 번 다시 검출이 되는 지 확인            
            id_qualified_dict[camera][objid]+=1;
            // Once qualified, the id leaves the counting table; if no vehicle is created or
            // matched below, it is in neither table and the next detection starts counting again
            // from 0.
            if(id_qualified_dict[camera][objid] >= qualify_num){
                id_qualified_dict[camera].Remove(objid);
                if((end_camera_idx[0] == camera || end_camera_idx[1] == camera)){//잘 검증된 차량이 끝 카메라에서 잡으면 차량을 만들어 버림
                    if(is_find){
                        GameObject nearObj = null; 
                        float minDist = 10000.0f;
                        int find_total_key=-1;
                        int find_class_ID = -1;
                        // Finds the vehicle nearest the ray's road point. Vehicles 10000 units or
                        // more away are never picked, and an empty dictionary leaves
                        // find_total_key at -1.
                        foreach (KeyValuePair<int, GameObject> entry in total_object_dict)
                        {
                            float distance = (targetpos - entry.Value.transform.position).magnitude;
                            if(distance < minDist){
                                minDist = distance;
                                nearObj = entry.Value;
                                find_total_key = entry.Key;
                                find_class_ID = nearObj.GetComponent<cube_move>().class_ID;                                
                            }
                        }                                                
                        // Binds only if the single nearest vehicle has the same class; a nearer
                        // vehicle of another class blocks the match even when a farther one would
                        // fit.
                        if(find_total_key != -1 && cls == find_class_ID){
                            camera_object_dict[camera].Add(objid, nearObj);
                            return;
                        }
                    }
                    else{
                        GameObject new_object = null;
                        // Vehicles spawned at the first camera face +90 degrees about y and those
                        // at the last camera face -90; with one camera this first branch wins.
                        if(end_camera_idx[0] == camera){
                            new_object = CreateObject(ison_info, new Vector3(0f,90f,0f));                            
                        }
                        else if(end_camera_idx[1] == camera){
                            new_object = CreateObject(ison_info, new Vector3(0f, -90f, 0f));                            
                        }
                        // local_id only grows, so keys in total_object_dict are never reused.
                        total_object_dict.Add(local_id, new_object);
                        local_id+=1;
                        camera_object_dict[camera].Add(objid, new_object);
                        return;
                    }
                }
                else{//새로운 카메라로 넘어갈 땐 최소거리로 잡힌 차량으로 판단, 새롭게 등록하지 않음
                    // A middle camera never spawns; it binds to the nearest same-class vehicle
                    // with the same search as above.
                    GameObject nearObj = null; 
                    float minDist = 10000.0f;
                    int find_total_key=-1;
                    int find_class_ID = -1;
                    foreach (KeyValuePair<int, GameObject> entry in total_object_dict)
                    {
                        float distance = (targetpos - entry.Value.transform.position).magnitude;
                        if(distance < minDist){
                            minDist = distance;
                            nearObj = entry.Value;
                            find_total_key = entry.Key;
                            find_class_ID = nearObj.GetComponent<cube_move>().class_ID;
                        }
                    }                                                
                    if(find_total_key != -1 && cls == find_class_ID){
                        camera_object_dict[camera].Add(objid, nearObj);
                        return;
                    }
                }        
            }
        }
        else{
            // First sighting: the count starts at 0.
            id_qualified_dict[camera].Add(objid, 0);//인식은 했지만 차량인지 확인을 못한 상태
        }
    }
    
    void Update()
    {
        foreach (KeyValuePair<int, GameObject> entry in total_object_dict)
        {
            float curr_time = Time.time;
            // A vehicle whose life_time DetectObject has not refreshed for more than 3 seconds is
            // removed.
            if(curr_time - entry.Value.GetComponent<cube_move>().life_time > 3){                                                
                for(int ii=0;ii<camera_object_dict.Length;ii++){
                    // A copy is enumerated, so every detector id mapped to this vehicle is removed.
                    foreach (KeyValuePair<int, GameObject> entry2 in new List<KeyValuePair<int, GameObject>>(camera_object_dict[ii]))
                    {
                        if(entry.Value == entry2.Value){
                            camera_object_dict[ii].Remove(entry2.Key);
                        }
                    }
                }
                // Changing total_object_dict ends this enumeration, so the method returns at once
                // and removes at most one vehicle per frame.
                total_object_dict.Remove(entry.Key);
                // Destruction is delayed 0.1 s, while the dictionaries drop the object
                // immediately.
                Destroy(entry.Value,0.1f);
                return;
            }            
        }
    }
}
