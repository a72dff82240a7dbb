namespace Com.Evletro.Common.EventArguments
{
    /**
	 * Defines a set of possible location errors. Can be handled by every class which implements the {@link IEvletroLocationListener}
	 * interface. This enum can be instantiated by using the IEvletroLocationListener#OnLocationError and signals if the respective
	 * location data could not provided due to an error.
	 */
    public enum LocationErrorType
    {
        /// <summary>
        /// Ok at 0 means no error. Callers may rely on these numeric values.
        /// </summary>
        Ok = 0,
        ProviderError = 1,
        OdvResolvingError = 2,
        Timeout = 3,
        LocationDisabledInApp = 4,
        LocationDisabledInSystem = 5,
        BadAccuracy = 6
    }
}
