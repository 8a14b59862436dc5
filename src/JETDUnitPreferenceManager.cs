using UnityEngine;

//-- Couldn't think of a better place to put this. 
public class JETDUnitPreferenceManager : MonoBehaviour {
  public float coinFactor = 1.0f;
  public static float globalCoinFactor = 1.0f;

  /// <summary>
  /// The last enabled instance sets the shared factor, so 10 coins at 1.25 round to 12.
  /// </summary>
  void OnEnable() {
    globalCoinFactor = coinFactor;
  }

  public static int ModifiedValue(int amount) {
    return Mathf.RoundToInt( amount * globalCoinFactor );
  }
}
