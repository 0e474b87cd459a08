/*
 * Fills the holder with prefab copies spaced evenly along the path creator's vertex path,
 * rebuilding them whenever the inherited update hook calls PathUpdated; each rebuild first deletes
 * every existing child of the holder.
 */
using UnityEngine;

namespace PathCreation.Examples {
    // Example script which places an arbitrary object along a path.
    [ExecuteInEditMode]
    public class PathPlacer : PathSceneTool {

        public GameObject prefab;
        public GameObject holder;
        public float spacing = 3;

        const float minSpacing = .1f;

        void Generate () {
            if (pathCreator != null && prefab != null && holder != null) {
                DestroyObjects ();

                VertexPath path = pathCreator.path;

                // Clamping to minSpacing keeps the loop below finite, and the clamped value is
                // written back into the field.
                spacing = Mathf.Max (minSpacing, spacing);
                float dst = 0;

                // Copies go at 0, spacing, 2×spacing and so on, strictly below the length: for
                // example, length 10 and spacing 3 give copies at 0, 3, 6 and 9.
                while (dst < path.length) {
                    Vector3 point = path.GetPointAtDistance (dst);
                    Quaternion rot = path.GetRotationAtDistance (dst);
                    Instantiate (prefab, point, rot, holder.transform);
                    dst += spacing;
                }
            }
        }

        /// <summary>
        /// Children are walked from last to first because DestroyImmediate removes each one at
        /// once, which would shift the indices of the rest.
        /// </summary>
        void DestroyObjects () {
            for (int i = holder.transform.childCount - 1; i >= 0; i--) {
                DestroyImmediate (holder.transform.GetChild (i).gameObject, false);
            }
        }

        protected override void PathUpdated () {
            if (pathCreator != null) {
                Generate ();
            }
        }
    }
}
