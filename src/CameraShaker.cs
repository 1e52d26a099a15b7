/*
 * Camera shake component ticked by Boot's FixedUpdate. Shake sets the noise amplitude on Boot's
 * Cinemachine shake camera to 1 and stores the given duration in cameraFalloffTime.
 */
using UnityEngine;

public class CameraShaker : MonoBehaviour
{
    private float cameraFalloffTime = 0.1f;
    
    private Boot _boot;
    
    public void Init(Boot boot)
    {
        _boot = boot;
    }

    public void ManualFixedUpdate(float deltatime)
    {
    }

    public void Shake(float duration)
    {
        _boot.cinemachineShakeCamera.AmplitudeGain = 1f;
        cameraFalloffTime = duration;
    }

    public void Reset()
    {
    }
}
