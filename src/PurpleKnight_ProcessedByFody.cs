/*
 * Holds two internal string constants with tool version numbers; the XML doc warning 1591 is
 * suppressed around the class.
 */
#pragma warning disable 1591

internal class PurpleKnight_ProcessedByFody
{
    internal const string FodyVersion = "6.2.0.0";
    internal const string Costura = "4.1.0.0";
}
#pragma warning restore 1591
