// Stand-in for the Cinemachine package: camera priority, noise gains and impulse sources that record their impulses.
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Cinemachine
{
    public class CinemachineCamera : MonoBehaviour
    {
        public int Priority;
    }

    public class CinemachineBasicMultiChannelPerlin : MonoBehaviour
    {
        public float AmplitudeGain = 1f;
        public float FrequencyGain = 1f;
    }

    public class CinemachineImpulseSource : MonoBehaviour
    {
        public Vector3 DefaultVelocity = Vector3.down;

        /// <summary>Every impulse velocity generated, in order (host readback).</summary>
        public readonly List<Vector3> generatedImpulses = new List<Vector3>();

        public void GenerateImpulse(float force) => GenerateImpulse(DefaultVelocity * force);

        public void GenerateImpulse(Vector3 velocity) => generatedImpulses.Add(velocity);
    }
}
