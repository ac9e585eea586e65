/*
 * Adds or removes a basic multi-channel Perlin noise stage on the required virtual camera, filling
 * it with the gains and noise profile set in the inspector.
 */
using Cinemachine;
using UnityEngine;

[RequireComponent(typeof(CinemachineVirtualCamera))]
public class CinemachineCameraController : MonoBehaviour
{
    [HideInInspector] public CinemachineVirtualCamera cm;

    [Header("Noise Settings:")]
    [SerializeField]
    private NoiseSettings noiseSettings;
    [SerializeField]
    private float amplitudeGain, frequencyGain;
    private CinemachineBasicMultiChannelPerlin noise;

    private void Reset()
    {
        // Reset runs in the editor when the component is added or reset, so cm is filled there; it
        // stays serialized because it is public, though hidden.
        cm = GetComponent<CinemachineVirtualCamera>();
    }

    public void CreateNoiseProfile()
    {
        noise = cm.AddCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
        noise.m_AmplitudeGain = amplitudeGain;
        noise.m_FrequencyGain = frequencyGain;
        noise.m_NoiseProfile = noiseSettings;
    }

    public void DisableNoise()
    {
        cm.DestroyCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
    }
}
