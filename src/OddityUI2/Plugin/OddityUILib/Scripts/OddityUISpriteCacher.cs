/*
 * A lazily created singleton that loads each sprite from Resources under "Texture/" once per key
 * and returns the cached Sprite after that.
 */
using UnityEngine;
using System.Collections.Generic;

public class OddityUISpriteCacher {
  Dictionary <string, Sprite> spriteCache_ = new Dictionary<string, Sprite>();

  private static OddityUISpriteCacher instance_;

  public static OddityUISpriteCacher Instance {
    get {
      if (instance_ == null) {
      instance_ = new OddityUISpriteCacher();
      }
      return instance_;
    }
  }

  public Sprite RetrieveSprite (string key) {
    if (!spriteCache_.ContainsKey(key)) {
      // A failed load stores null, so later calls with that key return null without loading again.
      spriteCache_[key] = Resources.Load<Sprite> ("Texture/" + key);
    }
    return spriteCache_[key];
  }
}
