/*
 * Moves one spawned vehicle toward the positions its cameras report. ObjectManager calls Init with
 * the camera count, feeds detections through UpdateDetectionInfomation and sets the CameraUpdate
 * flags. Each frame, Update picks one flagged camera according to heading and derives a velocity
 * toward that camera's latest point from the detection time step. It moves by that velocity,
 * passes x and z through ZENVIZA_Kalman, and turns smoothly toward the motion. LPF is a small
 * exponential smoother.
 */
using UnityEngine;
public class LPF
{
    public bool is_first = true;
    public float gain;
    private Vector3 previous_value;
    public void Init(){
        is_first = true;
        previous_value = new Vector3(0.0f,0.0f,0.0f);
    }

    /// <summary>
    /// Blends the new value in by gain, and the first call seeds the history so it returns value
    /// unchanged. With gain 0.2 and values 10 then 20, it returns 10, then 0.2*20 + 0.8*10 = 12.
    /// </summary>
    public Vector3 filter(Vector3 value, float gain)
    {
        if(is_first){
            is_first = false;
            previous_value = value;
        }
        previous_value = value*gain + (1.0f - gain) * previous_value;
        return previous_value;
    }
}

public class cube_move : MonoBehaviour
{
    public int class_ID;
    public GameObject[] Camera_objs;
    private ison_t[] detection_info;
    private ison_t[] pre_detection_info;
    private int[] updata_count;
    private Vector3 TargetVelocity = default(Vector3);
    private Vector3 diff_point = default(Vector3);
    public bool[] CameraUpdate;
    public Vector3 target_pos = default(Vector3);
    public Vector3 previous_pos = default(Vector3);
    Vector3 target_vel = default(Vector3);
    public float rotation_response_speed = 6.0f;
    public float translate_response_speed = 1.0f;

    public float life_time = 0.0f;

    public float ground_height = 0.89f;

    public Vector3[] target_pos_array;
    public Vector3 previous_target_pos = default(Vector3);
    public LPF[] lpf;
    public int camera_state = 0;
    public Vector3 obj_forward = default(Vector3);
    public int pre_camera_state = 0;

//kalman filter data
    private Quaternion target_ratation;
    ZENVIZA_Kalman kalman;

    /// <summary>
    /// info.camera must be below the count given to Init; the previous detection is kept so Update
    /// can measure the time step.
    /// </summary>
    public void UpdateDetectionInfomation(ison_t info){
        int camera = info.camera;
        pre_detection_info[camera] = detection_info[camera];
        detection_info[camera] = info;
        updata_count[camera]++;
    }

    public void Init(int camera_num){
        detection_info = new ison_t[camera_num];
        pre_detection_info = new ison_t[camera_num];
        lpf = new LPF[camera_num];
        CameraUpdate = new bool[camera_num];
        updata_count = new int[camera_num];
        for(int i = 0;i<camera_num;i++){
            lpf[i] = new LPF();
            detection_info[i] = default(ison_t);
            pre_detection_info[i] = default(ison_t);
            lpf[i].Init();
            updata_count[i] = 0;
        }
    }

    void Start()
    {        
        for(int ii = 0;ii<Camera_objs.Length;ii++){           
            // Camera_objs is sized in the inspector and filled by scene name: Camera1, Camera2 and
            // so on.
            Camera_objs[ii] = GameObject.Find("Camera"+(ii+1).ToString());
        }        
        target_pos = transform.position;
        previous_pos = transform.position;
        life_time = Time.time;
        previous_target_pos = transform.position; 
        target_pos_array = new Vector3[5];
        obj_forward = new Vector3(0.0f,0.0f,0.0f); 
        target_ratation = transform.rotation;
        
        kalman = new ZENVIZA_Kalman();

        // The filter starts at the spawn point's x and z, with R 10, P 15 and a 0.033 s step.
        kalman.Init(previous_target_pos.x , previous_target_pos.z , 10.0f , 15.0f , 0.033f);

    }


    void Update()
    {
        float minDist = 10000.0f;
        bool bUpdate = false;
        for(int jj = 0;jj<Camera_objs.Length;jj++)
        {
            float distance = (transform.position - Camera_objs[jj].transform.position).magnitude;
            if (distance < minDist){
                minDist = distance;
            }            
        }

        // Heading decides which flagged camera wins. Facing +x, camera_state only moves to an
        // equal or higher index; facing -x, only to an equal or lower one. E.g. with state 2,
        // flags on 1 and 3 and forward.x > 0, camera 3 is taken. Every flag is cleared either way.
        for(int qq = 0;qq<CameraUpdate.Length;qq++)
        {
            if(CameraUpdate[qq]){
                CameraUpdate[qq] = false;
                obj_forward = transform.forward;
                if(obj_forward.x >= 0){
                    if(camera_state <= qq){                    
                        camera_state = qq;
                        bUpdate = true;
                    }
                }
                else if(obj_forward.x < 0){
                    if(camera_state >= qq){                    
                        camera_state = qq;
                        bUpdate = true;
                    }
                }
            }
        }

        if(bUpdate){
            Vector3 targetPos = detection_info[camera_state].target_position;
            Vector3 curPos = transform.position;
            float sec = 0.033f;
            if(updata_count[camera_state] >= 2 && detection_info[camera_state].time != pre_detection_info[camera_state].time){
                // Detection timestamps are in ms. The default step stands until the camera has a
                // detection before this one, and when both carry the same time.
                sec = (detection_info[camera_state].time - pre_detection_info[camera_state].time)/ 1000.0f;
            }
            targetPos.y = ground_height;
            curPos.y = ground_height;
            // This velocity reaches the detection in one step: an offset of 2 over 0.066 s is
            // about 30.3 units/s, which the clamp below cuts to 27.75.
            TargetVelocity = (targetPos - curPos) / sec;
            diff_point = (targetPos - curPos);
            // Offsets of 1.5 units or less leave the heading unchanged.
            if(Mathf.Abs(diff_point.magnitude) > 1.5f){
                target_ratation = Quaternion.LookRotation(diff_point.normalized);
           }

        }
        // Turns a fraction Time.deltaTime * 6 of the way toward the target each frame.
        transform.rotation = Quaternion.Slerp(transform.rotation, target_ratation, Time.deltaTime * rotation_response_speed);
        float dist = TargetVelocity.magnitude;
        Vector3 dir = TargetVelocity.normalized;

        // A magnitude is never negative, so only the 27.75 upper bound has effect.
        dist = Mathf.Clamp(dist, -27.75f, 27.75f);
        
        Vector3 targetvel = dir * dist;
        Vector3 pp = transform.position + targetvel * Time.deltaTime;
        pp.y = ground_height;

 //ZENVIZA_Kalman
        Vector2 kalman_filtered = kalman.Filter(pp.x , pp.z , Time.deltaTime);

        pp.x = kalman_filtered.x;
        pp.z = kalman_filtered.y;

        // The Kalman output replaces x and z, while y stays at ground_height.
        transform.position = pp;

        // Halves the z velocity each frame and keeps x, so between detections motion along z fades
        // out.
        TargetVelocity.z = TargetVelocity.z + (-TargetVelocity.z*0.5f);

        // diff_point keeps the last detection's offset, so while that offset exceeds 1.5 the
        // heading follows the damped velocity every frame.
        if(Mathf.Abs(diff_point.magnitude) > 1.5f){
            target_ratation = Quaternion.LookRotation(TargetVelocity.normalized);
        }
        previous_pos = transform.position;
        pre_camera_state = camera_state;
    }

}
