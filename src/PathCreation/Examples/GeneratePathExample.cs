using UnityEngine;
using PathCreation;

namespace PathCreation.Examples {
    // Example of creating a path at runtime from a set of points.
    [RequireComponent(typeof(PathCreator))]
    public class GeneratePathExample : MonoBehaviour {

        public Transform[] waypoints;
        public bool closedLoop = true;

        void Start() {
            // An empty array leaves the PathCreator's existing path untouched.
            if (waypoints.Length != 0) {
                // Create a new bezier path from the waypoints.
                BezierPath bezierPath = new BezierPath (waypoints, closedLoop, PathSpace.xyz);
                // Assigning bezierPath replaces whatever path the PathCreator held.
                GetComponent<PathCreator> ().bezierPath = bezierPath;
            }
        }
    }
}
