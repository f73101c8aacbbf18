public static class CONFIG_STRING
{
    // Captions of a perfect landing.
    public static string[] PerfectText = { "PERFECT", "GREAT", "AWESOME", "AMAZING" };
}
