using UnityEngine;

/// <summary>
/// Holds two public viewport coordinates; nothing in this class reads or writes them.
/// </summary>
public class Camera_Ray: MonoBehaviour
{
    
    public float ray_x;
    public float ray_y;
    void Start()
    {
        
    }

    void LateUpdate(){
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
