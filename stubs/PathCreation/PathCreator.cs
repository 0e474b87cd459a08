// Stand-in for Path Creator (PathCreation): PathCreator, the component holding a BezierPath (in its own local space) and its world-space VertexPath, announcing changes.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PathCreation
{
    public class PathCreator : MonoBehaviour
    {
        private BezierPath m_BezierPath;

        // Readonly, so Instantiate leaves a copy with its own (empty) listeners and cache: the engine copies no
        // readonly fields, and Unity serializes neither.
        private readonly List<Action> m_listeners = new List<Action>();
        private readonly Cache m_cache = new Cache();

        private sealed class Cache
        {
            public VertexPath path;
            public BezierPath source;
            public Vector3 position, scale;
            public Quaternion rotation;
        }

        public event Action pathUpdated
        {
            add { if (value != null) m_listeners.Add(value); }
            remove { m_listeners.Remove(value); }
        }

        /// <summary>The path's Bezier form. With none assigned, a default open path is made: a gentle arc through
        /// (-2,0,0), (0,0,2) and (2,0,0) of this transform. Setting it rebuilds path and raises pathUpdated.</summary>
        public BezierPath bezierPath
        {
            get
            {
                if (m_BezierPath == null)
                {
                    m_BezierPath = new BezierPath(new[] { new Vector3(-2, 0, 0), new Vector3(0, 0, 2), new Vector3(2, 0, 0) }, false);
                }
                return m_BezierPath;
            }
            set
            {
                m_BezierPath = value;
                m_cache.path = null;
                foreach (Action listener in m_listeners.ToArray()) listener();
            }
        }

        /// <summary>The sampled path in world space, following this transform; rebuilt when the Bezier path or the
        /// transform changes.</summary>
        public VertexPath path
        {
            get
            {
                BezierPath bezier = bezierPath;
                Transform t = transform;
                if (m_cache.path == null || m_cache.source != bezier || m_cache.position != t.position
                    || !Same(m_cache.rotation, t.rotation) || m_cache.scale != t.lossyScale)
                {
                    m_cache.path = new VertexPath(bezier, t);
                    m_cache.source = bezier;
                    m_cache.position = t.position;
                    m_cache.rotation = t.rotation;
                    m_cache.scale = t.lossyScale;
                }
                return m_cache.path;
            }
        }

        private static bool Same(Quaternion a, Quaternion b) { return a.x == b.x && a.y == b.y && a.z == b.z && a.w == b.w; }
    }
}
