using System;
using UnityEngine;

namespace PathCreation.Examples {
    // Base class for other scripts that require a path creator.
    // Implements path updating (but leaves handling of this update up to derived classes).
    [ExecuteInEditMode]
    public abstract class PathSceneTool : MonoBehaviour {

        /// <summary>
        /// Raised from OnDestroy so listeners can drop references to this tool.
        /// </summary>
        public event Action onDestroyed;
        public PathCreator pathCreator;
        public bool autoUpdate = true;

        /// <summary>
        /// Throws if pathCreator is unset; derived classes check it first.
        /// </summary>
        protected VertexPath path {
            get {
                return pathCreator.path;
            }
        }
        protected abstract void PathUpdated ();

        /// <summary>
        /// Lets outside code force the derived class to rebuild.
        /// </summary>
        public void TriggerUpdate () {
            PathUpdated ();
        }
        protected virtual void OnDestroy () {
            if (onDestroyed != null) {
                onDestroyed ();
            }
        }
    }
}
