using System;
using System.Globalization;
using RALNOFEN.Users;
using UnityEngine;

namespace PL
{
    /// <summary>
    /// The screen's geometry as the viewer sees it (viewing distance and pixel density), from which visual angles
    /// become pixels. Three sources, each falling back on the next: unsaved values being edited (Temp), the values
    /// saved for the device (Custom), and the defaults (Default).
    /// </summary>
    public static class VisualCalibration
    {
        public enum Source
        {
            Default = 0,
            Custom,
            Temp
        }

        private const double DefaultDistanceToScreenMm = 500.0;
        private const double MinDistanceToScreenMm = 50.0;
        private const double MaxDistanceToScreenMm = 10000.0;
        private const double MinDpi = 10.0;
        private const double MaxDpi = 2000.0;
        private const double MmPerInch = 25.4;

        private const string DistanceKey = "VisualCalibration.DistanceToScreenMm";
        private const string DpiKey = "VisualCalibration.Dpi";

        private static (double distanceToScreenMm, double dpi)? tempValues;

        public static Source GetActiveSource()
        {
            if (tempValues.HasValue)
            {
                return Source.Temp;
            }
            return GetCustomValues().HasValue ? Source.Custom : Source.Default;
        }

        public static (double distanceToScreenMm, double dpi) GetActiveValues()
        {
            return GetValues(GetActiveSource());
        }

        /// <summary>
        /// The visual angle, in degrees, that one pixel covers at the centre of the screen, by the values of the
        /// source asked for (or of the next source down where it has none).
        /// </summary>
        public static double GetDegreesPerPixel(Source source)
        {
            var (distanceToScreenMm, dpi) = GetValues(source);
            double pixelMm = MmPerInch / dpi;
            return 2.0 * Math.Atan(pixelMm / (2.0 * distanceToScreenMm)) * 180.0 / Math.PI;
        }

        /// <summary>
        /// Takes edited values as unsaved ones, brought into range; values equal to those in effect without them
        /// leave nothing unsaved. True when what is kept differs from what was given (the display should show it).
        /// </summary>
        public static bool SubmitTempValues(double distanceToScreenMm, double dpi)
        {
            double distance = Limit(distanceToScreenMm, MinDistanceToScreenMm, MaxDistanceToScreenMm, DefaultDistanceToScreenMm);
            double density = Limit(dpi, MinDpi, MaxDpi, DefaultDpi);

            var saved = GetValues(Source.Custom);
            tempValues = saved.distanceToScreenMm == distance && saved.dpi == density ? ((double, double)?)null : (distance, density);

            return distance != distanceToScreenMm || density != dpi;
        }

        /// <summary>Saves the unsaved values for the device.</summary>
        public static void PushCalibrationValues()
        {
            if (!tempValues.HasValue)
            {
                return;
            }

            var (distanceToScreenMm, dpi) = tempValues.Value;
            GlobalProfileData data = PlayerData.GlobalData;
            data.SetString(DistanceKey, distanceToScreenMm.ToString("R", CultureInfo.InvariantCulture));
            data.SetString(DpiKey, dpi.ToString("R", CultureInfo.InvariantCulture));
            data.Serialize();
            tempValues = null;
        }

        /// <summary>Forgets the unsaved values (Temp) or deletes the saved ones (Custom); the defaults stay.</summary>
        public static void DropCalibrationResults(Source source)
        {
            switch (source)
            {
                case Source.Temp:
                    tempValues = null;
                    break;
                case Source.Custom:
                    GlobalProfileData data = PlayerData.GlobalData;
                    data.RemoveKey(DistanceKey);
                    data.RemoveKey(DpiKey);
                    data.Serialize();
                    break;
                default:
                    Debug.LogError($"Unable to drop the {source} visual calibration values.");
                    break;
            }
        }

        private static double DefaultDpi
        {
            get { return Screen.dpi > 0f ? Screen.dpi : 96.0; }
        }

        private static (double distanceToScreenMm, double dpi) GetValues(Source source)
        {
            if (source == Source.Temp && tempValues.HasValue)
            {
                return tempValues.Value;
            }
            if (source != Source.Default)
            {
                var custom = GetCustomValues();
                if (custom.HasValue)
                {
                    return custom.Value;
                }
            }
            return (DefaultDistanceToScreenMm, DefaultDpi);
        }

        private static (double distanceToScreenMm, double dpi)? GetCustomValues()
        {
            GlobalProfileData data = PlayerData.GlobalData;
            if (double.TryParse(data.GetString(DistanceKey), NumberStyles.Float, CultureInfo.InvariantCulture, out double distance)
                && double.TryParse(data.GetString(DpiKey), NumberStyles.Float, CultureInfo.InvariantCulture, out double dpi))
            {
                return (distance, dpi);
            }
            return null;
        }

        private static double Limit(double value, double min, double max, double fallback)
        {
            if (double.IsNaN(value))
            {
                return fallback;
            }
            return Math.Max(min, Math.Min(max, value));
        }
    }
}
