/*
 * Runs the native filter once at startup. It logs Application.dataPath and fills a 64-float
 * parameter array with 100 to 163. It then calls Kalmaninit at (1, 2) with R 50, P 100 and dt
 * 0.033, calls kalmanfilter 100 times on the fixed point (5.1, 5.2), and logs only the last output
 * pair.
 */
using System.Runtime.InteropServices;
using UnityEngine;

public class TEST5 : MonoBehaviour
{
    // Start is called before the first frame update
    [DllImport("Assets/Plugins/libtestunityccc.so")]
    public static extern void Kalmaninit(float pos_x , float pos_y , float R_gain , float P_gain , float dt, float[] parameter );
    [DllImport("Assets/Plugins/libtestunityccc.so")]
    public static extern void kalmanfilter(float pos_x, float pos_y , float dt, float[] out_pos_x ,float[] out_pos_y , float[] parameter);     
    
    void Start()
    {
        Debug.Log(Application.dataPath);
        float dt = 0.033f;
        float[] data = new float[64];
        for(int i = 0; i< 64; i++)
        {
            data[i] = 100 + i;
        }
        Kalmaninit(1.0f , 2.0f , 50.0f , 100.0f , dt , data);
        
        float[] pos_x_out = new float[1];
        float[] pos_y_out = new float[1];

        for( int i = 0 ; i < 100 ; i++)
        {
            kalmanfilter(5.1f , 5.2f ,dt, pos_x_out , pos_y_out ,data);
        }
        
     
        Debug.Log("PPPPP x : "+ pos_x_out[0].ToString());
        Debug.Log("PPPPP y : "+ pos_y_out[0].ToString());
        
          
    }

    // Update is called once per frame
    void Update()
    {
         
    }
}
