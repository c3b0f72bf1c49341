using System;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// The engine stand-in keeps one scene per process, and Observer_Server holds fixed ports.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class FilterTests
{
    [Fact]
    public void LPF_returns_its_first_value_then_blends_by_the_gain()
    {
        LPF lpf = new LPF();
        lpf.Init();
        Assert.Equal(10.0f, lpf.filter(new Vector3(10.0f, 0.0f, 0.0f), 0.25f).x);
        // With gain 0.25 the second output is 0.25 × 2 + 0.75 × 10 = 8, so the new sample gets the
        // gain and the previous output gets the rest; the check uses four decimal places.
        Assert.Equal(0.25f * 2.0f + 0.75f * 10.0f, lpf.filter(new Vector3(2.0f, 0.0f, 0.0f), 0.25f).x, 4);
    }

    [Fact]
    public void Kalman_reaches_a_fixed_point_and_follows_a_moving_one()
    {
        ZENVIZA_Kalman still = new ZENVIZA_Kalman();
        ZENVIZA_Kalman moving = new ZENVIZA_Kalman();
        still.Init(0.0f, 0.0f, 10.0f, 15.0f, 0.033f);
        moving.Init(0.0f, 0.0f, 10.0f, 15.0f, 0.033f);
        Vector2 at = new Vector2();
        // Each step moves the target 0.33 at 0.033 seconds a step. The errors at steps 10, 50 and
        // 199 must shrink, ending under 0.05, and all of them are put in the failure message.
        float[] error = new float[200];
        for(int ii = 0; ii < 200; ii++){
            at = still.Filter(3.0f, -2.0f, 0.033f);
            // 10 units a second along x.
            error[ii] = Math.Abs(moving.Filter((ii + 1) * 0.33f, 1.0f, 0.033f).x - (ii + 1) * 0.33f);
        }
        Assert.Equal(3.0f, at.x, 2);
        Assert.Equal(-2.0f, at.y, 2);
        Assert.True(error[199] < error[50] && error[50] < error[10] && error[199] < 0.05f, string.Join(" ", error));
    }

    [Fact]
    public void TEST5_logs_the_filtered_point()
    {
        // Empties the one scene of the process so that the frame below runs only TEST5.
        Engine.Clear();
        new GameObject("TEST5").AddComponent<TEST5>();
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try{
            Engine.Frame(0.033f);
        }
        finally{
            Console.SetOut(console);
        }
        Assert.Equal(5.1f, float.Parse(Regex.Match(log.ToString(), @"PPPPP x : (\S+)").Groups[1].Value), 2);
        Assert.Equal(5.2f, float.Parse(Regex.Match(log.ToString(), @"PPPPP y : (\S+)").Groups[1].Value), 2);
    }
}
