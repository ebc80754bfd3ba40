using System;

namespace CalAppPlatform
{
    /// <summary>
    /// The platform an application runs on: a subclass supplies the loader, log writer, serial port query,
    /// licence controller and hardware factory, which are created once, in that order, when it is built.
    /// </summary>
    public abstract class PlatformBootstrapper
    {
        /// <summary>
        /// platformInit runs first, so a subclass can set what its Get methods need before they are called.
        /// </summary>
        protected PlatformBootstrapper(ILoaderPaths loaderPaths, string userName, Action platformInit, int logLevel)
        {
            platformInit?.Invoke();
            this.LoaderPaths = loaderPaths;
            this.UserName = userName;
            this.LogWriter = GetLogWriter(logLevel);
            this.Loader = GetLoader(loaderPaths.LoaderFilePath, userName);
            this.QuerySerialPorts = GetQuerySerialPorts();
            this.LicenseControler = GetLicenseControler();
            this.FactorySource = GetFactorySource();
            HardwareFactory.Source = this.FactorySource;
        }

        public ILoaderPaths LoaderPaths { get; private set; }

        public string UserName { get; private set; }

        public ICalLoader Loader { get; private set; }

        public ICalLogWriter LogWriter { get; private set; }

        public ICalQuerySerialPorts QuerySerialPorts { get; private set; }

        public ICalLicensing LicenseControler { get; private set; }

        public IHardwareFactorySource FactorySource { get; private set; }

        protected abstract ICalLoader GetLoader(string calLoaderFullPath, string userName);

        protected abstract ICalLogWriter GetLogWriter(int logLevel);

        protected abstract ICalQuerySerialPorts GetQuerySerialPorts();

        protected abstract ICalLicensing GetLicenseControler();

        protected abstract IHardwareFactorySource GetFactorySource();
    }
}
