/*
 * A DYN whose Values are the edited track's GEN list, fetched anew on each access.
 */
using System.Collections.Generic;

namespace BrabeVia
{
    public class GEN : DYN
    {
        protected override List<byte> Values => VSEditor.EditTrack.GEN;
    }
}
