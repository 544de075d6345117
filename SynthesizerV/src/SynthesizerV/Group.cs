/*
 * Bundles a Library with a blickOffset and a pitchOffset, stored exactly as passed with no checks.
 */
namespace SynthesizerV
{
    public class Group
    {
        public Library library;
        public long blickOffset;
        public int pitchOffset;

        public Group(Library library, long blickOffset, int pitchOffset)
        {
            this.library = library;
            this.blickOffset = blickOffset;
            this.pitchOffset = pitchOffset;
        }
    }
}
