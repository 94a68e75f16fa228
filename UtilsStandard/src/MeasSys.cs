/*
 * Defines enumerations of measured quantities and their units, with display text in Description
 * attributes, plus static routines that check and perform unit conversions. MS_UnitConverter
 * converts absolute values through one hub unit per group: degrees Celsius for temperature, the
 * metric unit for absolute humidity, mixing ratio and specific enthalpy, and hPa for pressure. Any
 * other target first converts into the hub by a recursive call and then scales out of it.
 * MS_UnitConvertTest tells whether a pair of differing units can be converted, and both it and
 * MS_DiffConvertibleUnit rely on the numeric order of T_Unit members. MS_UnitDiffConverter handles
 * temperature differences, and GetStandardUnitFromQuantity picks the default unit of each
 * quantity.
 */
using System;
using System.ComponentModel;

namespace UtilsStandard
{
    /// <summary>
    /// Holds only static members, so instances carry no state.
    /// </summary>
    public class MeasSys
    {
        // Isens measurement quantities
        public static readonly T_Quantity[] pSensor_ISENS_HT__XX =
        {
            T_Quantity.q_RelHum,
            T_Quantity.q_Temperature,
            T_Quantity.q_DVal
        };

        /// <summary>
        /// Holds temperature only, the single-entry counterpart of the three-quantity array above.
        /// </summary>
        public static readonly T_Quantity[] pSensor_ISENS_T___XX =
        {
            T_Quantity.q_Temperature
        };

        /// <summary>
        /// Byte-backed list of quantities; GetStandardUnitFromQuantity has a case for every member,
        /// so a new member needs a case there or that method throws for it.
        /// </summary>
        public enum T_Quantity : byte
        {
            [Description("None")]
            q_none = 0,
            [Description("Temperature")]
            q_Temperature = 1,            // Measurement units for temperature  Basic unit => degreeC
            [Description("DVal")]
            q_DVal = 2,            // Density : kg/m3
            [Description("Relative Humidity")]
            q_RelHum = 3,            // Realative Humidity %
            [Description("Absolute Humidity")]
            q_AbsHum = 4,  // Absolute Humidity g/m3 // Basic unit => g/m3
            [Description("Specific Enthalpy")]
            q_SpecEnth = 5,         // Basic unit => kJ/kg
            [Description("Atmospheric Pressure")]
            q_AtmPress = 6,         // Atmospheric pressure  Basic unit => mbar
            [Description("Relative Pressure")]
            q_RelPress = 7,         // Relativ pressure Basic unit => mbar
            [Description("Differential Pressure")]
            q_DiffPress = 8,
            [Description("Dewpoint Temperature")]
            q_DewPoint = 9,            // Dew Point or Frost Point Basic unit => degreeC
            [Description("Dew/Frostpoint Temperature")]
            q_FrostPoint = 10,            // Dew Point or Frost Point Basic unit => degreeC
            [Description("Saturation Vapour Pressure")]
            q_SatVapPress = 11,           // Saturation vapour Pressure Basic unit => mbar
            [Description("Water Vapour Partial Pressure")]
            q_VapPartPress = 12,           // Vapour partial pressure Basic unit => mbar
            [Description("Mixing Ratio")]
            q_MixRat = 13,          // Mixing ratio  Basic unit => gram/kg
            [Description("Concentration")]
            q_Concentration = 14,           // Basic unit => ppm
        }

        /// <summary>
        /// Units are numbered so that each convertible group occupies one contiguous range:
        /// temperature 1-3, absolute humidity 6-7, mixing ratio 8-9, specific enthalpy 10-11 and
        /// pressure 12-21. MS_UnitConvertTest and MS_DiffConvertibleUnit test these ranges with
        /// comparisons, so inserting or reordering members changes their results.
        /// </summary>
        public enum T_Unit : byte
        {
            /*******************************
            * Measurement unit types and   *
            * their allocations            *
            *******************************/
            [Description("-")]
            u_none = 0,    // no translation

            [Description("°C")]
            u_degreeC = 1, // Celsius           => °C
            [Description("°F")]
            u_degreeF = 2, // Fahrenheit        => °F
            [Description("K")]
            u_kelvin = 3, // Kelvin            => K

            [Description("Dx")]
            u_dVal = 4, // Dx                => kg/m3

            [Description("%RH")]
            u_relHum = 5,  // %RH               => %RH

            [Description("g/m³")]
            u_absHum_m = 6, // Metric            => g/m³
            [Description("gr/ft³")]
            u_absHum_i = 7, // Imperial          => gr/ft³

            [Description("g/kg")]
            u_mixRat_m = 8, // Metric            => g/kg
            [Description("gr/lb")]
            u_mixRat_i = 9, // Imperial          => gr/lb

            [Description("kJ/kg")]
            u_specEnth_m = 10, // Metric            => kJ/kg
            [Description("Btu/lb")]
            u_specEnth_i = 11, // Imperial          => Btu/lb

            /// <summary>
            /// Hub unit of the pressure group; every pressure conversion passes through it.
            /// </summary>
            [Description("hPa")]
            u_p_hPa = 12, // Hectopascal       => mbar
            [Description("Pa")]
            u_p_Pa = 13, // Pascal            => mbar
            [Description("kPa")]
            u_p_kPa = 14, // Kilopascal        => mbar
            [Description("bar")]
            u_p_bar = 15, // Bar               => mbar
            [Description("mbar")]
            u_p_mbar = 16, // Millibar          => mbar
            [Description("mmHG")]
            u_p_mmHG = 17, // Millimeter Mercury=> mbar
            [Description("mmH2O")]
            u_p_mmH2O = 18, // Millimeter Aqua   => mbar
            [Description("psi")]
            u_p_psi = 19, // Pound per square inch => mbar
            [Description("inHG")]
            u_p_inHG = 20, // Inch Mercury      => mbar
            [Description("inH2O")]
            u_p_inH2O = 21, // Inch Aqua         => mbar

            [Description("ppm")]
            u_c_ppm = 22  // Partspermillion   => ppm
        }


        /// <summary>
        /// Returns true when unitOut belongs to a convertible group and unitIn lies in that same
        /// group's range, e.g. (u_p_psi, u_p_bar) is true and (u_degreeF, u_p_bar) is false. Output
        /// units outside these groups (none, Dx, %RH, ppm) fall through the switch and give false
        /// even when unitIn equals unitOut, although MS_UnitConverter returns such equal pairs
        /// unchanged.
        /// </summary>
        public static bool MS_UnitConvertTest(T_Unit unitIn, T_Unit unitOut)
        {
            bool convertable = false;

            switch (unitOut)
            {
                case T_Unit.u_degreeC:
                case T_Unit.u_degreeF:
                case T_Unit.u_kelvin:
                    if (unitIn >= T_Unit.u_degreeC && unitIn <= T_Unit.u_kelvin)
                        convertable = true;
                    break;

                case T_Unit.u_absHum_m:
                case T_Unit.u_absHum_i:
                    if (unitIn >= T_Unit.u_absHum_m && unitIn <= T_Unit.u_absHum_i)
                        convertable = true;
                    break;

                case T_Unit.u_mixRat_m:
                case T_Unit.u_mixRat_i:
                    if (unitIn >= T_Unit.u_mixRat_m && unitIn <= T_Unit.u_mixRat_i)
                        convertable = true;
                    break;

                case T_Unit.u_specEnth_m:
                case T_Unit.u_specEnth_i:
                    if (unitIn >= T_Unit.u_specEnth_m && unitIn <= T_Unit.u_specEnth_i)
                        convertable = true;
                    break;

                case T_Unit.u_p_hPa:
                case T_Unit.u_p_Pa:
                case T_Unit.u_p_kPa:
                case T_Unit.u_p_bar:
                case T_Unit.u_p_mbar:
                case T_Unit.u_p_mmHG:
                case T_Unit.u_p_mmH2O:
                case T_Unit.u_p_psi:
                case T_Unit.u_p_inHG:
                case T_Unit.u_p_inH2O:
                    if (unitIn >= T_Unit.u_p_hPa && unitIn <= T_Unit.u_p_inH2O)
                        convertable = true;
                    break;
            }
            return convertable;
        }

        /// <summary>
        /// Identical units return val untouched before any switch, which also ends every recursive
        /// call into a hub unit when unitIn already is that hub. Unsupported pairs throw
        /// ArgumentException, with the target unit's name as the parameter name.
        /// </summary>
        public static double MS_UnitConverter(double val, T_Unit unitIn, T_Unit unitOut)
        {
            if (unitIn != unitOut)
            {
                switch (unitOut)
                {
                    /**************************************************
                        * Temperature                                    *
                        **************************************************/
                    case T_Unit.u_degreeC:
                        switch (unitIn)
                        {
                            // Example: 212 °F minus 32 gives 180, and 180 divided by 1.8 gives 100
                            // °C.
                            case T_Unit.u_degreeF:
                                val -= 32;
                                val /= 1.8;
                                break;

                            case T_Unit.u_kelvin:
                                val -= 273.15;
                                break;

                            default:
                                // not possible
                                throw new System.ArgumentException(unitIn + " is not convertable to:", unitOut.ToString());
                        }
                        break;

                    case T_Unit.u_degreeF:
                        // Goes through Celsius first: 300 K becomes 26.85 °C, then 26.85 × 1.8 +
                        // 32 = 80.33 °F.
                        val = MS_UnitConverter(val, unitIn, T_Unit.u_degreeC);
                        val *= 1.8;
                        val += 32;
                        break;

                    case T_Unit.u_kelvin:
                        val = MS_UnitConverter(val, unitIn, T_Unit.u_degreeC);
                        // Example: a 100 °C input comes back unchanged from the recursive call and
                        // ends as 373.15 K.
                        val += 273.15;
                        break;

                    /**************************************************
                        * Humidity                                       *
                        **************************************************/
                    case T_Unit.u_absHum_m:
                        // Internal base unit is metric
                        if (unitIn == T_Unit.u_absHum_i)
                            val /= 0.437;
                        // no other conversion possible
                        else
                            throw new System.ArgumentException(unitIn + " is not convertable to:", unitOut.ToString());
                        break;

                    // Scales the metric value by 0.437, e.g. 10 g/m³ gives 4.37 gr/ft³; the
                    // recursive call throws for any input outside the absolute-humidity pair.
                    case T_Unit.u_absHum_i:
                        val = MS_UnitConverter(val, unitIn, T_Unit.u_absHum_m);
                        val *= 0.437;
                        break;

                    case T_Unit.u_mixRat_m:
                        // Internal unit is metric
                        if (unitIn == T_Unit.u_mixRat_i)
                            val /= 7;
                        // no other conversion possible
                        else
                            throw new System.ArgumentException(unitIn + " is not convertable to:", unitOut.ToString());
                        break;

                    // Multiplies the metric value by 7, so 10 g/kg becomes 70 gr/lb, and the
                    // metric case divides 70 gr/lb back to 10.
                    case T_Unit.u_mixRat_i:
                        val = MS_UnitConverter(val, unitIn, T_Unit.u_mixRat_m);
                        val *= 7;
                        break;

                    case T_Unit.u_specEnth_m:
                        // Internal unit is metric
                        if (unitIn == T_Unit.u_specEnth_i)
                        {
                            // Inverse of the imperial case: the offset is subtracted before
                            // dividing, so 11.979 Btu/lb gives (11.979 − 7.68) / 0.4299 = 10
                            // kJ/kg.
                            val -= 7.68;
                            val /= 0.4299;
                        }
                        // no other conversion possible
                        else
                            throw new System.ArgumentException(unitIn + " is not convertable to:", unitOut.ToString());
                        break;

                    case T_Unit.u_specEnth_i:
                        // Metric to imperial applies the scale and then the offset, e.g. 10 kJ/kg
                        // × 0.4299 + 7.68 = 11.979 Btu/lb; this order must stay the reverse of the
                        // metric case.
                        val = MS_UnitConverter(val, unitIn, T_Unit.u_specEnth_m);
                        val *= 0.4299;
                        val += 7.68;
                        break;

                    /**************************************************
                        * Pressure                                       *
                        **************************************************/
                    // Internal unit is mbar
                    case T_Unit.u_p_hPa:
                        // Each factor turns one pressure unit into hPa, and mbar needs no change.
                        // hPa itself never reaches this switch, because equal units return early,
                        // including in the recursive calls from the other pressure targets.
                        switch (unitIn)
                        {
                            case T_Unit.u_p_mbar:
                                break;

                            case T_Unit.u_p_kPa:
                                val *= 10;
                                break;

                            case T_Unit.u_p_Pa:
                                val *= 0.01;
                                break;

                            case T_Unit.u_p_bar:
                                // Example: 1 bar × 1000 = 1000 hPa.
                                val *= 1000;
                                break;

                            case T_Unit.u_p_mmHG:
                                val *= 1.33322;
                                break;

                            case T_Unit.u_p_mmH2O:
                                val *= 0.0980638;
                                break;

                            case T_Unit.u_p_psi:
                                val *= 68.947572932;
                                break;

                            case T_Unit.u_p_inHG:
                                val *= 33.8638;
                                break;

                            case T_Unit.u_p_inH2O:
                                val *= 2.49082;
                                break;

                            default:
                                throw new System.ArgumentException(unitIn + " is not convertable to:", unitOut.ToString());
                        }
                        break;

                    case T_Unit.u_p_kPa:
                        // Every pressure target below first normalizes to hPa through this
                        // recursion and then scales once, e.g. 1 bar → 1000 hPa → × 0.1 = 100 kPa.
                        val = MS_UnitConverter(val, unitIn, T_Unit.u_p_hPa);
                        val *= 0.1;
                        break;

                    case T_Unit.u_p_Pa:
                        val = MS_UnitConverter(val, unitIn, T_Unit.u_p_hPa);
                        val *= 100;
                        break;

                    case T_Unit.u_p_bar:
                        val = MS_UnitConverter(val, unitIn, T_Unit.u_p_hPa);
                        val *= 0.001;
                        break;

                    case T_Unit.u_p_mbar:
                        // mbar and hPa share the same scale, so no factor follows the recursion.
                        val = MS_UnitConverter(val, unitIn, T_Unit.u_p_hPa);
                        break;

                    case T_Unit.u_p_mmHG:
                        val = MS_UnitConverter(val, unitIn, T_Unit.u_p_hPa);
                        val *= 0.750063755;
                        break;

                    case T_Unit.u_p_mmH2O:
                        val = MS_UnitConverter(val, unitIn, T_Unit.u_p_hPa);
                        val *= 10.197442889;
                        break;

                    case T_Unit.u_p_psi:
                        // Example: 1 bar → 1000 hPa → × 0.014503774 ≈ 14.5 psi.
                        val = MS_UnitConverter(val, unitIn, T_Unit.u_p_hPa);
                        val *= 0.014503774;
                        break;

                    case T_Unit.u_p_inHG:
                        val = MS_UnitConverter(val, unitIn, T_Unit.u_p_hPa);
                        val *= 0.029530059;
                        break;

                    case T_Unit.u_p_inH2O:
                        val = MS_UnitConverter(val, unitIn, T_Unit.u_p_hPa);
                        val *= 0.401474213;
                        break;

                    // Reached for targets without conversion rules (none, Dx, %RH, ppm) whenever
                    // unitIn differs from unitOut.
                    default:
                        throw new System.ArgumentException(unitIn + " is not convertable to:", unitOut.ToString());
                }
            }
            return val;
        }

        /// <summary>
        /// Returns the unit a quantity is expressed in by default: the hub unit of its conversion
        /// group, °C for dew and frost point, and hPa for all five pressure quantities. Every
        /// T_Quantity member has a case, so the default branch throws only for a byte cast to an
        /// undefined value, e.g. (T_Quantity)20.
        /// </summary>
        public static T_Unit GetStandardUnitFromQuantity(T_Quantity q)
        {
            T_Unit unit;

            switch (q)
            {
                case T_Quantity.q_none:
                    unit = T_Unit.u_none;
                    break;

                case T_Quantity.q_Temperature:
                    unit = T_Unit.u_degreeC;
                    break;

                case T_Quantity.q_DVal:
                    unit = T_Unit.u_dVal;
                    break;

                case T_Quantity.q_RelHum:
                    unit = T_Unit.u_relHum;
                    break;

                case T_Quantity.q_AbsHum:
                    unit = T_Unit.u_absHum_m;
                    break;

                case T_Quantity.q_MixRat:
                    unit = T_Unit.u_mixRat_m;
                    break;

                case T_Quantity.q_SpecEnth:
                    unit = T_Unit.u_specEnth_m;
                    break;

                case T_Quantity.q_DewPoint:
                    unit = T_Unit.u_degreeC;
                    break;

                case T_Quantity.q_FrostPoint:
                    unit = T_Unit.u_degreeC;
                    break;

                case T_Quantity.q_SatVapPress:
                    unit = T_Unit.u_p_hPa;
                    break;

                case T_Quantity.q_VapPartPress:
                    unit = T_Unit.u_p_hPa;
                    break;

                case T_Quantity.q_DiffPress:
                    unit = T_Unit.u_p_hPa;
                    break;

                case T_Quantity.q_AtmPress:
                    unit = T_Unit.u_p_hPa;
                    break;

                case T_Quantity.q_RelPress:
                    unit = T_Unit.u_p_hPa;
                    break;

                case T_Quantity.q_Concentration:
                    unit = T_Unit.u_c_ppm;
                    break;

                default:
                    throw new System.ArgumentException(q + " has no standard unit");
            }
            return unit;
        }

        /// <summary>
        /// True only for °C, °F and K (T_Unit values 1 to 3), the units MS_UnitDiffConverter
        /// accepts; unlike MS_UnitConvertTest it checks a single unit, not a pair.
        /// </summary>
        public static bool MS_DiffConvertibleUnit(T_Unit unitIn)
        {
            bool convertable = false;

            if (unitIn >= T_Unit.u_degreeC && unitIn <= T_Unit.u_kelvin)
                convertable = true;
            return convertable;
        }

        /// <summary>
        /// Converts a temperature difference rather than a temperature, so only scale factors apply
        /// and the 32 and 273.15 offsets are left out: a span of 9 °F becomes 5 °C or 5 K, and 10 K
        /// stays 10 °C. Like MS_UnitConverter it routes through Celsius by recursion and returns
        /// equal units unchanged, and any non-temperature target throws.
        /// </summary>
        public static double MS_UnitDiffConverter(double val, T_Unit unitIn, T_Unit unitOut)
        {
            if (unitIn != unitOut)
            {
                switch (unitOut)
                {
                    case T_Unit.u_degreeC:
                        // -30K = 30°C
                        switch (unitIn)
                        {
                            // Kelvin and Celsius steps have equal size, so the value passes
                            // unchanged.
                            case T_Unit.u_kelvin:
                                break;

                            case T_Unit.u_degreeF:
                                val /= 1.8;
                                break;

                            default:
                                throw new System.ArgumentException(unitIn + " is not convertable to:", unitOut.ToString());
                        }
                        break;

                    case T_Unit.u_degreeF:
                        val = MS_UnitDiffConverter(val, unitIn, T_Unit.u_degreeC);
                        val *= 1.8;
                        break;

                    case T_Unit.u_kelvin:
                        // No scaling follows the Celsius step, since a 1 °C span equals a 1 K
                        // span.
                        val = MS_UnitDiffConverter(val, unitIn, T_Unit.u_degreeC);
                        break;

                    default:
                        // not possible
                        throw new System.ArgumentException(unitIn + " is not convertable as temperature difference to:", unitOut.ToString());
                }            
            }
            return val;
        }
    }
}
