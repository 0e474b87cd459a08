// Stand-in for Path Creator (PathCreation): VertexPath, a BezierPath sampled into world-space vertices with cumulative distances, giving points and rotations by distance.
using System.Collections.Generic;
using UnityEngine;

namespace PathCreation
{
    public class VertexPath
    {
        // Roughly this far apart (local units) the Bezier path is sampled; each segment gets 8 to 2000 samples.
        private const float Spacing = 0.05f;

        private readonly Vector3[] m_points;
        private readonly Vector3[] m_tangents;
        private readonly Vector3[] m_normals;
        private readonly float[] m_distances;

        /// <summary>Samples bezier (in space's local coordinates) into world space.</summary>
        internal VertexPath(BezierPath bezier, Transform space)
        {
            List<Vector3> points = new List<Vector3>();
            List<Vector3> tangents = new List<Vector3>();
            int segments = bezier.NumSegments;
            if (segments == 0)
            {
                points.Add(bezier.FirstAnchor);
                tangents.Add(Vector3.forward);
            }
            for (int s = 0; s < segments; s++)
            {
                Vector3[] p = bezier.GetPointsInSegment(s);
                float net = Vector3.Distance(p[0], p[1]) + Vector3.Distance(p[1], p[2]) + Vector3.Distance(p[2], p[3]);
                int steps = Mathf.Clamp(Mathf.CeilToInt(net / Spacing), 8, 2000);
                // Each segment's start is the previous one's end, so only the very first segment adds t = 0.
                for (int i = s == 0 ? 0 : 1; i <= steps; i++)
                {
                    float t = i / (float)steps;
                    points.Add(BezierPath.Evaluate(p, t));
                    tangents.Add(BezierPath.Derivative(p, t));
                }
            }

            int n = points.Count;
            m_points = new Vector3[n];
            m_tangents = new Vector3[n];
            m_normals = new Vector3[n];
            m_distances = new float[n];
            for (int i = 0; i < n; i++)
            {
                m_points[i] = space.TransformPoint(points[i]);
                Vector3 tangent = space.TransformVector(tangents[i]);
                if (tangent.sqrMagnitude < 1e-12f) tangent = i > 0 ? m_points[i] - m_points[i - 1] : Vector3.zero;
                if (tangent.sqrMagnitude < 1e-12f) tangent = i > 0 ? m_tangents[i - 1] : space.forward;
                m_tangents[i] = tangent.normalized;
                if (i > 0) m_distances[i] = m_distances[i - 1] + Vector3.Distance(m_points[i - 1], m_points[i]);
            }

            // Normals by parallel transport: start from the space's up made square to the first tangent, then carry
            // it along with as little twist as possible, so a flat path keeps its up and a climbing one banks smoothly.
            Vector3 normal = Perpendicular(space.up, m_tangents[0], space.right);
            for (int i = 0; i < n; i++)
            {
                normal = Perpendicular(normal, m_tangents[i], Vector3.Cross(m_tangents[i], space.right));
                m_normals[i] = normal;
            }
            length = m_distances[n - 1];
        }

        public float length { get; }

        public Vector3 GetPointAtDistance(float dst, EndOfPathInstruction endOfPathInstruction = EndOfPathInstruction.Loop)
        {
            int i = Locate(dst, endOfPathInstruction, out float f);
            return i + 1 < m_points.Length ? Vector3.LerpUnclamped(m_points[i], m_points[i + 1], f) : m_points[i];
        }

        /// <summary>Looks along the path's direction of travel (start to end) with the path's normal as up.</summary>
        public Quaternion GetRotationAtDistance(float dst, EndOfPathInstruction endOfPathInstruction = EndOfPathInstruction.Loop)
        {
            int i = Locate(dst, endOfPathInstruction, out float f);
            int j = Mathf.Min(i + 1, m_points.Length - 1);
            Vector3 tangent = Vector3.LerpUnclamped(m_tangents[i], m_tangents[j], f);
            Vector3 normal = Vector3.LerpUnclamped(m_normals[i], m_normals[j], f);
            return Quaternion.LookRotation(tangent, normal);
        }

        /// <summary>The distance along the path of the path's point nearest to worldPoint.</summary>
        public float GetClosestDistanceAlongPath(Vector3 worldPoint)
        {
            float best = float.MaxValue, bestDistance = 0f;
            for (int i = 0; i + 1 < m_points.Length; i++)
            {
                Vector3 a = m_points[i], ab = m_points[i + 1] - a;
                float t = ab.sqrMagnitude > 0f ? Mathf.Clamp01(Vector3.Dot(worldPoint - a, ab) / ab.sqrMagnitude) : 0f;
                float sq = (a + ab * t - worldPoint).sqrMagnitude;
                if (sq < best)
                {
                    best = sq;
                    bestDistance = m_distances[i] + (m_distances[i + 1] - m_distances[i]) * t;
                }
            }
            return bestDistance;
        }

        /// <summary>Maps dst onto the path by the instruction (Loop wraps), then finds the vertex i before it and the
        /// fraction f of the way to the next.</summary>
        private int Locate(float dst, EndOfPathInstruction instruction, out float f)
        {
            f = 0f;
            if (length <= 0f) return 0;
            dst = Mathf.Repeat(dst, length);
            int lo = 0, hi = m_distances.Length - 1;
            while (hi - lo > 1)
            {
                int mid = (lo + hi) / 2;
                if (m_distances[mid] <= dst) lo = mid;
                else hi = mid;
            }
            float span = m_distances[hi] - m_distances[lo];
            f = span > 0f ? Mathf.Clamp01((dst - m_distances[lo]) / span) : 0f;
            return lo;
        }

        private static Vector3 Perpendicular(Vector3 v, Vector3 tangent, Vector3 fallback)
        {
            Vector3 p = v - tangent * Vector3.Dot(v, tangent);
            if (p.sqrMagnitude < 1e-8f) p = fallback - tangent * Vector3.Dot(fallback, tangent);
            if (p.sqrMagnitude < 1e-8f) p = Vector3.Cross(tangent, Vector3.right);
            if (p.sqrMagnitude < 1e-8f) p = Vector3.Cross(tangent, Vector3.forward);
            return p.normalized;
        }
    }
}
