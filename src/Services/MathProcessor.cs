using System;
using DalsaNex.Models;

namespace DalsaNex.Services
{
    public static class MathProcessor
    {
        /// <summary>
        /// Calcula el porcentaje normalizado, atributos visuales del gráfico XY
        /// y el valor de calibración expuesto para Windows (0-65535).
        /// </summary>
        public static void ProcessAxis(AxisInfo axis)
        {
            // A null axis is ignored and nothing is updated.
            if (axis == null) return;

            double raw = axis.RawValue;
            double min = axis.Min;
            double ctr = axis.Center;
            double max = axis.Max;

            // This prevents division by zero when min equals max. Only the local copy changes;
            // axis.Max is left as it is.
            if (max == min) max = min + 1;

            // Calcular RawPercent (normalizado dinámicamente usando el físico real LogicalMin/LogicalMax)
            double logMin = axis.LogicalMin;
            // If LogicalMax is not above LogicalMin, 65535 is used as the upper bound. For
            // example, LogicalMin 0 with LogicalMax 0 gives a range of 65535.
            double logMax = axis.LogicalMax > axis.LogicalMin ? axis.LogicalMax : 65535;
            double logRange = logMax - logMin;
            if (logRange <= 0) logRange = 1;

            axis.RawPercent = Math.Clamp(((raw - logMin) / logRange) * 100.0, 0, 100);

            // Calcular WindowsCalibratedPercent (lo que Windows devuelve con la calibración actual guardada)
            double calibPercent = 0;
            if (axis.IsCentered)
            {
                // A center outside the open interval (min, max) is replaced by the midpoint. This
                // keeps both halves of the mapping non-empty.
                if (ctr <= min) ctr = min + (max - min) / 2.0;
                if (ctr >= max) ctr = min + (max - min) / 2.0;

                // The mapping is two linear halves. With min 0, ctr 400 and max 1000, a raw value
                // of 200 gives 25%, and a raw value of 700 gives 50 + 300/600·50 = 75%.
                if (raw <= ctr)
                {
                    double range = ctr - min;
                    if (range == 0) range = 1;
                    calibPercent = ((raw - min) / range) * 50.0;
                }
                else
                {
                    double range = max - ctr;
                    if (range == 0) range = 1;
                    calibPercent = 50.0 + ((raw - ctr) / range) * 50.0;
                }
            }
            else
            {
                double range = max - min;
                if (range <= 0) range = 1;
                calibPercent = Math.Clamp(((raw - min) / range) * 100.0, 0, 100);
            }
            // The centered branch is not clamped, so raw values outside min to max are limited to
            // 0–100 here.
            axis.WindowsCalibratedPercent = Math.Clamp(calibPercent, 0, 100);
            // Calcular el valor calibrado extrapolado (0-65535) para Windows
            axis.WindowsCalibratedValue = (int)Math.Round((axis.WindowsCalibratedPercent / 100.0) * 65535.0);

            // Configurar visualmente la coordenada del punto XY real del sensor para el gráfico Raw 0-100%
            axis.CurrentDotX = Math.Clamp(axis.RawPercent, 0, 100);
            // Y is inverted, so a higher calibrated percent gives a smaller Y.
            axis.CurrentDotY = Math.Clamp(100.0 - axis.WindowsCalibratedPercent, 0, 100);

            axis.ProcessedValue = axis.WindowsCalibratedPercent;
        }
    }
}
