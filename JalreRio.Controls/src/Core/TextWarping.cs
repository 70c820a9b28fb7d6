using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace JalreRio.Core
{
    public static class TextWarping
    {
        private static readonly Random fRandom = new Random();

        /// <summary>
        /// The text's outline stretched to width x height inside an envelope whose top and bottom edges are random cubic
        /// Bezier curves, so that each glyph is bent differently (used for captchas).
        /// </summary>
        public static GraphicsPath BezierWarp(string text, FontFamily family, FontStyle style, float emSize, StringFormat format,
            int width, int height)
        {
            using (var source = new GraphicsPath())
            {
                source.AddString(text, family, (int)style, emSize, new PointF(0, 0), format);
                if (source.PointCount == 0)
                {
                    return new GraphicsPath();
                }
                RectangleF bounds = source.GetBounds();
                float[] top = RandomEdge(0, height / 4f);
                float[] bottom = RandomEdge(height * 3f / 4f, height);

                PointF[] points = source.PathPoints;
                for (int i = 0; i < points.Length; i++)
                {
                    float u = bounds.Width > 0 ? (points[i].X - bounds.Left) / bounds.Width : 0;
                    float v = bounds.Height > 0 ? (points[i].Y - bounds.Top) / bounds.Height : 0;
                    float y0 = Bezier(top, u);
                    float y1 = Bezier(bottom, u);
                    points[i] = new PointF(u * width, y0 + v * (y1 - y0));
                }
                return new GraphicsPath(points, source.PathTypes);
            }
        }

        private static float[] RandomEdge(float low, float high)
        {
            var edge = new float[4];
            lock (fRandom)
            {
                for (int i = 0; i < edge.Length; i++)
                {
                    edge[i] = low + (float)fRandom.NextDouble() * (high - low);
                }
            }
            return edge;
        }

        private static float Bezier(float[] c, float t)
        {
            float s = 1 - t;
            return s * s * s * c[0] + 3 * s * s * t * c[1] + 3 * s * t * t * c[2] + t * t * t * c[3];
        }
    }
}
