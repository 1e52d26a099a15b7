/*
 * Drives camera shake in two ways: one-shot Cinemachine impulses, and a sustained shake made by
 * tweening the gains of a Perlin noise component with DOTween. Init must run first, because it
 * supplies the noise component and records its starting gains. Sustained targets are offsets from
 * those recorded gains, and stops return to them. Start, stop and weight calls each kill the
 * running tweens before starting new ones, so at most one pair drives the gains and each new call
 * blends from wherever the last one left off.
 */
using DG.Tweening;
using Unity.Cinemachine;
using UnityEngine;

public class CameraShakeManager : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private CinemachineImpulseSource impulseSource;
    [SerializeField] private CinemachineCamera cinemachineCamera;

    [Header("Base Noise")]
    [SerializeField] private float baseAmplitude;
    [SerializeField] private float baseFrequency;

    [Header("Default Sustained Shake")]
    [SerializeField] private float sustainedAmplitude = 0.25f;
    [SerializeField] private float sustainedFrequency = 2.4f;
    [SerializeField] private float blendInTime = 0.12f;
    [SerializeField] private float blendOutTime = 0.18f;

    private CinemachineBasicMultiChannelPerlin noise;
    private Tween amplitudeTween;
    private Tween frequencyTween;
    /// <summary>
    /// Set by start and cleared by stop; SetSustainedShakeWeight leaves it unchanged.
    /// </summary>
    private bool sustainedActive;
    

    public void Init(Boot boot, Player player)
    {
        noise = boot.cinemachineShakeCamera;
        // With no noise component the base gains keep their serialized values, and every sustained
        // call returns early.
        if (noise != null)
        {
            baseAmplitude = noise.AmplitudeGain;
            baseFrequency = noise.FrequencyGain;
        }
    }

    private void OnDestroy()
    {
        // Kill(false) stops the tweens without snapping them to their end values, so their setters
        // no longer touch the noise component after destroy.
        amplitudeTween?.Kill(false);
        frequencyTween?.Kill(false);
    }

    public void PlayImpulse(float force)
    {
        // Impulses don't depend on Init; they need only the impulse source reference.
        if (impulseSource == null) return;
        impulseSource.GenerateImpulse(force);
    }

    public void PlayImpulse(Vector3 direction, float force)
    {
        if (impulseSource == null) return;
        // The direction is normalized so that only force sets the strength. For example, direction
        // (0, 3, 4) with force 2 becomes (0, 1.2, 1.6).
        impulseSource.GenerateImpulse(direction.normalized * force);
    }

    /// <summary>
    /// Starts a continuous Cinemachine Noise Profile shake with smooth blend-in.
    /// </summary>
    public void StartSustainedShake()
    {
        StartSustainedShake(sustainedAmplitude, sustainedFrequency, blendInTime);
    }

    public void StartSustainedShake(float amplitude, float frequency, float blendTime = 0.15f)
    {
        if (noise == null)
        {
            Debug.Log("No Noise");
            return;
        }
        
        Debug.Log("StartSustainedShake");

        sustainedActive = true;
        // Killing without completing leaves the gains at their current mid-blend values. The
        // getters below read those values, so a restart blends smoothly instead of jumping.
        amplitudeTween?.Kill(false);
        frequencyTween?.Kill(false);

        // Targets are offsets from the base. For example, base amplitude 0.5 plus 0.22 tweens to
        // 0.72 over blendTime seconds.
        amplitudeTween = DOTween.To(() => noise.AmplitudeGain, x => noise.AmplitudeGain = x, baseAmplitude + amplitude, blendTime);
        frequencyTween = DOTween.To(() => noise.FrequencyGain, x => noise.FrequencyGain = x, baseFrequency + frequency, blendTime);
    }

    /// <summary>
    /// Stops the sustained shake with smooth blend-out back to base values.
    /// </summary>
    public void StopSustainedShake()
    {
        StopSustainedShake(blendOutTime);
    }

    public void StopSustainedShake(float blendTime)
    {
        if (noise == null)
        {
            Debug.Log("No Noise");
            return;
        }
        

        sustainedActive = false;
        amplitudeTween?.Kill(false);
        frequencyTween?.Kill(false);

        // Blends back to the recorded base gains rather than to zero.
        amplitudeTween = DOTween.To(() => noise.AmplitudeGain, x => noise.AmplitudeGain = x, baseAmplitude, blendTime);
        frequencyTween = DOTween.To(() => noise.FrequencyGain, x => noise.FrequencyGain = x, baseFrequency, blendTime);
    }

    /// <summary>
    /// Externally drives the shake intensity. Set weight 0-1 where 0 = base, 1 = full sustained shake.
    /// </summary>
    public void SetSustainedShakeWeight(float weight)
    {
        if (noise == null) return;

        // Out-of-range weights are clamped, so 1.5 acts as 1 and -0.2 acts as 0.
        weight = Mathf.Clamp01(weight);

        // Uses the serialized default offsets, not values passed to StartSustainedShake. For
        // example, base 0, sustainedAmplitude 0.25 and weight 0.5 give 0.125, and frequency 2.4 ×
        // 0.5 adds 1.2.
        float targetAmplitude = baseAmplitude + sustainedAmplitude * weight;
        float targetFrequency = baseFrequency + sustainedFrequency * weight;

        amplitudeTween?.Kill(false);
        frequencyTween?.Kill(false);

        // A short fixed blend of 0.1 s smooths weight updates made every frame.
        amplitudeTween = DOTween.To(() => noise.AmplitudeGain, x => noise.AmplitudeGain = x, targetAmplitude, 0.1f);
        frequencyTween = DOTween.To(() => noise.FrequencyGain, x => noise.FrequencyGain = x, targetFrequency, 0.1f);
    }

    public bool IsSustainedActive() => sustainedActive;

    public void StartSawShake()
    {
        StartSustainedShake(0.22f, 2.4f, 0.12f);
    }

    public void StopSawShake()
    {
        StopSustainedShake(0.18f);
    }
}
