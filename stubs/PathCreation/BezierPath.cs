// Stand-in for Path Creator (PathCreation): BezierPath, cubic Bezier segments through anchor points, with control points set so the curve passes smoothly through each.
using System.Collections.Generic;
using UnityEngine;

namespace PathCreation
{
    public class BezierPath
    {
        // Anchors, in the PathCreator's local space; control points between them: 3 per segment (anchor, out, in, next anchor).
        private readonly List<Vector3> m_points = new List<Vector3>();
        private readonly int m_anchorCount;

        internal readonly bool isClosed;

        /// <summary>A path through the transforms' positions, in order; closed joins the last back to the first.</summary>
        public BezierPath(IEnumerable<Transform> transforms, bool isClosed, PathSpace space)
            : this(PositionsOf(transforms), isClosed)
        {
        }

        internal BezierPath(IList<Vector3> anchors, bool isClosed)
        {
            this.isClosed = isClosed;
            m_anchorCount = anchors.Count;
            int n = anchors.Count;
            if (n == 0) return;
            int segments = NumSegments;
            for (int i = 0; i < segments; i++)
            {
                Vector3 a = anchors[i], b = anchors[(i + 1) % n];
                float len = Vector3.Distance(a, b);
                // Catmull-Rom-like: each anchor's tangent points from its previous neighbour to its next; each handle is a
                // third of its segment long, so evenly spaced points in a line give a straight, evenly paced path.
                m_points.Add(a);
                m_points.Add(a + Tangent(anchors, i) * (len / 3f));
                m_points.Add(b - Tangent(anchors, (i + 1) % n) * (len / 3f));
            }
            m_points.Add(isClosed ? anchors[0] : anchors[n - 1]);
        }

        /// <summary>Closed: one segment per anchor; open: one fewer. A single anchor has none.</summary>
        internal int NumSegments => m_anchorCount < 2 ? 0 : (isClosed ? m_anchorCount : m_anchorCount - 1);

        internal Vector3 FirstAnchor => m_points.Count > 0 ? m_points[0] : Vector3.zero;

        /// <summary>The four points of segment i: anchor, its out handle, the next anchor's in handle, the next anchor.</summary>
        internal Vector3[] GetPointsInSegment(int i)
        {
            return new[] { m_points[i * 3], m_points[i * 3 + 1], m_points[i * 3 + 2], m_points[i * 3 + 3] };
        }

        internal static Vector3 Evaluate(Vector3[] p, float t)
        {
            float u = 1f - t;
            return u * u * u * p[0] + 3f * u * u * t * p[1] + 3f * u * t * t * p[2] + t * t * t * p[3];
        }

        internal static Vector3 Derivative(Vector3[] p, float t)
        {
            float u = 1f - t;
            return 3f * u * u * (p[1] - p[0]) + 6f * u * t * (p[2] - p[1]) + 3f * t * t * (p[3] - p[2]);
        }

        private Vector3 Tangent(IList<Vector3> anchors, int i)
        {
            int n = anchors.Count;
            bool first = i == 0 && !isClosed, last = i == n - 1 && !isClosed;
            Vector3 prev = first ? anchors[i] : anchors[(i - 1 + n) % n];
            Vector3 next = last ? anchors[i] : anchors[(i + 1) % n];
            Vector3 dir = next - prev;
            if (dir.sqrMagnitude < 1e-12f) dir = anchors[(i + 1) % n] - anchors[i];
            return dir.sqrMagnitude < 1e-12f ? Vector3.zero : dir.normalized;
        }

        private static List<Vector3> PositionsOf(IEnumerable<Transform> transforms)
        {
            List<Vector3> list = new List<Vector3>();
            foreach (Transform t in transforms) list.Add(t.position);
            return list;
        }
    }
}
