using UnityEngine;

namespace PathCreation.Examples {
    // Example of how to spawn a path and PathFollower at runtime.

    // NOTE: Very important to set the Script Execution Order so that Example Path Spawner component runs BEFORE Example Path Follower
    public class PathSpawner : MonoBehaviour {
        public PathCreator pathPrefab;

        public PathFollower followerPrefab;

        public Transform[] spawnPoints;

        /// <summary>
        /// Each spawn point gets its own path copy and follower; pathCreator is set before the
        /// follower's Start runs, so it subscribes.
        /// </summary>
        void Start() {
            foreach (Transform point in spawnPoints) {
                PathCreator path = Instantiate(pathPrefab, point.position, point.rotation);
                PathFollower follower = Instantiate(followerPrefab);
                follower.pathCreator = path;
            }
        }
    }
}
