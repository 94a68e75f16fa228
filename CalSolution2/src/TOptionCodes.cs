/*
 * Option codes with explicit values, where Empty is zero and therefore the default.
 */
namespace CalSolution2 {
  public enum TOptionCodes {
    Empty=0,
    UsbAllowNlinkUsb = 1
  }
}
