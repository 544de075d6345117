/*
 * Turns dynamic JSON objects into typed track and mixer models: SVTrack reads its name directly
 * and re-parses its mixer and main group sub-objects through their own constructors.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using Newtonsoft.Json;

namespace SynthesizerV {
  public class SVTrack {
    public string name;
    public SVMixer mixer;
    public Library mainGroup;
    /// <summary>
    /// Starts empty; the constructor does not fill it.
    /// </summary>
    public List<Group> groups = new List<Group>();
    public SVTrack(dynamic track) {
      this.name = track["name"].ToString();
      // Each nested value is turned back into JSON text and parsed again, so the sub-constructor
      // gets its own dynamic object.
      this.mixer = new SVMixer(JsonConvert.DeserializeObject(track["mixer"].ToString()));
      this.mainGroup = new Library(JsonConvert.DeserializeObject(track["mainGroup"].ToString()));
    }
  }

  public class SVMixer {
    public float gainDecibel;
    public float pan;
    public bool mute;
    public bool solo;
    public SVMixer(dynamic mixer) {
      this.gainDecibel = (float)mixer["gainDecibel"];
      this.pan = (float)mixer["pan"];
      this.mute = Convert.ToBoolean(mixer["mute"]);
      this.solo = Convert.ToBoolean(mixer["solo"]);
    }
  }

  public enum SVParameterMode {
    linear,
    cosine,
    cubic,
    step,
    hermite
  }
}
