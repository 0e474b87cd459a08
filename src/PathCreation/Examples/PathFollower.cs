using UnityEngine;

namespace PathCreation.Examples {
    // Example of how to create a simple object that moves along a path.
    public class PathFollower : MonoBehaviour {

        public PathCreator pathCreator;
        public EndOfPathInstruction endOfPathInstruction;
        public float speed = 5;
        /// <summary>
        /// Keeps growing past the path length; endOfPathInstruction decides whether to loop,
        /// reverse or stop.
        /// </summary>
        float distanceTravelled;

        void Start() {
            // Only a pathCreator set before Start is subscribed; one assigned later gets no change
            // notices.
            if (pathCreator != null) {
                // Subscribed to the pathUpdated event so that we're notified if the path changes during the game
                pathCreator.pathUpdated += OnPathChanged;
            }
        }

        void Update() {
            if (pathCreator != null) {
                // speed is in world units per second.
                distanceTravelled += speed * Time.deltaTime;
                transform.position = pathCreator.path.GetPointAtDistance(distanceTravelled, endOfPathInstruction);
                transform.rotation = pathCreator.path.GetRotationAtDistance(distanceTravelled, endOfPathInstruction);
            }
        }

        void OnDestroy() {
            if (pathCreator != null) {
                pathCreator.pathUpdated -= OnPathChanged;
            }
        }

        // If the path changes during the game, update the distance travelled so that the follower's position on the new path
        // is as close as possible to its position on the old path
        void OnPathChanged() {
            distanceTravelled = pathCreator.path.GetClosestDistanceAlongPath(transform.position);
        }
    }
}
