namespace WinDocker
{
    /// <summary>
    /// Represents the error codes returned during the casting process
    /// </summary>
    public enum CastingError
    {
        /// <summary>
        /// Returned when the session had no error to report.
        /// </summary>
        ErrorSuccess,
        /// <summary>
        /// Returned when there was already a vnc session in progress.
        /// </summary>
        ErrorCastingInProgress,
        /// <summary>
        /// Returned when the status of the hub was not compatible wit the session outcome.
        /// </summary>
        ErrorWrongHubStatus,
        /// <summary>
        /// Returned when the UVD driver found an error creating the virtual display.
        /// </summary>
        ErrorVirtualDisplayCreationFailure,
        /// <summary>
        /// Returned when the UDP socket connection has problems, either creating the socket or complying with overall connection.
        /// </summary>
        ErrorSocketConnectionFailure,
        /// <summary>
        /// Returned when the video encoder encounteres an error during initialization.
        /// </summary>
        ErrorCompressorError,
        /// <summary>
        /// Returned when a GDI capture error occurs, either during initialization of the video encoder or in the middle of a session.
        /// </summary>
        ErrorDisplayCaptureFailure,
        /// <summary>
        /// Returned when the mouse connection is not successfully established.
        /// </summary>
        ErrorMouseConnectionFailure,
        /// <summary>
        /// Returned when the keyboard connection is not successfully established.
        /// </summary>
        ErrorKeyboardConnectionFailure,
        /// <summary>
        /// Returned when an unknown error is found.
        /// </summary>
        ErrorUnknown
    }
}
