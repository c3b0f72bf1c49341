/*
 * Wraps the native Kalmaninit and kalmanfilter functions for one tracked point. Each instance owns
 * a 64-float array that Init and every Filter call pass to the native side. Filter gets its result
 * through two one-element output arrays and returns them as x and y.
 */
using System.Runtime.InteropServices;
using UnityEngine;

public class ZENVIZA_Kalman
{

    private const string plugin_path = "ISON_3D_PRO_Data/Plugins/libtestunityccc.so";
    private float[] data = new float[64];

    [DllImport(plugin_path)]
    private static extern void Kalmaninit(float pos_x, float pos_y, float R_gain, float P_gain, float dt, float[] parameter);
    [DllImport(plugin_path)]
    private static extern void kalmanfilter(float pos_x, float pos_y, float dt, float[] out_pos_x, float[] out_pos_y, float[] parameter);


    public void Init(float pos_x, float pos_y, float R_gain, float P_gain, float dt)
    {

        Kalmaninit(pos_x, pos_y, R_gain, P_gain, dt, data);
    }

    public Vector2 Filter(float x, float y, float dt)
    {
        Vector2 ret = new Vector2();

        float[] pos_x_out = new float[1];
        float[] pos_y_out = new float[1];

        kalmanfilter(x, y, dt, pos_x_out, pos_y_out, data);

        ret.x = pos_x_out[0];
        ret.y = pos_y_out[0];

        return ret;
    }
}
