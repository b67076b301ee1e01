/*
 * Copies Pace into the global Unity time scale every frame.
 */
using UnityEngine;

public class TimeScale : MonoBehaviour {
    
    [Range(0f,10f)]
    public float Pace = 1f;

    void Update() {
        Time.timeScale = Pace;        
    }
}
