// Stand-in for Cinemachine: CinemachineImpulseSource, which sends a camera-shake impulse; each one sent is counted.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineImpulseSource : MonoBehaviour
    {
        // Cinemachine hands an impulse to listeners on the cameras; there are none here, so the
        // impulse's only trace is this count, for the tests to read.
        public int ImpulseCount { get; private set; }

        public void GenerateImpulse()
        {
            ImpulseCount++;
        }
    }
}
