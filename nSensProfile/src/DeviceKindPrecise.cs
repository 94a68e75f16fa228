namespace nSensProfile
{
  /// <summary>
  /// Genaue Geräteart: die Ziele des Firmware-Updates und die Arten, die belbeDorCal anzeigt.
  /// </summary>
  public enum DeviceKindPrecise
  {
    Unknown,
    TemperatureSens,
    HumiditySens,
    PressureSens,
    Simulator,
    nSens_HT_Exx,
    nSens_HT_Cxx,
    nSens_T_Nxx,
    nSens_VAL_xxxHT,
    nLink_Umb_xxC,
    nDatEc_16C_PT1000,
    nLink_Modbus_xxm,
    P_PnLinkAnalogEc_nAN,
    P_PnLinkAnalogIp_Nxx,
    P_DevP_PnSens_PTEc,
    P_DevP_PnSens_PTIp
  }
}
