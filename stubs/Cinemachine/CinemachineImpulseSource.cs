// Stand-in for Cinemachine: CinemachineImpulseSource, which sends a camera-shake impulse.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineImpulseSource : MonoBehaviour
    {
        // Cinemachine hands an impulse to listeners on the cameras; there are none here.
        public void GenerateImpulse()
        {
        }
    }
}
