/*
 * Pairs a long x position with a double y value.
 */
namespace SynthesizerV
{
    public class SVPoint
    {
        public long x;
        public double y;
        
        public SVPoint(long x, double y)
        {
            this.x = x;
            this.y = y;
        }
    }
}
