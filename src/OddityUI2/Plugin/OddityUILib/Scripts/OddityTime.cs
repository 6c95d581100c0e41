/*
 * Splits a second count into hours, minutes and seconds, either into fields or as a clock string.
 */
using UnityEngine;

public class OddityTime  {
  public int Hours = 0;

  public int Minutes = 0;

  public int Seconds = 0;

  public float TotalSeconds = 0.0f;

  public void ConvertTotalSeconds (float totalSeconds) {
    TotalSeconds = totalSeconds;
    // The fraction is cut off: 3725.9 gives Minutes 62 and Seconds 5, then Hours 1 and Minutes 2.
    Minutes = (int)totalSeconds / 60;
    Seconds = (int)totalSeconds - Minutes * 60;
    Hours = Minutes / 60;
    Minutes -= Hours * 60;
  }

  public static string SecondsToTime (float totalSeconds, 
      bool inHours = false) {
    int min = (int)totalSeconds / 60;
    int sec = (int)totalSeconds - min * 60;
    if (inHours) {
      int hour = min / 60;
      min = min - (hour * 60);
      // Hours are left out when zero and never padded, so 3725 gives "1:02:05", and without
      // inHours "62:05".
      return (hour <= 0 ? string.Empty : hour + ":") + 
             (min <= 9 ? "0" : string.Empty) + min + ":" +
             (sec <= 9 ? "0" : string.Empty) + sec;
    }
    return (min <= 9 ? "0" : string.Empty) + min + ":" +
           (sec <= 9 ? "0" : string.Empty) + sec;
  }
}
