/*
 * Holds shared constants: a wizard width limit and a default web address turned into an absolute
 * URI.
 */
using System;

namespace nSensSeriesProgrUI {

    public static class Const {

        public const double MaxWidthWizard = 350.0;

        public const string WEB_DravivikDefault = @"www.dravivik.com";
        public static readonly Uri URI_DravivikDefault = new Uri($"http://{WEB_DravivikDefault}");

    }
}
