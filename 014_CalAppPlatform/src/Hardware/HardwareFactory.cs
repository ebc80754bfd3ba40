namespace CalAppPlatform
{
    /// <summary>
    /// The hardware factory of the platform that was built last.
    /// </summary>
    public static class HardwareFactory
    {
        internal static IHardwareFactorySource Source;

        public static ICalUIRT GetUIRT() => Source.GetUIRT();
    }
}
