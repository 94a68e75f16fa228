/*
 * Tag marker values, where TabCal is the only member and has the default value zero.
 */
namespace CalSolution2 {
  public enum TagMarker {
    TabCal
  }
}
