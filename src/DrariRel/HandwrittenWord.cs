using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace DrariRel
{
    // Renders a word as ONE continuous handwritten stroke: the letters flow
    // into each other and the strokes are laid down by a pressure-sensitive
    // brush. Progress along the stroke is advanced through Draw.
    sealed class HandwrittenWord : FrameworkElement
    {
        internal readonly System.Collections.Generic.List<Point> Points = new System.Collections.Generic.List<Point>();
        internal readonly System.Collections.Generic.List<double> Distances = new System.Collections.Generic.List<double>();
        internal readonly System.Collections.Generic.List<double> LetterEnds = new System.Collections.Generic.List<double>();
        internal readonly System.Windows.Media.GeometryGroup Ink = new System.Windows.Media.GeometryGroup() { FillRule = System.Windows.Media.FillRule.Nonzero };
        readonly System.Windows.Media.DrawingGroup drawing = new System.Windows.Media.DrawingGroup();
        readonly System.Collections.Generic.List<double> radii = new System.Collections.Generic.List<double>();
        internal double Length { get { return Distances[Distances.Count - 1]; } }
        internal double Position { get; private set; }
        readonly System.Windows.Media.Brush inkBrush;

        internal HandwrittenWord(System.Windows.Media.Brush brush)
        {
            // Reference design space: a 1000x500 viewport the word is laid out in.
            Width = 1000; Height = 500; IsHitTestVisible = false;
            inkBrush = brush;
            var letters = new System.Collections.Generic.List<int>();
            foreach (var w in BrandInk.Strokes)
            {
                var start = new Point(w[0], w[1]);
                if (Points.Count > 0)
                {
                    var gap = start - Points[Points.Count - 1];
                    // Each pen stroke must start within 0.01 of where the previous one ended,
                    // because Distances and the band builder treat Points as one path.
                    if (gap.Length > 0.01) throw new System.InvalidOperationException("The handwriting pen route must be continuous.");
                }
                // After the first stroke, the first triple of each stroke repeats the previous end
                // point and is skipped, so no zero-length segment is added.
                for (var i = Points.Count == 0 ? 0 : 3; i < w.Length; i += 3)
                {
                    Points.Add(new Point(w[i], w[i + 1]));
                    radii.Add(w[i + 2]);
                }
                // Records the last vertex index of each stroke; after the distance pass these
                // become LetterEnds.
                letters.Add(Points.Count - 1);
            }
            // Cumulative distance follows the pen rather than the bare path
            // length: each segment is weighted by how sharply the path turns
            // and how wide the brush is, so the nib slows at turns and in
            // heavy strokes.
            Distances.Add(0);
            for (var i = 1; i < Points.Count; i++)
            {
                // Headings are taken seven points either side and clamped at the ends, so the turn
                // reflects the local curve rather than single-segment jitter. A straight run gives
                // turn 0; a full reversal gives turn 1.
                var before = Points[i] - Points[Math.Max(0, i - 7)];
                var after = Points[Math.Min(Points.Count - 1, i + 7)] - Points[i];
                var turn = before.Length > 0 && after.Length > 0 ? Math.Abs(Vector.AngleBetween(before, after)) / 180.0 : 0;
                // For example, turn 0.5 with a brush radius of 16 gives 1 + 0.8 + 0.12 = 1.92, so
                // that segment counts nearly twice its drawn length.
                var slowing = 1 + 1.6 * turn + 0.12 * (radii[i] / 16.0);
                Distances.Add(Distances[i - 1] + (Points[i] - Points[i - 1]).Length * slowing);
            }
            foreach (var index in letters) LetterEnds.Add(Distances[index]);
            // A trailing placeholder that Draw replaces with the band being written.
            Ink.Children.Add(System.Windows.Media.Geometry.Empty);
            drawing.Children.Add(new System.Windows.Media.GeometryDrawing(inkBrush, null, System.Windows.Media.Geometry.Empty));
        }

        // The pen's heading across a ±reach span of points.
        System.Windows.Vector Tangent(int index, int reach)
        {
            var direction = Points[Math.Min(Points.Count - 1, index + reach)] - Points[Math.Max(0, index - reach)];
            if (direction.Length < 0.01 && index + 1 < Points.Count) direction = Points[index + 1] - Points[index];
            return direction;
        }

        internal void Draw(double position)
        {
            position = Math.Max(0, Math.Min(Length, position));
            // Progress only moves forward. Calls at or behind the current position are ignored, so
            // the frozen chunks never need undoing.
            if (position <= Position) return;
            Position = position;
            // Walk to the vertex the nib has passed. Finished runs of vertices
            // are frozen in chunks, each as ONE geometry, instead of one
            // geometry per vertex.
            while (cursor + 1 < Points.Count && Distances[cursor + 1] <= position) cursor++;
            // Each frozen chunk covers vertices committed..committed+32 inclusive, so neighbouring
            // chunks share their joining vertex and leave no seam. The chunk is inserted before
            // the last child, which always stays the live band.
            while (committed + ChunkSize <= cursor)
            {
                var batch = BuildInk(committed, committed + ChunkSize, null, 0);
                Ink.Children.Insert(Ink.Children.Count - 1, batch);
                var batchDrawing = new System.Windows.Media.GeometryDrawing(inkBrush, null, batch);
                batchDrawing.Freeze();
                drawing.Children.Insert(drawing.Children.Count - 1, batchDrawing);
                committed += ChunkSize;
            }
            // The trailing band: committed vertices followed by the nib,
            // which sits on the segment being written. Only this one changes
            // between frames.
            System.Windows.Point? tip = null;
            var tipRadius = 0.0;
            // At the very end of the path there is no segment left, so the band ends on the last
            // vertex without a separate tip.
            if (cursor + 1 < Points.Count)
            {
                // The denominator is never zero here. slowing is at least 1, so Distances rises
                // strictly wherever consecutive points differ.
                var s = (position - Distances[cursor]) / (Distances[cursor + 1] - Distances[cursor]);
                tip = Points[cursor] + (Points[cursor + 1] - Points[cursor]) * s;
                tipRadius = radii[cursor] + (radii[cursor + 1] - radii[cursor]) * s;
            }
            var band = BuildInk(committed, cursor, tip, tipRadius);
            // Ink mirrors the drawing's geometry: its last child is swapped in step with the last
            // drawing.
            Ink.Children[Ink.Children.Count - 1] = band;
            // The last drawing is replaced rather than mutated.
            drawing.Children[drawing.Children.Count - 1] = new System.Windows.Media.GeometryDrawing(inkBrush, null, band);
            InvalidateVisual();
        }

        // The union of all pen discs and segments is wound NONZERO into one
        // path.
        //
        // Ordinary strokes step each vertex its half-width along the path
        // normal, out along one flank and back along the other. Where the
        // path reverses, the flanks would cross into a spike, so a reversal
        // is instead drawn as round-capped disc-to-disc segments.
        System.Windows.Media.Geometry BuildInk(int first, int last, System.Windows.Point? tip, double tipRadius)
        {
            var geometry = new System.Windows.Media.StreamGeometry { FillRule = System.Windows.Media.FillRule.Nonzero };
            using (var g = geometry.Open())
            {
                var reversal = false;
                // Reversal detection only checks interior vertices of the range. A negative dot
                // product of the ±3-point headings means the path doubles back near that vertex.
                for (var i = System.Math.Max(1, first); i <= System.Math.Min(Points.Count - 2, last); i++)
                {
                    var toBack = Points[i] - Points[System.Math.Max(0, i - 3)];
                    var toFront = Points[System.Math.Min(Points.Count - 1, i + 3)] - Points[i];
                    if (toBack.Length > 0 && toFront.Length > 0 && System.Windows.Vector.Multiply(toBack, toFront) < 0)
                    {
                        reversal = true; break;
                    }
                }
                if (reversal)
                {
                    Disc(g, Points[first], radii[first]);
                    for (var i = first; i < last; i++) BrushSegment(g, Points[i], Points[i + 1], radii[i], radii[i + 1]);
                    if (tip != null) BrushSegment(g, Points[last], tip.Value, radii[last], tipRadius);
                }
                else
                {
                    // The band is one closed outline: it runs out along one flank, crosses at the
                    // tip, returns along the other, and then round caps are added at both ends.
                    // Nonzero fill merges the caps with the body.
                    g.BeginFigure(Points[first] + Normal(first) * radii[first], isFilled: true, isClosed: true);
                    for (var i = first + 1; i <= last; i++) g.LineTo(Points[i] + Normal(i) * radii[i], true, false);
                    if (tip != null)
                    {
                        g.LineTo(tip.Value + Normal(last) * tipRadius, true, false);
                        g.LineTo(tip.Value - Normal(last) * tipRadius, true, false);
                    }
                    // When first equals last and there is no tip, the outline collapses to a
                    // single point and only the discs give ink.
                    for (var i = last; i >= first; i--) g.LineTo(Points[i] - Normal(i) * radii[i], true, false);
                    Disc(g, Points[first], radii[first]);
                    // The end cap sits at the tip when one is given, otherwise at the last vertex.
                    Disc(g, tip ?? Points[last], tip != null ? tipRadius : radii[last]);
                }
            }
            geometry.Freeze();
            return geometry;
        }

        System.Windows.Vector Normal(int index)
        {
            var heading = Tangent(index, 2);
            // A degenerate heading falls back to a fixed upward normal, so Normalize is never
            // called on a zero vector.
            if (heading.Length < 0.001) return new System.Windows.Vector(0, -1);
            heading.Normalize();
            return new System.Windows.Vector(heading.Y, -heading.X);
        }

        // One round-capped pen segment: a quadrilateral spanned by the two
        // widths plus a disc at the far end.
        static void BrushSegment(System.Windows.Media.StreamGeometryContext context, System.Windows.Point a, System.Windows.Point b, double ra, double rb)
        {
            var gap = b - a;
            // Coincident endpoints skip the quadrilateral, whose normal would be undefined, but
            // still lay the disc.
            if (gap.Length > 0.00001)
            {
                gap.Normalize();
                var perp = new System.Windows.Vector(gap.Y, -gap.X);
                context.BeginFigure(a + perp * ra, isFilled: true, isClosed: true);
                context.LineTo(b + perp * rb, true, false);
                context.LineTo(b - perp * rb, true, false);
                context.LineTo(a - perp * ra, true, false);
            }
            Disc(context, b, rb);
        }

        // A disc of radius r about center, built from four cubic Béziers
        // with the usual circle constant 0.5522847498307936.
        static void Disc(System.Windows.Media.StreamGeometryContext context, System.Windows.Point center, double radius)
        {
            // k is the control-point offset that makes each cubic quarter approximate a circular
            // arc of radius r.
            var r = radius; var k = r * 0.5522847498307936; var x = center.X; var y = center.Y;
            context.BeginFigure(new System.Windows.Point(x + r, y), isFilled: true, isClosed: true);
            context.BezierTo(new System.Windows.Point(x + r, y + k), new System.Windows.Point(x + k, y + r), new System.Windows.Point(x, y + r), true, false);
            context.BezierTo(new System.Windows.Point(x - k, y + r), new System.Windows.Point(x - r, y + k), new System.Windows.Point(x - r, y), true, false);
            context.BezierTo(new System.Windows.Point(x - r, y - k), new System.Windows.Point(x - k, y - r), new System.Windows.Point(x, y - r), true, false);
            context.BezierTo(new System.Windows.Point(x + k, y - r), new System.Windows.Point(x + r, y - k), new System.Windows.Point(x + r, y), true, false);
        }

        const int ChunkSize = 32;
        int cursor, committed;

        protected override void OnRender(System.Windows.Media.DrawingContext context)
        {
            base.OnRender(context);
            // Every render replays the whole drawing group. Frozen chunks are reused, and only the
            // last child changes per Draw.
            context.DrawDrawing(drawing);
        }
    }
}
