namespace DrariRel
{
    // Placeholder for the brand's handwriting art, which is missing: one pen stroke of zero width,
    // so HandwrittenWord draws nothing. Each stroke is x, y, radius triples on a 1000x500 canvas.
    static class BrandInk
    {
        internal static readonly double[][] Strokes = { new double[] { 500, 250, 0, 500, 250, 0 } };
    }
}
