/*
 * A DYN whose Values are the edited track's GWL list, fetched anew on each access.
 */
using System.Collections.Generic;

namespace BrabeVia
{
    public class GWL : DYN
    {
        protected override List<byte> Values => VSEditor.EditTrack.GWL;
    }
}
