/*
 * Builds a note from a dynamically indexed object by casting its onset, duration and pitch and
 * taking lyrics and phonemes as text, then parses the nested attributes into four numbers with
 * fixed defaults.
 */
using Newtonsoft.Json;

namespace SynthesizerV
{
  public class SVNote
  {
    public long onset;
    public long duration;
    public string lyrics;
    public string phonemes;
    public int pitch;
    public Attributes attributes;
    public SVNote(dynamic note)
    {
      onset = (long)note["onset"];
      duration = (long)note["duration"];
      lyrics = note["lyrics"].ToString();
      phonemes = note["phonemes"].ToString();
      pitch = (int)note["pitch"];
      // The attributes value is turned to text and parsed again with Json.NET before being
      // indexed.
      attributes = new Attributes(JsonConvert.DeserializeObject(note["attributes"].ToString()));
    }
    public class Attributes
    {
      public double tF0VbrStart;
      public double dF0Vbr;
      public double pF0Vbr;
      public double fF0Vbr;
      public Attributes(dynamic attributes) {
        // A missing key takes its default (absent tF0VbrStart gives 0.25), and a present value is
        // cast to double.
        tF0VbrStart = (attributes["tF0VbrStart"] == null) ? 0.25 : (double)attributes["tF0VbrStart"];
        dF0Vbr = (attributes["dF0Vbr"] == null) ? 1.0 : (double)attributes["dF0Vbr"];
        pF0Vbr = (attributes["pF0Vbr"] == null) ? 0.0 : (double)attributes["pF0Vbr"];
        fF0Vbr = (attributes["fF0Vbr"] == null) ? 5.5 : (double)attributes["fF0Vbr"];
      }
    }
  }
}
