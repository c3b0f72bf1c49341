/*
 * Drains the detection ring buffer that Observer_Server's network thread fills and turns each 2D
 * box into a world position. The entry's camera casts a ray through a bottom-adjusted point of the
 * box, and the nearest ROAD hit becomes target_position. The entry then goes to
 * ObjectManager.DetectObject, with is_find set by whether a CAR was hit too. The writer advances
 * queue_head and Update here advances queue_tail; both are free-running counters indexed modulo
 * buffer_size.
 */
using UnityEngine;

public class Ray_manger : MonoBehaviour
{
    public GameObject ray_obj1;
    public GameObject ray_obj2;
    public GameObject ray_obj3;
    public GameObject ray_obj4;
    public GameObject car;
    public Camera[] camera_list;
    public float MAX_RAY_DIST = 500.0f;
    public uint queue_head = 0;
    public uint queue_tail = 0;
    /// <summary>
    /// Must be set before Start, because it sizes queue_buffer; it must also be nonzero, since
    /// every index is taken modulo it.
    /// </summary>
    public uint buffer_size;
    public ison_t[] queue_buffer;


    public ObjectManager obj_manager;

    // Start is called before the first frame update
    void Start()
    {
        queue_buffer = new ison_t[buffer_size];
    }

    void LateUpdate(){
    }
    // Update is called once per frame
    void Update()
    {
        // Head is read once, so entries written during this loop wait for the next frame;
        // queue_tail jumps to it at the end.
        uint temp_tail = queue_tail;
        uint temp_head = queue_head;
        for(uint ii=temp_tail;ii<temp_head;ii++){
            uint idx = ii % buffer_size;
            ison_t info = queue_buffer[idx];
            int camera = info.camera;
            if(camera < 0 || camera >= camera_list.Length){
                continue;
            }
            Camera cam = camera_list[camera];
            if(cam != null){
                float pitch = cam.transform.rotation.eulerAngles.x;
                float ray_x = 0.0f;
                float ray_y = 0.0f;
                // Box coordinates are pixels on an 800 by 448 frame.
                uint width = 800;
                uint height = 448;
                float x = info.posx;
                float y = info.posy;
                // posh/2 is integer division, e.g. posh 101 gives 50.
                float bot = y + info.posh/2;
                // Moves from the box bottom toward its centre by cos(pitch): y 200, posh 100 and
                // pitch 60 give bot 250 and adjY 225, so ray_y = (448-225)/448 ≈ 0.498. Pixel y
                // grows downward while viewport y grows upward, hence the flip.
                float adjY = bot + (y - bot) * Mathf.Cos(pitch * Mathf.Deg2Rad); 
                ray_x = x / width;
                ray_y = (height - adjY) / height;
                
                // Boxes under 10 pixels wide or high are skipped.
                if(!(info.posh < 10 || info.posw < 10)){
                    Vector3 tp = new Vector3(0f,0f,0f);
                    bool hit_road = false;
                    bool hit_car = false;
                    float road_distance = float.MaxValue;
                    Ray ray = cam.ViewportPointToRay(new Vector3(ray_x, ray_y, 0.0f));
                    RaycastHit[] hits = Physics.RaycastAll(ray);                
                    foreach(var hit in hits){
                        // If several ROAD colliders are hit, the nearest one wins; RaycastAll
                        // order is not by distance.
                        if(hit.collider.tag == "ROAD" && hit.distance < road_distance){
                            road_distance = hit.distance;
                            tp = hit.point;
                            Debug.DrawLine(ray.origin, hit.point, UnityEngine.Color.green);
                            hit_road = true;
                        }
                        if(hit.collider.tag == "CAR"){
                            Debug.DrawLine(ray.origin, hit.point, UnityEngine.Color.red);
                            hit_car = true;
                        }
                    }
                    // In the first camera's right half and the last camera's left half, is_find is
                    // forced true whatever the ray hit.
                    if(camera == 0){
                        if(ray_x > 0.5f){//ray를 후방에 주자 및 reflexion
                            hit_car = true;
                        }
                    }
                    else if(camera == camera_list.Length - 1){
                        if(ray_x < 0.5f){//ray를 후방에 주자 및 reflexion
                            hit_car = true;                            
                        }
                    }
                    if(obj_manager){
                        // Without a road hit the detection is dropped.
                        if(hit_road){                        
                            info.target_position = tp;                                                
                            if(hit_car){
                                obj_manager.DetectObject(info,true);
                            }
                            else{
                                obj_manager.DetectObject(info,false);
                            }
                        }
                    }
                }
            }                      
        }
        
        queue_tail = temp_head;
    }
}
