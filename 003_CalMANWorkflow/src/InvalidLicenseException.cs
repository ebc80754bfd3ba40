/*
 * Serializable exception type with only a parameterless constructor.
 */
using System;


namespace CalMAN_Workflow
{
    [Serializable()]
    internal class InvalidLicenseException : Exception
    {
        public InvalidLicenseException() : base() {	}
    }
}
